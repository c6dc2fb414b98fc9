namespace Licensing.Common
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native functions the installer's PreInstallConfigHelper calls.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Reads the license server and vendor daemon ports from a FLEXlm license file; returns 0 on success.
        /// </summary>
        [DllImport("LSPortUtil.dll", CharSet = CharSet.Unicode)]
        internal static extern int LSPortUtil_QueryLicFile(string licenseFile, out int lsPort, out int vdPort);
    }
}
