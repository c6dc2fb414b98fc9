namespace Licensing.Common
{
    /// <summary>
    /// Names of the command-line arguments of the installer and the configuration tool, given as
    /// /NAME=value or -NAME value (case does not matter). The installer also uses some of them as
    /// Burn variable names.
    /// </summary>
    public static class InputArgumentProperty
    {
        public const string LicenseServerPort = "LSPORT";
        public const string VendorDaemonPort = "VDPORT";
        public const string WebServicesForLicensingPort = "WSLPORT";
        public const string NoFirewallException = "NO_FIREWALL";
        public const string AnalyticsOptIn = "CEIPOPTIN";
        public const string SARenewalOptIn = "SARENEWALOPTIN";
        public const string AnalyticsConfigurationOnly = "CEIPONLY";
        public const string ReadAnalyticsConfigurationOnly = "READCEIP";
        public const string LogPathVariable = "LOGPATH";
        /// <summary>
        /// Full log file path, in the installers' usual /log and /l forms.
        /// </summary>
        public const string LogFile = "log";
        public const string LogFileShort = "l";
        public const string Remove = "remove";
        public const string InstallLocation = "INSTALLDIR";
        public const string IsCluster = "ISCLUSTER";
        public const string ClusterGroupName = "CLUSTERGROUP";
        public const string ConfigureLater = "CONFIGURE_LATER";
    }
}
