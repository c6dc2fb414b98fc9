using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Licensing.Common;
using Microsoft.Win32;

namespace Licensing.Configuration.Tool
{
    /// <summary>
    /// Does the configuration tool's work on an installed License Server. The install details are read
    /// with the installer's readers (PreInstallConfigHelper, Licensing.Common); Configure then writes the ports, adds
    /// the firewall exceptions, writes the analytics and renewal options, sets up and starts the services
    /// (or registers them with the cluster) and at last marks the server as configured.
    /// </summary>
    public class PostInstallConfigHelper
    {
        /// <summary>
        /// The installer leaves this value in the install key; ConfigDetector takes a server that has it
        /// as not yet configured.
        /// </summary>
        private const string NotConfiguredValue = "Debug";

        private PreInstallConfigHelper _preInstallConfigHelper;
        private ServiceManagement _serviceManagement;
        private bool _installDetailsRead;
        private string _lsInstallDir;
        private string _wslInstallDir;

        public PostInstallConfigHelper()
        {
            _preInstallConfigHelper = new PreInstallConfigHelper();
            _serviceManagement = new ServiceManagement();
            // The services take the last part of the progress.
            _serviceManagement.OperationProgress += (sender, e) => UpdateProgress(50 + e.OverallPercentage / 2);
        }

        /// <summary>
        /// Event which is triggered when the overall progress of Configure changes.
        /// </summary>
        public event EventHandler<ProgressEventArgs> OperationProgress;

        /// <summary>
        /// Returns true when the server is already configured.
        /// </summary>
        public bool IsAlreadyConfigured
        {
            get { return _preInstallConfigHelper.IsAlreadyConfigured; }
        }

        private UserPreferences UserPrefs
        {
            get { return InstallationEnvironment.UserPrefs; }
        }

        /// <summary>
        /// Reads the install details: the ports and options of the installed server, the upgrade source,
        /// the cluster settings and the install folders. They are read once: the wizard writes the user's
        /// choices into the same preferences before Configure runs.
        /// </summary>
        public OperationResult UpdateInstallDetails()
        {
            if (_installDetailsRead)
            {
                return OperationResult.Success;
            }

            OperationResult result = _preInstallConfigHelper.ReadPortsFromServerXML();
            if (result != OperationResult.Success)
            {
                Log.TraceError("Reading the ports from server.xml failed with {0}", result.ToString());
                return result;
            }

            // The installer reads the product it upgrades; here the new product is installed and has
            // wsl_install_dir, so only the install key of an earlier Simple License Service marks an
            // upgrade from LAC with SLS. The web services are in its folder, else in wsl_install_dir.
            _lsInstallDir = GetValue(PreInstallConfigHelper.LicenseServerInstallKey, PreInstallConfigHelper.LicenseServerInstallKeyWow64, "ls_install_dir");
            _wslInstallDir = GetValue(PreInstallConfigHelper.SimpleLicenseServiceInstallKey, PreInstallConfigHelper.SimpleLicenseServiceInstallKeyWow64, "sls_Install_Dir");
            InstallationEnvironment.UpgradeFrom = _wslInstallDir != null ? UpgradeFrom.LAC_WITH_SLS : UpgradeFrom.NONE;
            _wslInstallDir = _wslInstallDir ?? GetValue(PreInstallConfigHelper.LicenseServerInstallKey, PreInstallConfigHelper.LicenseServerInstallKeyWow64, "wsl_install_dir");

            result = _preInstallConfigHelper.ReadPortsFromConfig();
            if (result != OperationResult.Success)
            {
                Log.TraceError("Reading the web services port failed with {0}", result.ToString());
                return result;
            }

            // As in the installer, an unreadable renewal option only leaves SARenewalOptionConfigured unset.
            _preInstallConfigHelper.CheckSARenewalOptionConfigured();
            _preInstallConfigHelper.CheckCluster();
            Log.TraceInfo("License Server folder {0}, web services folder {1}, upgrade from {2}", _lsInstallDir, _wslInstallDir, InstallationEnvironment.UpgradeFrom.ToString());
            _installDetailsRead = true;
            return OperationResult.Success;
        }

        /// <summary>
        /// Configures the server with the preferences. Stops at the first step that fails and returns
        /// its result.
        /// </summary>
        public OperationResult Configure()
        {
            Log.TraceEntryExit("Configure Entry");
            UpdateProgress(0);

            OperationResult result = UpdatePorts();
            if (result != OperationResult.Success)
            {
                return result;
            }

            UpdateProgress(10);
            if (UserPrefs.ConfigureFirewall)
            {
                result = AddFirewallExceptions();
                if (result != OperationResult.Success)
                {
                    return result;
                }
            }

            UpdateProgress(20);
            result = AnalyticsConfigUpdater.ReadAndUpdateAnalyticsPreferences();
            if (result != OperationResult.Success)
            {
                return result;
            }

            UpdateProgress(30);
            result = UpdateSARenewalOption();
            if (result != OperationResult.Success)
            {
                return result;
            }

            UpdateProgress(40);
            if (UserPrefs.IsClusterInstallation)
            {
                // The cluster group owns the services: registering them brings the group online.
                result = _serviceManagement.RegisterServices();
            }
            else
            {
                result = _serviceManagement.SetLsServicesStartupTypesToAuto();
                if (result == OperationResult.Success)
                {
                    result = _serviceManagement.StartServices();
                }
            }

            if (result != OperationResult.Success)
            {
                return result;
            }

            result = MarkConfigured();
            UpdateProgress(100);
            Log.TraceEntryExit("Configure Exit");
            return result;
        }

        private void UpdateProgress(int currentProgress)
        {
            EventHandler<ProgressEventArgs> handler = OperationProgress;
            if (handler != null)
            {
                handler(this, new ProgressEventArgs(currentProgress, InstallationState.Configuring));
            }
        }

        /// <summary>
        /// Writes the License Server and vendor daemon ports into conf\server.xml, and the web
        /// services port into the Listen line of its httpd.conf.
        /// </summary>
        private OperationResult UpdatePorts()
        {
            string configPath = Path.Combine(_lsInstallDir, @"conf\server.xml");
            try
            {
                XmlDocument serverXml = new XmlDocument();
                serverXml.XmlResolver = null;
                serverXml.Load(configPath);
                if (!SetPort(serverXml, "configuration/licenseServer", UserPrefs.LSPort) ||
                    !SetPort(serverXml, "configuration/licenseServer/vendorDaemons/daemon[@name='OBROTRO']", UserPrefs.VDPort))
                {
                    Log.TraceError("{0} lacks a port node", configPath);
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.InvalidConfFile, configPath);
                    return OperationResult.InvalidConfFile;
                }

                serverXml.Save(configPath);
                Log.TraceInfo("Ports written to {0}", configPath);

                configPath = Path.Combine(_wslInstallDir, @"Apache\conf\httpd.conf");
                string httpdConf = File.ReadAllText(configPath);
                Regex listenRegex = new Regex(@"^(\s*Listen\s+)[0-9]+", RegexOptions.Multiline);
                if (!listenRegex.IsMatch(httpdConf))
                {
                    Log.TraceError("Unable to find line 'Listen XXXX' in {0}", configPath);
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.InvalidConfFile, configPath);
                    return OperationResult.InvalidConfFile;
                }

                File.WriteAllText(configPath, listenRegex.Replace(httpdConf, "${1}" + UserPrefs.WSLPort, 1));
                Log.TraceInfo("Web services port written to {0}", configPath);
            }
            catch (Exception exception)
            {
                Log.TraceException(exception);
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.ConfFileLocationNotFound, configPath);
                return OperationResult.ConfFileLocationNotFound;
            }

            return OperationResult.Success;
        }

        private static bool SetPort(XmlDocument document, string xpath, long? port)
        {
            XmlElement node = document.SelectSingleNode(xpath) as XmlElement;
            if (node == null)
            {
                return false;
            }

            node.SetAttribute("port", port.ToString());
            return true;
        }

        /// <summary>
        /// Adds the inbound firewall exceptions of the License Server, the vendor daemon and the web
        /// services, each for its program and port.
        /// </summary>
        private OperationResult AddFirewallExceptions()
        {
            FirewallConfiguration firewall = new FirewallConfiguration();
            if (!firewall.AddException(Properties.Resources.PermitsLicenseServer, Path.Combine(_lsInstallDir, "lmadmin.exe"),
                    UserPrefs.LSPort.ToString(), Properties.Resources.PermitsLicenseServer,
                    FirewallProtocol.TCP, FirewallRuleDirection.IN, Action.Allow) ||
                !firewall.AddException(Properties.Resources.PermitsVendorDaemon, Path.Combine(_lsInstallDir, "OBROTRO.exe"),
                    UserPrefs.VDPort.ToString(), Properties.Resources.PermitsVendorDaemon,
                    FirewallProtocol.TCP, FirewallRuleDirection.IN, Action.Allow) ||
                !firewall.AddException(Properties.Resources.PermitsWebServicesForLicensing, Path.Combine(_wslInstallDir, @"Apache\bin\httpd.exe"),
                    UserPrefs.WSLPort.ToString(), Properties.Resources.PermitsWebServicesForLicensing,
                    FirewallProtocol.TCP, FirewallRuleDirection.IN, Action.Allow))
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.FirewallExceptionFailure);
                return OperationResult.FirewallExceptionFailure;
            }

            return OperationResult.Success;
        }

        /// <summary>
        /// Writes the renewal option where the installer reads it back: the SARenewalConfigOptions node
        /// of SimpleLicenseServiceConfig.xml in the web services folder.
        /// </summary>
        private OperationResult UpdateSARenewalOption()
        {
            string configPath = Path.Combine(_wslInstallDir, "SimpleLicenseServiceConfig.xml");
            try
            {
                XmlDocument slsXml = new XmlDocument();
                slsXml.XmlResolver = null;
                slsXml.Load(configPath);
                XmlNode slsNode = slsXml.SelectSingleNode("Configurations/SARenewalConfigOptions");
                if (slsNode == null)
                {
                    XmlNode configurations = slsXml.SelectSingleNode("Configurations");
                    if (configurations == null)
                    {
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.InvalidConfFile, configPath);
                        return OperationResult.InvalidConfFile;
                    }

                    slsNode = configurations.AppendChild(slsXml.CreateElement("SARenewalConfigOptions"));
                }

                slsNode.InnerText = UserPrefs.SARenewalOptInPreference.ToString();
                slsXml.Save(configPath);
                Log.TraceInfo("SA Renewal Option {0} written to {1}", slsNode.InnerText, configPath);
            }
            catch (Exception exception)
            {
                Log.TraceException(exception);
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.ConfFileLocationNotFound, configPath);
                return OperationResult.ConfFileLocationNotFound;
            }

            return OperationResult.Success;
        }

        /// <summary>
        /// Removes the value that marks the server as not yet configured.
        /// </summary>
        private OperationResult MarkConfigured()
        {
            RegistryKey lsInstallKey = Registry.LocalMachine.OpenSubKey(PreInstallConfigHelper.LicenseServerInstallKey, true) ??
                                       Registry.LocalMachine.OpenSubKey(PreInstallConfigHelper.LicenseServerInstallKeyWow64, true);
            if (lsInstallKey == null)
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, PreInstallConfigHelper.LicenseServerInstallKey);
                return OperationResult.RegistryReadFailure;
            }

            using (lsInstallKey)
            {
                lsInstallKey.DeleteValue(NotConfiguredValue, false);
            }

            Log.TraceInfo("License Server configured");
            return OperationResult.Success;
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
