using System.Runtime.InteropServices;

namespace Obrotro.MetaInstaller.UI.Common.Utilities
{
    /// <summary>
    /// Unsafe Win32 native methods.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// SPI_GETSCREENREADER value used to query the active system-wide screen-reader.
        /// <br/>
        /// https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-systemparametersinfoa
        /// </summary>
        internal const uint SPI_GETSCREENREADER = 0x0046;

        /// <summary>
        /// Retrieves the value of one of the system-wide parameters.
        /// You can also use this function to set one of the logical parameters.
        /// <br/>
        /// https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-systemparametersinfoa
        /// </summary>
        /// <param name="uiAction">action.</param>
        /// <param name="uiParam">parameter.</param>
        /// <param name="pvParam">param.</param>
        /// <param name="fWinIni">flags.</param>
        /// <returns>return value.</returns>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        internal static extern uint SystemParametersInfo(uint uiAction, uint uiParam, ref uint pvParam, uint fWinIni);
    }
}
