using Microsoft.Win32;

namespace Licensing.Common
{
    /// <summary>
    /// Class will be used to detect if server is already configured or not.
    /// </summary>
    public class ConfigDetector
    {
        #region Private fields
        private bool _isAlreadyConfigured;
        private bool _runOnceChecked;
        #endregion

        #region Public properties

        public bool IsAlreadyConfigured
        {
            get
            {
                // The registry is read only on first access. Later changes are not seen by this
                // instance.
                if (!_runOnceChecked)
                {
                    CheckIfRunOnce();
                    _runOnceChecked = true;
                }
                return _isAlreadyConfigured;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// This method will check the install registry key to find out whether the server is already configured or not
        /// </summary>
        private void CheckIfRunOnce()
        {
            Microsoft.Win32.RegistryKey lsInstallKey;
            // The 64-bit view is tried first, then the Wow6432Node copy.
            lsInstallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obrotro\\LicenseServer\\Install", false);
            // Check in Wow6432, in case of 64 bit OS
            if (lsInstallKey == null)
            {
                lsInstallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Obrotro\\LicenseServer\\Install", false);
            }
            if (lsInstallKey != null)
            {
                // The server counts as configured only when the "Debug" value is absent.
                _isAlreadyConfigured = lsInstallKey.GetValue("Debug") == null;
                lsInstallKey.Close();
            }
            else
            {
                // A missing install key in both views also counts as configured.
                _isAlreadyConfigured = true;
            }
        }

        #endregion
    }
}
