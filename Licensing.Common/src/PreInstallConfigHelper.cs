/*
 * Gathers the settings of an existing license server install before an upgrade. It sorts the prior
 * install into InstallationEnvironment.UpgradeFrom (NONE, LMC, LAC_WITHOUT_SLS or LAC_WITH_SLS),
 * copies its ports into UserPrefs and UserPrefs.InstalledPorts, and records any saved SA renewal
 * choice. UpgradeInfoBeforeInstall drives the main path. If the install keys can't be read, it
 * first runs an elevated permission updater. It then reads ports from the license file for LMC, or
 * from server.xml (and httpd.conf for LAC_WITH_SLS) otherwise, and ends with the SA renewal check.
 * ReadPortsFromConfig depends on UpgradeFrom being set before it runs. CheckCluster is a separate
 * entry point that fills the cluster fields of UserPrefs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Licensing.Common;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Licensing.Common
{
    /// <summary>
    /// This class decides the entire workflow creation
    /// It sets the flags which the installer framework will use
    /// 
    /// It will detect if there is a config present.
    /// If there is no config present, it tries to retrieve license from the 
    /// old location or config file (if present) and pass it along down the 
    /// workflow
    /// 
    /// In addition, it also sends the configuration information in the 
    /// application configuration data for the Config page to consume
    /// </summary>
    public class PreInstallConfigHelper
    {
        /// <summary>
        /// Each install key comes as a plain path and a Wow6432Node path, and every lookup passes
        /// both to RegistryHelper.OpenSubKey, so either registry view can satisfy it.
        /// </summary>
        public const string LicenseServerInstallKey = @"SOFTWARE\Obrotro\LicenseServer\Install";
        public const string LicenseServerInstallKeyWow64 = @"SOFTWARE\Wow6432Node\Obrotro\LicenseServer\Install";
        public const string SimpleLicenseServiceInstallKey = @"SOFTWARE\Obrotro\Licensing\SimpleLicenseService\Install";
        public const string SimpleLicenseServiceInstallKeyWow64 = @"SOFTWARE\Wow6432Node\Obrotro\Licensing\SimpleLicenseService\Install";
        /// <summary>
        /// Read only by ReadandUpdatePortsFromLicenseFile, which takes the License value from it.
        /// </summary>
        private const string FlexNetLicenseKey = @"SOFTWARE\FLEXlm license manager\obrotro licensing";
        private const string FlexNetLicenseKeyWow64 = @"SOFTWARE\Wow6432Node\FLEXlm license manager\obrotro licensing";

        /// <summary>
        /// Used only to answer IsAlreadyConfigured.
        /// </summary>
        private ConfigDetector _configDetector;

        public PreInstallConfigHelper()
        {
            _configDetector = new ConfigDetector();
        }

        /// <summary>
        /// Stores nothing in this instance; reads and writes go to the static
        /// InstallationEnvironment.UpgradeFrom, so the classification outlives this helper.
        /// </summary>
        private UpgradeFrom UpgradeFrom
        {
            get
            {
                return InstallationEnvironment.UpgradeFrom;
            }
            set
            {
                InstallationEnvironment.UpgradeFrom = value;
            }
        }

        /// <summary>
        /// Returns true when the permission updater should run: the LicenseServer install key won't
        /// open, neither SLS source can be read, or the check throws.
        /// </summary>
        private bool IsChangePermissionRequired()
        {
            try
            {
                Log.TraceInfo("Checking if registry permission change is required");
                using (RegistryHelper reghelper = new RegistryHelper(Registry.LocalMachine))
                {
                    // A key that is absent and one that can't be read are treated alike here, so
                    // both lead to the updater being launched.
                    if (!reghelper.OpenSubKey(LicenseServerInstallKey, LicenseServerInstallKeyWow64, false))
                    {
                        return true;
                    }

                    using (RegistryHelper slsRegHelper = new RegistryHelper(Registry.LocalMachine))
                    {
                        string wslInstallDir;
                        // Either source is enough to recognise a LAC_WITH_SLS install.
                        // Permission repair is needed only when both are unreadable, and
                        // UpgradeInfoBeforeInstall checks the same pair in the same order.
                        if (!slsRegHelper.OpenSubKey(SimpleLicenseServiceInstallKey, SimpleLicenseServiceInstallKeyWow64, false) && 
                            !reghelper.GetValue("wsl_install_dir", out wslInstallDir))
                        {
                            return true;
                        } 
            
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception is treated as a permission problem rather than passed on, so the
                // caller still gets to try the updater.
                Log.TraceException(exc);
                return true;            
            }

            // Reached only when the LicenseServer key opened and at least one SLS source was
            // readable.
            return false;
        }

        /// <summary>
        /// Runs RegistryACLUpdater.exe elevated and silent, then returns its exit code, or -2 if
        /// launching or waiting throws; UpgradeInfoBeforeInstall maps -1 and -2 to failure and
        /// cancel.
        /// </summary>
        private int ChangeRegistryPermissions()
        {
            string executableName = "RegistryACLUpdater.exe";
            // The updater is expected in the same folder as the executing assembly, not in the
            // working directory.
            string executablePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), executableName);
            string arguments = "/silent";
            // Verb "runas" only takes effect with UseShellExecute set to true, which is why no
            // output is redirected.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = executablePath,
                CreateNoWindow = true,
                UseShellExecute = true,
                RedirectStandardError = false,
                Arguments = arguments,
                //Admin rights for uac prompt            
                Verb = "runas"
            };

            Process process = new Process { StartInfo = psi };
            try
            {
                Log.TraceInfo("Launching Registry Permission Updater {0} {1}", executablePath, arguments);
                process.Start();
                // Blocks the caller until the updater exits, so the registry is re-read only after
                // the permissions have changed.
                process.WaitForExit();
                int exitCode = process.ExitCode;

                Log.TraceInfo("RegistryPermissionUpdater process returned {0}", exitCode);

                return exitCode;
            }
            catch (Exception e)
            {
                Log.TraceException(e);
            }
            finally
            {
                process.Dispose();
            }
            // Any exception from Start or WaitForExit ends here, including a declined elevation
            // prompt, so the caller reports every such case as a user cancel.
            return -2;
        }

        /// <summary>
        /// Shared preference object that all port, cluster and SA renewal values are written into.
        /// </summary>
        private UserPreferences UserPrefs
        {
            get
            {
                return InstallationEnvironment.UserPrefs;
            }
        }

        /// <summary>
        /// Returns true is configuration is found
        /// false is configuration is not found
        /// </summary>
        public bool IsAlreadyConfigured
        {
            // Delegated entirely to ConfigDetector; this class adds no logic of its own.
            get
            {
                return _configDetector.IsAlreadyConfigured;
            }
        }


        /// <summary>
        /// This method will:
        /// 1. Detect and fill the fields in the Configuration Wizard
        /// 2. Return OperationResult.Success on success else an error code 
        ///     that reflects the type of failure
        /// </summary>
        /// <returns></returns>
        public OperationResult UpgradeInfoBeforeInstall()
        {
            // Reset first, so that every early return leaves UpgradeFrom at NONE rather than a
            // value from an earlier run.
            UpgradeFrom = UpgradeFrom.NONE;

            // Exit code -1 and the exception value -2 stop the upgrade here; any other exit code
            // falls through to a fresh read of the key, which decides success on its own.
            if (IsChangePermissionRequired())
            {
                Log.TraceInfo("Changing registry permission for upgrade");
                int result = ChangeRegistryPermissions();
                if (-1 == result)
                {
                    Log.TraceError("Unable to set permissions on registry");
                    UpgradeFrom = UpgradeFrom.NONE;
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { LicenseServerInstallKey });
                    return OperationResult.RegistryReadFailure;
                }

                if (-2 == result)
                {
                    Log.TraceError("User canceled UAC control");
                    UpgradeFrom = UpgradeFrom.NONE;
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.Cancel);
                    return OperationResult.Cancel;
                }
            }

            OperationResult opResult = OperationResult.Success;

            // The key is opened again even if the updater ran and succeeded, because only a
            // successful open proves access now works.
            using (RegistryHelper reghelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (!reghelper.OpenSubKey(LicenseServerInstallKey, LicenseServerInstallKeyWow64, false))
                {
                    Log.TraceError("Unable to read registry after registry permission updation {0}", LicenseServerInstallKey);
                    UpgradeFrom = UpgradeFrom.NONE;
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { LicenseServerInstallKey });
                    return OperationResult.RegistryReadFailure;
                }

                string productversion = string.Empty;
                //License Server product version will be available in the registry 11.8 onwards
                if (!reghelper.GetValue("ProductVersion", out productversion))
                {
                    UpgradeFrom = UpgradeFrom.LMC;
                    Log.TraceError("Upgradefrom {0} {1}", UpgradeFrom.ToString(), InstallationEnvironment.UpgradeFrom.ToString());
                    return ReadandUpdatePortsFromLicenseFile();
                }
                else
                {
                    Log.TraceInfo("Current productversion {0}",productversion);
                    // server.xml ports are read first, for both LAC_WITHOUT_SLS and
                    // LAC_WITH_SLS, and a failure stops the upgrade before the product
                    // type is narrowed.
                    opResult = ReadPortsFromServerXML();
                    if (opResult != OperationResult.Success)
                    {
                        return opResult;
                    }
                    
                    using (RegistryHelper slsRegHelper = new RegistryHelper(Registry.LocalMachine))
                    {
                        // The default is LAC_WITHOUT_SLS, raised to LAC_WITH_SLS if the
                        // SimpleLicenseService key opens or wsl_install_dir is set.
                        // ReadPortsFromConfig depends on this value being final before it runs.
                        UpgradeFrom = UpgradeFrom.LAC_WITHOUT_SLS;
                        if (slsRegHelper.OpenSubKey(SimpleLicenseServiceInstallKey, SimpleLicenseServiceInstallKeyWow64, false))
                        {
                            UpgradeFrom = UpgradeFrom.LAC_WITH_SLS;
                            opResult = OperationResult.Success;
                        }
                        else
                        {
                            string slsInstallDir = string.Empty;
                            if (reghelper.GetValue("wsl_install_dir", out slsInstallDir))
                            {
                                UpgradeFrom = UpgradeFrom.LAC_WITH_SLS;
                                opResult = OperationResult.Success;
                            }
                            else
                            {
                                // A missing wsl_install_dir is not an error; it only leaves
                                // UpgradeFrom as LAC_WITHOUT_SLS.
                                Log.TraceError("Unable to get value for registry {0} {1}", "wsl_install_dir", slsInstallDir);
                            }
                        }
                    }
                    // Runs only after the SLS branch above has settled UpgradeFrom; for
                    // LAC_WITHOUT_SLS it returns Success at once, without reading httpd.conf.
                    opResult = ReadPortsFromConfig();
                }
            }
            if (opResult != OperationResult.Success)
            {
                return opResult;
            }

            // Only sets the SA renewal state; its return value is ignored, so a missing or
            // unreadable SimpleLicenseServiceConfig.xml still lets this method return Success.
            CheckSARenewalOptionConfigured();

            return OperationResult.Success;
        }

        //CR 528663
        //Additional busines of Cluster group
        //In case of upgrade from LicenseServer 
        //read required key to determine if it is a cluster installation
        //read the cluster group name and update in UserPreference class
        //for 11.11 or lesser a new cluster group is added
        public void CheckCluster()
        {
            // Does nothing unless the LicenseServer key opens and SetUpClustering can be read; in
            // those cases the cluster fields of UserPrefs keep whatever values they already had.
            using (RegistryHelper reghelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (reghelper.OpenSubKey(LicenseServerInstallKey, LicenseServerInstallKeyWow64, false))
                {
                    string productversion = string.Empty;
                    if (!reghelper.GetValue("ProductVersion",
                        out productversion))
                    {
                        // A missing ProductVersion leaves productversion empty, and CompareVersion
                        // counts that as 11.11 or older, so an LMC cluster upgrade always gets the
                        // legacy group.
                        Log.TraceInfo("Cluster uprade from LMC.");
                    }
                    Log.TraceInfo("Product version {0}", productversion);
                    int configureclusteringenabled = 0;
                    if (reghelper.GetValue("SetUpClustering",
                                    out configureclusteringenabled))
                    {
                        // Only the value 1 marks a cluster install; any other number clears
                        // IsClusterInstallation.
                        UserPrefs.IsClusterInstallation = 1 == configureclusteringenabled;

                        if (UserPrefs.IsClusterInstallation)
                        {
                            UserPrefs.IsClusterLastNode = false; 
                            string clusterGroupName = string.Empty;
                            // An empty ClusterGroup value is skipped, leaving ClusterGroupName and
                            // CurrentGroup unchanged unless the legacy branch below sets them.
                            if (reghelper.GetValue("ClusterGroup",
                                    out clusterGroupName) && !string.IsNullOrEmpty(clusterGroupName))
                            {
                                UserPrefs.ClusterGroupName = string.Copy(clusterGroupName);
                                UserPrefs.CurrentGroup = InstallationEnvironment.FailoverCluster.GetAssociatedGroupFromGroupName(clusterGroupName);
                            }

                            // Example: "11.11.3" splits to 11 and 11, so it counts as 11.11 or
                            // lesser and the legacy group replaces the name just read; "11.12" and
                            // "12.0" keep the registry group.
                            if (CompareVersion(productversion, "11.11")) //11.11 or lesser
                            {
                                //add a new cluster group
                                Log.TraceInfo("Upgrading from 11.11 or lesser");
                                InstallationEnvironment.FailoverCluster.AddLegacyClusterGroup();
                                UserPrefs.ClusterGroupName = "Cluster Group";
                                UserPrefs.CurrentGroup = InstallationEnvironment.FailoverCluster.GetAssociatedGroupFromGroupName("Cluster Group");
                            }
                        }
                    }
                }
            }
        }

        //returns true if lhs is lesser or equal to rhs
        //CR 564950
        private bool CompareVersion(string lhs, string rhs)
        {
            // Returns true when lhs is lower than or equal to rhs by major, then minor number; a
            // null or empty lhs counts as older.
            if (string.IsNullOrEmpty(lhs))
            {
                return true;
            }
            
            Log.TraceInfo("Comparing {0} {1}", lhs, rhs);

            // Parts are compared as numbers, not text: "11.9" against "11.11" gives minor 9 <= 11,
            // so true, where a string comparison would put "11.9" later.
            string[] lhsversion = lhs.Split('.');
            string[] rhsversion = rhs.Split('.');

            // Both strings need at least two dot-separated numeric parts, or indexing or int.Parse
            // throws; any parts after the minor one are ignored.
            int lhsmajor = int.Parse(lhsversion[0]);
            int rhsmajor = int.Parse(rhsversion[0]);
            int lhsminor = int.Parse(lhsversion[1]);
            int rhsminor = int.Parse(rhsversion[1]);

            if (lhsmajor < rhsmajor)
            {
                return true;
            }
            else if (lhsmajor == rhsmajor && lhsminor <= rhsminor)
            {
                return true;
            }
            
            return false;
        }

        public OperationResult ReadPortsFromServerXML()
        {
            using (RegistryHelper reghelper = new RegistryHelper(Registry.LocalMachine))
            {
                // Reads conf\server.xml under ls_install_dir and fills LACPort, LSPort and VDPort
                // from it. Registry failures are reported through ResultHandler, and a file that
                // won't load returns CannotAccessFile.
                if (reghelper.OpenSubKey(LicenseServerInstallKey, LicenseServerInstallKeyWow64, false))
                {
                    string lsInstallDir = string.Empty;
                    if (reghelper.GetValue("ls_install_dir", out lsInstallDir))
                    {

                        string serverxmlPath = Path.Combine(lsInstallDir, @"conf\server.xml");

                        XmlDocument serverXml = new XmlDocument();
                        // Null resolver: external DTDs and entities in server.xml are not fetched
                        // while loading.
                        serverXml.XmlResolver = null;
                        try
                        {
                            serverXml.Load(serverxmlPath);
                        }
                        catch (Exception exc)
                        {
                            Log.TraceException(exc);
                            return OperationResult.CannotAccessFile;
                        }

                        XmlNode serverNode = serverXml.SelectSingleNode("configuration/webServer");
                        if (serverNode != null)
                        {
                            // Port attributes are parsed outside the load handler, so a missing or
                            // non-numeric value propagates to the caller instead of becoming an
                            // OperationResult.
                            long webServerPort = long.Parse(serverNode.Attributes["port"].Value);

                            // A port of 0 means the secure port is used for wsl
                            if (webServerPort == 0)
                            {
                                // Example: port="0" securePort="8443" gives LACPort 8443.
                                webServerPort = long.Parse(serverNode.Attributes["securePort"].Value);
                            }

                            // LACPort is not added to InstalledPorts, unlike the LS, VD and WSL
                            // ports.
                            UserPrefs.LACPort = webServerPort;
                        }

                        serverNode = serverXml.SelectSingleNode("configuration/licenseServer");
                        if (serverNode != null)
                        {
                            UserPrefs.LSPort = long.Parse(serverNode.Attributes["port"].Value);
                            UserPrefs.InstalledPorts.Add(UserPrefs.LSPort.Value);
                        }

                        // The vendor daemon node is chosen by its name attribute; if the node or
                        // its port attribute is absent, VDPort keeps its prior value and the
                        // result is still Success.
                        serverNode = serverXml.SelectSingleNode("configuration/licenseServer/vendorDaemons/daemon[@name='OBROTRO']");
                        if (serverNode == null)
                        {
                            return OperationResult.Success; //means not configured will use default portlp
                        }

                        XmlAttribute serverAttribute = serverNode.Attributes["port"];
                        if (serverAttribute == null)
                        {
                            return OperationResult.Success; //means not configured will use default portlp
                        }

                        UserPrefs.VDPort = long.Parse(serverAttribute.Value);
                        UserPrefs.InstalledPorts.Add(UserPrefs.VDPort.Value);
                    }
                    else
                    {
                        Log.TraceError("Unable to read registry {0} {1}", LicenseServerInstallKey, "ls_install_dir");
                        // The reported argument joins key and value name, so the message shows the
                        // full path that failed.
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { LicenseServerInstallKey + @"\" + "ls_install_dir" });
                        return OperationResult.RegistryReadFailure;
                    }
                }
                else
                {
                    Log.TraceError("Unable to read registry {0}", LicenseServerInstallKey);
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { LicenseServerInstallKey });
                    return OperationResult.RegistryReadFailure;
                }
            }
            return OperationResult.Success;
        }

        /// <summary>
        /// Reads the Apache Listen port into WSLPort, except for LAC_WITHOUT_SLS upgrades. A
        /// missing httpd.conf throws, because the stream is opened outside any handler.
        /// </summary>
        public OperationResult ReadPortsFromConfig()
        {
            // Only if it is upgradefrom 11.8, the entries will be there in config file else use default
            // and enable dialog to enter ports
            if (UpgradeFrom == UpgradeFrom.LAC_WITHOUT_SLS)
            {
                return OperationResult.Success;
            }

            // If neither the SLS key nor the LicenseServer key opens, this stays empty and the
            // config path below becomes the relative "Apache\conf\httpd.conf".
            string slsInstallDir = "";
            using (RegistryHelper reghelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (reghelper.OpenSubKey(SimpleLicenseServiceInstallKey, SimpleLicenseServiceInstallKeyWow64, false))
                {
                    if (!reghelper.GetValue("sls_Install_Dir", out slsInstallDir))
                    {
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { LicenseServerInstallKey });
                        return OperationResult.RegistryReadFailure;
                    }
                }
                else
                {
                    // ResetHive is called before the same helper is reused for a second key.
                    reghelper.ResetHive();
                    //downgrade from 32 bit to 64 bit or 64bit to 32 bit
                    if (reghelper.OpenSubKey(LicenseServerInstallKey, LicenseServerInstallKeyWow64, false))
                    {
                        if (!reghelper.GetValue("wsl_install_dir", out slsInstallDir))
                        {
                            InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { LicenseServerInstallKey });
                            return OperationResult.RegistryReadFailure;
                        }
                    }
                }
            }

            // The stream is opened without a handler, so a missing file throws out of this method
            // instead of returning an error result.
            string configPath = Path.Combine(slsInstallDir, @"Apache\conf\httpd.conf");
            Log.TraceInfo("Httpd conf file location : {0}", configPath);
            //BUG FIX for 552783 
            using (StreamReader configReader = new StreamReader(configPath))
            {
                string fileContents = configReader.ReadToEnd();
                // Only the first Listen directive at the start of a line counts, so a commented-out
                // "#Listen" sample is passed over. Example: "Listen 8080" gives WSLPort 8080.
                string matchString = @"^([\r\n])*\s*(Listen)\s+([0-9]+)([\r\n])*\s*";
                // Multiline makes ^ match at each line start, so a Listen directive anywhere in
                // the file can match, and only the first match is used.
                Match listenMatch = Regex.Match(fileContents, matchString, RegexOptions.Multiline);
                if (listenMatch.Success)
                {
                    // The first digit run inside the matched text is the number that followed
                    // Listen, since "Listen" itself has no digits.
                    Match portMatch = Regex.Match(listenMatch.Value, "([0-9]+)");
                    if (portMatch.Success)
                    {
                        UserPrefs.WSLPort = long.Parse(portMatch.Value.Trim(' '));
                        UserPrefs.InstalledPorts.Add(UserPrefs.WSLPort.Value);
                        Log.TraceInfo("WSL port read from httpd.conf is : {0}", UserPrefs.WSLPort.ToString());
                    }
                    else
                    {
                        Log.TraceError("Unable to read port from httpd.conf");
                    }
                }
                else
                {
                    Log.TraceError("Unable to read line 'Listen XXXX' from httpd.conf");
                }

            } //using StreamReader
            
            return OperationResult.Success;
        }

        private OperationResult ReadandUpdatePortsFromLicenseFile()
        {
            // Looks up the license file location and, unless running quietly, asks the native
            // library for the LS and VD ports in it. Only the registry lookup can fail this
            // method.
            string licenseFileLocation = "";
            string licenseFileLocationTrimmed = "";

            //reading qfe.lic location
            using (RegistryHelper regHelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (!regHelper.OpenSubKey(FlexNetLicenseKey, FlexNetLicenseKeyWow64, false))
                {
                    Log.TraceError("Unable to open registry key {0} for ObrotroLicensing", FlexNetLicenseKey);
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { FlexNetLicenseKey });
                    return OperationResult.RegistryReadFailure;
                }
                if (!regHelper.GetValue("License", out licenseFileLocation))
                {
                    Log.TraceError("Unable to read registry value {0}\\{1}", FlexNetLicenseKey, "License");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { FlexNetLicenseKey + @"\" + "License" });
                    return OperationResult.RegistryReadFailure;
                }

                // Example: a value of "C:\Licenses;" becomes "C:\Licenses\" and the trimmed copy
                // "C:\Licenses"; only the untrimmed form goes to the native query, and the trimmed
                // one is only logged.
                licenseFileLocation = licenseFileLocation.Replace(';', '\\');
                // The value must be non-empty, since removing the last character of an empty
                // string throws.
                licenseFileLocationTrimmed = licenseFileLocation.Remove(licenseFileLocation.Length - 1);

                Log.TraceInfo("QueryLicFileLocation: Exit with License File Location : {0} and License File location trimmed {1}", licenseFileLocation, licenseFileLocationTrimmed);
            }

            int result = 0;
            //Read ports only if we are NOT in NO UI Display mode
            if (UserPrefs.DisplayMode != DisplayMode.Quiet)
            {
                int lsPort = 0;
                int vdPort = 0;
                try
                {  //the method fills the passed in arguments, i.e., the ports
                    result = NativeMethods.LSPortUtil_QueryLicFile(licenseFileLocation /* with backslash */, out lsPort, out vdPort);
                }
                catch (Exception exc)
                {
                    Log.TraceError("LSPCT: LSUpgradeWorker: Exception when reading port info {0}", exc.Message);
                    result = -1;
                }

                // Only a native return of 0 is trusted, and ports of 0 or less are dropped, so a
                // failed or partial query just leaves the defaults in place.
                if (result == 0)
                {
                    if (lsPort > 0)
                    {
                        UserPrefs.LSPort = lsPort;
                        UserPrefs.InstalledPorts.Add(lsPort);
                    }
                    if (vdPort > 0)
                    {
                        UserPrefs.VDPort = vdPort;
                        UserPrefs.InstalledPorts.Add(vdPort);
                    }
                }
            }

            // Reached whether the port query worked or not; port problems never fail the upgrade
            // on the LMC path.
            return OperationResult.Success;
        }

        /// <summary>
        /// Finds the SLS install folder the same way ReadPortsFromConfig does, then sets
        /// SARenewalOptionConfigured from SimpleLicenseServiceConfig.xml.
        /// </summary>
        public OperationResult CheckSARenewalOptionConfigured()
        {
            string slsInstallDir = "";
            using (RegistryHelper reghelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (reghelper.OpenSubKey(SimpleLicenseServiceInstallKey, SimpleLicenseServiceInstallKeyWow64, false))
                {
                    if (!reghelper.GetValue("sls_Install_Dir", out slsInstallDir))
                    {
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { LicenseServerInstallKey });
                        return OperationResult.RegistryReadFailure;
                    }
                }
                else
                {
                    reghelper.ResetHive();
                    //downgrade from 32 bit to 64 bit or 64bit to 32 bit
                    if (reghelper.OpenSubKey(LicenseServerInstallKey, LicenseServerInstallKeyWow64, false))
                    {
                        if (!reghelper.GetValue("wsl_install_dir", out slsInstallDir))
                        {
                            InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, new object[] { LicenseServerInstallKey });
                            return OperationResult.RegistryReadFailure;
                        }
                    }
                }
            }

            // With no readable install key, slsInstallDir stays empty and the file name is
            // resolved against the working directory.
            string configPath = Path.Combine(slsInstallDir, "SimpleLicenseServiceConfig.xml");

            Log.TraceInfo("SimpleLicensingService xml location : {0}", configPath);

            XmlDocument slsXml = new XmlDocument();
            // As in ReadPortsFromServerXML, no external DTDs or entities are resolved.
            slsXml.XmlResolver = null;
            try
            {
                slsXml.Load(configPath);
                XmlNode slsNode = slsXml.SelectSingleNode("Configurations/SARenewalConfigOptions");
                if (slsNode != null)
                {
                    // An empty node counts as not configured, so the user is treated as never
                    // having chosen.
                    if (string.IsNullOrEmpty(slsNode.InnerText))
                    {
                        InstallationEnvironment.SARenewalOptionConfigured = false;
                        Log.TraceInfo("Node exists but Empty inner Text, this is not possible. We will go ahead and consider it as SARenewal not configured");
                    }
                    else
                    {
                        // The text must match an SARenewalOptIn member name or number exactly. Any
                        // other text throws, and the handler below turns that into CannotAccessFile,
                        // with SARenewalOptionConfigured left unset.
                        InstallationEnvironment.UserPrefs.SARenewalOptInPreference = (SARenewalOptIn)Enum.Parse(typeof(SARenewalOptIn), slsNode.InnerText);                        
                        InstallationEnvironment.SARenewalOptionConfigured = true;
                        Log.TraceInfo("SA Renewal Option is configured to {0}", InstallationEnvironment.UserPrefs.SARenewalOptInPreference.ToString());
                    }
                }                
                else
                {
                    // Both "not configured" outcomes leave SARenewalOptInPreference unchanged;
                    // only the flag is cleared.
                    InstallationEnvironment.SARenewalOptionConfigured = false;
                    Log.TraceInfo("SA Renewal Option is not configured previously");
                }
            }
            catch (Exception exc)
            {
                Log.TraceException(exc);
                // A load failure such as a missing file returns before the flag is set, so
                // SARenewalOptionConfigured keeps whatever value it had.
                return OperationResult.CannotAccessFile;
            }
            return OperationResult.Success;
        }
    }
}
