using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;

namespace Licensing.Common
{
    /// <summary>
    /// Reads what an installed License Server holds into InstallationEnvironment and its
    /// UserPreferences: its folders, its ports (conf\server.xml, and the Listen line of the web
    /// services' httpd.conf), whether it upgrades an earlier Simple License Service (SLS), the renewal
    /// option and the cluster settings. These are the install details that the installer's
    /// PreInstallConfigHelper reads before an upgrade; the configuration tool reads them here.
    /// </summary>
    public static class InstalledLicenseServer
    {
        public const string InstallKey = @"SOFTWARE\Obrotro\LicenseServer\Install";
        public const string InstallKeyWow64 = @"SOFTWARE\Wow6432Node\Obrotro\LicenseServer\Install";
        private const string SimpleLicenseServiceInstallKey = @"SOFTWARE\Obrotro\Licensing\SimpleLicenseService\Install";
        private const string SimpleLicenseServiceInstallKeyWow64 = @"SOFTWARE\Wow6432Node\Obrotro\Licensing\SimpleLicenseService\Install";

        /// <summary>
        /// The License Server folder (value ls_install_dir), or null when it is not recorded.
        /// </summary>
        public static string InstallDir
        {
            get { return GetValue(InstallKey, InstallKeyWow64, "ls_install_dir"); }
        }

        /// <summary>
        /// The web services folder: sls_Install_Dir of the SimpleLicenseService key, else
        /// wsl_install_dir of the License Server key; null when neither is recorded.
        /// </summary>
        public static string WebServicesDir
        {
            get
            {
                return GetValue(SimpleLicenseServiceInstallKey, SimpleLicenseServiceInstallKeyWow64, "sls_Install_Dir") ??
                       GetValue(InstallKey, InstallKeyWow64, "wsl_install_dir");
            }
        }

        /// <summary>
        /// Reads the ports, the upgrade source, the renewal option and the cluster settings.
        /// </summary>
        /// <returns>Success, or the failure also set in the result handler.</returns>
        public static OperationResult ReadSettings()
        {
            UserPreferences prefs = InstallationEnvironment.UserPrefs;
            string installDir = InstallDir;
            if (installDir == null)
            {
                Log.TraceError("Unable to read registry {0} {1}", InstallKey, "ls_install_dir");
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, InstallKey + @"\ls_install_dir");
                return OperationResult.RegistryReadFailure;
            }

            string serverXmlPath = Path.Combine(installDir, @"conf\server.xml");
            try
            {
                XmlDocument serverXml = new XmlDocument();
                serverXml.XmlResolver = null;
                serverXml.Load(serverXmlPath);

                // A webServer port of 0 means the console uses its secure port.
                XmlNode serverNode = serverXml.SelectSingleNode("configuration/webServer");
                if (serverNode != null)
                {
                    long lacPort = long.Parse(serverNode.Attributes["port"].Value);
                    prefs.LACPort = lacPort != 0 ? lacPort : long.Parse(serverNode.Attributes["securePort"].Value);
                }

                serverNode = serverXml.SelectSingleNode("configuration/licenseServer");
                if (serverNode != null)
                {
                    prefs.LSPort = long.Parse(serverNode.Attributes["port"].Value);
                }

                // Without the daemon node or its port the vendor daemon keeps the default port.
                XmlElement daemonNode = serverXml.SelectSingleNode("configuration/licenseServer/vendorDaemons/daemon[@name='OBROTRO']") as XmlElement;
                if (daemonNode != null && daemonNode.HasAttribute("port"))
                {
                    prefs.VDPort = long.Parse(daemonNode.GetAttribute("port"));
                }
            }
            catch (Exception exception)
            {
                Log.TraceException(exception);
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.CannotAccessFile, serverXmlPath);
                return OperationResult.CannotAccessFile;
            }

            // The install key of the earlier Simple License Service marks an upgrade from LAC with SLS.
            InstallationEnvironment.UpgradeFrom = GetValue(SimpleLicenseServiceInstallKey, SimpleLicenseServiceInstallKeyWow64, "sls_Install_Dir") != null ?
                UpgradeFrom.LAC_WITH_SLS : UpgradeFrom.NONE;
            string webServicesDir = WebServicesDir;
            if (webServicesDir != null)
            {
                OperationResult result = ReadWebServicesSettings(webServicesDir);
                if (result != OperationResult.Success)
                {
                    return result;
                }
            }

            ReadClusterSettings();
            return OperationResult.Success;
        }

        /// <summary>
        /// The web services port is the first Listen line of httpd.conf; the renewal option, when
        /// one is configured, is the SARenewalConfigOptions node of SimpleLicenseServiceConfig.xml.
        /// </summary>
        private static OperationResult ReadWebServicesSettings(string webServicesDir)
        {
            UserPreferences prefs = InstallationEnvironment.UserPrefs;
            string configPath = Path.Combine(webServicesDir, @"Apache\conf\httpd.conf");
            try
            {
                Match listen = Regex.Match(File.ReadAllText(configPath), @"^\s*Listen\s+([0-9]+)", RegexOptions.Multiline);
                if (listen.Success)
                {
                    prefs.WSLPort = long.Parse(listen.Groups[1].Value);
                }
                else
                {
                    Log.TraceError("Unable to read line 'Listen XXXX' from {0}", configPath);
                }

                configPath = Path.Combine(webServicesDir, "SimpleLicenseServiceConfig.xml");
                XmlDocument slsXml = new XmlDocument();
                slsXml.XmlResolver = null;
                slsXml.Load(configPath);
                XmlNode slsNode = slsXml.SelectSingleNode("Configurations/SARenewalConfigOptions");
                InstallationEnvironment.SARenewalOptionConfigured = slsNode != null && !string.IsNullOrEmpty(slsNode.InnerText);
                if (InstallationEnvironment.SARenewalOptionConfigured)
                {
                    prefs.SARenewalOptInPreference = (SARenewalOptIn)Enum.Parse(typeof(SARenewalOptIn), slsNode.InnerText);
                }
            }
            catch (Exception exception)
            {
                Log.TraceException(exception);
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.CannotAccessFile, configPath);
                return OperationResult.CannotAccessFile;
            }

            Log.TraceInfo("Web services port {0}, renewal option configured {1}", prefs.WSLPort, InstallationEnvironment.SARenewalOptionConfigured);
            return OperationResult.Success;
        }

        /// <summary>
        /// SetUpClustering = 1 marks a cluster installation; ClusterGroup names its group.
        /// </summary>
        private static void ReadClusterSettings()
        {
            UserPreferences prefs = InstallationEnvironment.UserPrefs;
            using (RegistryHelper regHelper = new RegistryHelper(Registry.LocalMachine))
            {
                int setUpClustering;
                if (!regHelper.OpenSubKey(InstallKey, InstallKeyWow64, false) || !regHelper.GetValue("SetUpClustering", out setUpClustering))
                {
                    return;
                }

                prefs.IsClusterInstallation = setUpClustering == 1;
                string clusterGroupName;
                if (prefs.IsClusterInstallation && regHelper.GetValue("ClusterGroup", out clusterGroupName) && !string.IsNullOrEmpty(clusterGroupName))
                {
                    prefs.ClusterGroupName = clusterGroupName;
                    prefs.CurrentGroup = InstallationEnvironment.FailoverCluster.GetAssociatedGroupFromGroupName(clusterGroupName);
                }
            }
        }

        private static string GetValue(string key, string wow64Key, string name)
        {
            using (RegistryHelper regHelper = new RegistryHelper(Registry.LocalMachine))
            {
                string value;
                return regHelper.OpenSubKey(key, wow64Key, false) && regHelper.GetValue(name, out value) ? value : null;
            }
        }
    }
}
