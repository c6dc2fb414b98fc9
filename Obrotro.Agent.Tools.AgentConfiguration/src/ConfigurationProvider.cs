/*
 * Reads and writes the broker agent's machine settings: registry values under the agent's keys,
 * HTTP URL reservations, the agent's service config file, firewall rules and the
 * pending-file-rename list. OS version, the server/workstation checks and the install location are
 * looked up once and cached in fields; the other reads go to the registry on each call, some
 * through a registry view the caller picks. Most public members run inside a logger scope that
 * records their arguments and return value, and the registry readers log any exception and rethrow
 * it. UpdateAgentConfigFile and EnableBrokerPorts treat the stored WCF port as the old one, so
 * they see the previous value only until SetWorkstationAgentPortNumber stores the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obrotro.Agent.Tools.AgentConfiguration.Exceptions;
using Obrotro.Agent.Tools.AgentConfiguration.Logging;
using Obrotro.Agent.Tools.AgentConfiguration.PInvoke;
using Obrotro.Agent.Tools.AgentConfiguration.Utils;
using Unity;
using Microsoft.Win32;
using Interop.NetFwTypeLib;
using Registry = Microsoft.Win32.Registry;
using RegistryKey = Microsoft.Win32.RegistryKey;
using RegistryView = Obrotro.Agent.Tools.AgentConfiguration.PInvoke.RegistryView;

namespace Obrotro.Agent.Tools.AgentConfiguration
{
    /// <summary>
    /// Represents VDO configuration values found in the registry
    /// </summary>
    internal sealed class ConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Class name passed to every logger scope opened in this class.
        /// </summary>
        private const string ClassName = "ConfigurationProvider";

        /// <summary>
        /// Path part that is joined with a port into the agent URL reserved and released in
        /// UpdateAgentConfigFile.
        /// </summary>
        private const string AgentBaseUrl = "/Obrotro/VirtualDesktopAgent/";

        /// <summary>
        /// MSI upgrade code whose installed products ListOfInstalledVdaVersions reports.
        /// </summary>
        private const string BrokerAgentUpgradeCode = "{BAF5CDCA-ED04-4FD6-B1CC-33BFEFAE3B5E}";

        /// <summary>
        /// Null means not yet computed; after the first read the getters return the cached value
        /// without checking the OS again.
        /// </summary>
        private bool? _isServerOs;
        private bool? _isWorkStationOs;
        /// <summary>
        /// Starts at the enum's default value; OSVersion queries the OS only while this field
        /// equals OS.Invalid.
        /// </summary>
        private OS _osVersion;
        /// <summary>
        /// Null until the first read. A missing registry value is cached as an empty string, so the
        /// registry is read at most once.
        /// </summary>
        private string _installLocation;

        private readonly IUnityContainer _container;
        private readonly ILogger _logger;
        private readonly Msi _msi;

        /// <summary>
        /// The container must be able to resolve ILogger; it is also passed on to Msi, HttpApi and
        /// FirewallConfiguration.
        /// </summary>
        public ConfigurationProvider(IUnityContainer container)
        {
            _container = container;
            _logger = _container.Resolve<ILogger>();
            _msi = new Msi(_container);
        }

        /// <summary>
        /// Checks to see if the broker agent is installed
        /// </summary>
        public bool IsBrokerAgentInstalled
        {
            get
            {
                using (var func = _logger.LogFunction<bool>(ClassName, "IsBrokerAgentInstalled"))
                using (var key = Registry.LocalMachine.OpenSubKey(Strings.RegKey_VirtualDesktopAgent, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    // -1 is the fallback when either the key or the value is missing.
                    int productInstalled = -1;
                    if (key != null)
                    {
                        productInstalled = (int)key.GetValue(Strings.KeyName_ProductInstalled, -1);
                    }
                    // Installed only when the stored DWORD equals BrokerAgentInstallVersion
                    // exactly; any other value, higher or lower, counts as not installed.
                    func.ReturnValue = (productInstalled == MainDataModel.BrokerAgentInstallVersion);
                    return func.ReturnValue;
                }
            }
        }

        /// <summary>
        /// Finds the list of installed Vda versions
        /// </summary>
        /// <returns>List of installed Vda versions.</returns>
        public List<MsiVersion> ListOfInstalledVdaVersions()
        {
            var versions = new List<MsiVersion>();
            // The Msi helper appends each version it finds; an empty list means no matching
            // product.
            _msi.GetInstalledVersions(BrokerAgentUpgradeCode, versions);
            return versions;
        }

        /// <summary>
        /// Checks to see if the OS is server OS
        /// </summary>
        public bool IsServerOs
        {
            get
            {
                if (_isServerOs == null)
                {
                    using (var func = _logger.LogFunction<bool>(ClassName, "IsServerOs"))
                    {
                        var os =  OSVersion;
                        _isServerOs = false;
                        // Only these five OS values count as server; every other value, including
                        // ones not listed, gives false.
                        if ((os == OS.WindowsServer2003) || (os == OS.WindowsServer2003R2) || (os == OS.Windows2000Server)
                            || (os == OS.WindowsServer2008R2) || (os == OS.Windows8Server))
                        {
                            _isServerOs = true; 
                        }
                        func.ReturnValue = (bool)_isServerOs;
                    }
                }
                return (bool) _isServerOs;
            }
        }

        /// <summary>
        /// Checks to see if the OS is a Workstation OS
        /// </summary>
        public bool IsWorkStationOs
        {
            get
            {
                if (_isWorkStationOs == null)
                {
                    using (var func = _logger.LogFunction<bool>(ClassName, "IsWorkStationOs"))
                    {
                        var os =  OSVersion;
                        _isWorkStationOs = false;
                        // Only XP, Vista, 7 and 8 count here, so an OS can be neither server nor
                        // workstation; the two properties are not opposites.
                        switch (os)
                        {
                            case OS.WindowsXP:
                            case OS.WindowsVista:
                            case OS.Windows7:
                            case OS.Windows8:
                                _isWorkStationOs = true; 
                                break;
                        }
                        func.ReturnValue = (bool)_isWorkStationOs;
                    }
                }
                return (bool)_isWorkStationOs;
            }
        }

        /// <summary>
        /// Finds the operating system version I.e. WindowsServer2003, WindowsVista, Windows7
        /// </summary>
        /// <returns>OSVersion enum</returns>
        public OS OSVersion
        {
            get
            {
                if (_osVersion == OS.Invalid)
                {
                    using (var func = _logger.LogFunction<OS>(ClassName, "OSVersion"))
                    {
                        // Fills the cache and the logged return value in one assignment.
                        func.ReturnValue = _osVersion = UnsafeNativeWindowsMethods.GetVersionEx();
                    }
                }
                return _osVersion;
            }
        }

        /// <summary>
        /// Reads the install location
        /// </summary>
        public string GetInstallLocation
        {
            get
            {
                if (_installLocation == null)
                {
                    using (var func = _logger.LogFunction<string>(ClassName, "GetInstallLocation"))
                    {
                        // Set before the read so that a missing key or value caches an empty
                        // string rather than leaving null, which would trigger another read.
                        _installLocation = string.Empty;
                        using (var regkey = Registry.LocalMachine.OpenSubKey(Strings.RegKey_InstallData, RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            if (regkey != null)
                            {
                                _installLocation = (string)regkey.GetValue(Strings.KeyName_Location, string.Empty);
                            }
                            func.ReturnValue = _installLocation;
                        }
                    }
                }
                return _installLocation;
            }
        }

        /// <summary>
        /// Finds the list of controller names from the registry
        /// </summary>
        /// <returns>The list of controller names</returns>
        public string TheListOfControllerNames(RegistryView registryView)
        {
            var controllerNames = string.Empty;
            using (var func = _logger.LogFunction<string>(ClassName, MethodBase.GetCurrentMethod().Name, () => registryView))
            {
                var hive = new PInvoke.Registry();
                // The caller's RegistryView decides which view of HKLM is opened; the setters
                // below always write through Microsoft.Win32.Registry.LocalMachine.
                using (var regKey = hive.OpenHive(RegistryHive.LocalMachine, registryView))
                {
                    try
                    {
                        var key = regKey.OpenSubKey(Strings.RegKey_VirtualDesktopAgent, false);
                        if (key != null)
                        {
                            // Stays empty when the agent key does not exist.
                            controllerNames = key.GetValue("ListOfDDCs");
                        }
                        func.ReturnValue = controllerNames;
                    }
                    catch (Exception e)
                    {
                        // Logged here, then rethrown so the caller still sees the failure.
                        _logger.LogException(e);
                        throw;
                    }
                }
            }
            return controllerNames;
        }

        /// <summary>
        /// Writes the list of controller names to the registry
        /// </summary>
        public void SetListOfControllerNames(string controllerNames)
        {
            using (_logger.LogFunction(ClassName, MethodBase.GetCurrentMethod().Name, () => controllerNames))
            {
                // Read before the write so the old list can be compared with the new one; this
                // read always uses the default view.
                var currentControllers = TheListOfControllerNames(RegistryView.Default);
                using (var regkey = OpenOrCreateKey(Strings.RegKey_VirtualDesktopAgent))
                {
                    regkey.SetValue("ListOfDDCs", controllerNames);

                    // Check to see if names have changed and set RegistryOverridesAUO registry legacy apps depend on
                    bool listOfDDCsChanged = false;
                    // Names are split on single spaces, and order does not matter: "a b" becoming
                    // "b a" is not a change.
                    var currentNames = currentControllers.Split(' ');
                    var newNames = controllerNames.Split(' ');
                    // A different count counts as a change at once, e.g. "a" becoming "a b".
                    if (currentNames.Count() != newNames.Count())
                    {
                        listOfDDCsChanged = true;
                        // Nothing in this class clears the override flag, so once set it stays set
                        // through later writes that change nothing.
                        SetRegistryOverridesAutoUpdate();
                    }
                    else
                    {
                        // Differences are checked both ways to catch replaced names: "a a" against
                        // "a b" has equal counts and an empty current-minus-new set, but
                        // new-minus-current is {b}, so it counts as a change.
                        var names = currentNames.Except(newNames);
                        if (names.Count() != 0)
                        {
                            listOfDDCsChanged = true;
                            SetRegistryOverridesAutoUpdate();
                        }
                        else
                        {
                            names = newNames.Except(currentNames);
                            if (names.Count() != 0)
                            {
                                listOfDDCsChanged = true;
                                SetRegistryOverridesAutoUpdate();
                            }
                        }
                    }

                    _logger.LogInfo("currentControllers = " + string.Join(" ", currentNames) + " newControllers = " + string.Join(" ", newNames) + " listOfDDCsChanged = " + listOfDDCsChanged);

                    // Clear out the search key if exists, which is no longer used by xmd.
                    DeleteValue(Strings.RegKey_VirtualDesktopAgent, Strings.KeyName_FarmGUID);
                }
            }
        }

        /// <summary>
        /// Writes the proxy config to the registry
        /// </summary>
        /// <param name="proxyConfig"></param>
        public void SetProxyConfig(string proxyConfig)
        {
            using (_logger.LogFunction(ClassName, MethodBase.GetCurrentMethod().Name, () => proxyConfig))
            {
                using (var regkey = OpenOrCreateKey(Strings.RegKey_VirtualDesktopAgent))
                {
                    regkey.SetValue(Strings.KeyName_ProxySettings, proxyConfig);
                }
            }
        }

        /// <summary>
        /// Writes a registry key that indicates to the legacy apps that an AUO is present
        /// </summary>
        public void SetRegistryOverridesAutoUpdate()
        {
            using (_logger.LogFunction (ClassName, MethodBase.GetCurrentMethod().Name))
            {
                using (var regkey = OpenOrCreateKey(Strings.RegKey_VirtualDesktopAgent))
                {
                    // An int argument is stored as a DWORD with value 1.
                    regkey.SetValue(Strings.KeyName_RegistryOverridesAutoUpdate, 1);
                }
            }
        }

        public void SetRegistrySuppressRegistration()
        {
            using (_logger.LogFunction (ClassName, "SetRegistrySupressReg"))
            {
                // Sets the suppress-registration value under the State2 key rather than the agent
                // key.
                using (var regkey = OpenOrCreateKey(Strings.RegKey_State2))
                {
                    regkey.SetValue(Strings.KeyName_SuppressReg, 1);
                }
            }
        }

        /// <summary>
        /// Reads the wcf port number the agent is listing on
        /// </summary>
        /// <returns>The wcf port number</returns>
        public int GetExistingWorkstationAgentPortNumber(RegistryView registryView)
        {
            // -1 means no port is stored: the key is missing or the value is empty.
            var wcfPortNumber = -1;
            using (var func = _logger.LogFunction<int>(ClassName, MethodBase.GetCurrentMethod().Name, () => registryView))
            {
                var hive = new PInvoke.Registry();
                using (var regKey = hive.OpenHive(RegistryHive.LocalMachine, registryView))
                {
                    try
                    {
                        var key = regKey.OpenSubKey(Strings.RegKey_InstallData, false);
                        if (key != null)
                        {
                            var portString = key.GetValue(Strings.KeyName_WcfPort);
                            if (!string.IsNullOrEmpty(portString))
                            {
                                // Convert.ToInt32 throws FormatException on non-numeric text such
                                // as "80a"; the catch below logs it and rethrows it.
                                wcfPortNumber = func.ReturnValue = Convert.ToInt32(portString);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogException(e);
                        throw;
                    }
                }
            }
            return wcfPortNumber;
        }

        /// <summary>
        /// Writes the wcf port number we should listen on into the registry, where we will find it
        /// during subsequent releases to look for the agent port used
        /// </summary>
        /// <param name="wcfPortNumber">The wcf port number we should listen on.</param>
        public void SetWorkstationAgentPortNumber(int wcfPortNumber)
        {
            using (_logger.LogFunction(ClassName, MethodBase.GetCurrentMethod().Name, () => wcfPortNumber))
            {
                using (var regkey = OpenOrCreateKey(Strings.RegKey_InstallData))
                {
                    // Stored as a string under InstallData, which matches
                    // GetExistingWorkstationAgentPortNumber reading it as text and converting it.
                    regkey.SetValue(Strings.KeyName_WcfPort, wcfPortNumber, RegistryValueKind.String);
                }

                // A second copy of the same port, this time as a DWORD under the agent key.
                using (var regkey = OpenOrCreateKey(Strings.RegKey_VirtualDesktopAgent))
                {
                    // we need this key for legacy apps launching from broker session
                    regkey.SetValue(Strings.KeyName_ControllerRegistrarPort, wcfPortNumber, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Gets farm guid from the registry
        /// </summary>
        /// <returns>Farm guid</returns>
        public string TheFarmGuid(RegistryView registryView)
        {
            using (var func = _logger.LogFunction<string>(ClassName, "GetFarmGuid", () => registryView))
            {
                var farmGuid = string.Empty;
                var hive = new PInvoke.Registry();
                using (var regKey = hive.OpenHive(RegistryHive.LocalMachine, registryView))
                {
                    try
                    {
                        var key = regKey.OpenSubKey(Strings.RegKey_VirtualDesktopAgent, false);
                        if (key != null)
                        {
                            // Stays empty when the agent key does not exist.
                            farmGuid = key.GetValue(Strings.KeyName_FarmGUID);
                        }
                        func.ReturnValue = farmGuid;
                    }
                    catch (Exception e)
                    {
                        _logger.LogException(e);
                        throw;
                    }
                }
                return farmGuid;
            }
        }

        /// <summary>
        /// Writes farm guid to the registry
        /// </summary>
        public void SetFarmGuid(string farmGuid)
        {
            using (_logger.LogFunction(ClassName, MethodBase.GetCurrentMethod().Name, () => farmGuid))
            {
                using (var regkey = OpenOrCreateKey(Strings.RegKey_VirtualDesktopAgent))
                {
                    // Writing the GUID deletes the ListOfDDCs value, the reverse of
                    // SetListOfControllerNames.
                    regkey.SetValue(Strings.KeyName_FarmGUID, farmGuid);

                    // Clear out the controller names if exists, which is no longer used by xmd.
                    DeleteValue(Strings.RegKey_VirtualDesktopAgent, "ListOfDDCs");
                }
            }
        }

        /// <summary>
        /// Writes into the broker agent config file the endpoint we are listening on for VDO Broker Agent WCF calls
        /// </summary>
        /// <param name="wcfPort">The value to use in the config file.</param>
        public void UpdateAgentConfigFile(int wcfPort)
        {
            using (_logger.LogFunction(ClassName, MethodBase.GetCurrentMethod().Name, () => wcfPort))
            {
                // Remove any existing URL reservations
                ushort existingBrokerPort = (ushort) this.GetExistingWorkstationAgentPortNumber(RegistryView.Default);
                // Convert.ToUInt16 throws OverflowException for a port outside 0–65535, e.g.
                // 70000, before any reservation is touched.
                var newComponent = new ComponentUrl(Convert.ToUInt16(wcfPort), AgentBaseUrl);
                // Built from the port read from the registry above, so this is the URL reserved
                // under the earlier setting.
                var existingComponent = new ComponentUrl(existingBrokerPort, AgentBaseUrl);

                // The using block disposes HttpApi once the reservations are done.
                using (var httpApi = new HttpApi(_container))
                {
                    _logger.LogInfo("Configuring URL access for Workstation Agent Service.");

                    // We use multiple SDDLs, this is a hack just get this to work.
                    httpApi.RemoveUrlReservation(existingComponent.Url, "D:(A;;GX;;;S-1-5-20)"); // NT Authority/Network Service
                    httpApi.RemoveUrlReservation(existingComponent.Url, "D:(A;;GX;;;S-1-5-80-3034156332-2544749427-1608259134-1317875859-4063208518)"); //NT SERVICE/cdsbroker
                    httpApi.RemoveUrlReservation(existingComponent.Url, "D:(A;;GX;;;S-1-5-80-1644962145-3725076467-2175993199-4005059230-3516689904)"); //NT SERVICE/ctxvda    

                    // The removals run first, so when the port is unchanged the same URL is
                    // released and then reserved again under this one descriptor.
                    httpApi.ReserveUrl(newComponent.Url, "D:(A;;GX;;;S-1-5-80-1644962145-3725076467-2175993199-4005059230-3516689904)"); //NT SERVICE/ctxvda    

                    _logger.LogInfo("Finished updating URL Access...");
                }

                _logger.LogInfo("Updating broker agent config file...");
                // Install location comes from the cached registry read; the exe path built from it
                // is what ConfigFileEditor receives.
                var agentInstallLocation = this.GetInstallLocation + "\\";
                _logger.LogInfo("agentInstallLocation: {0}", agentInstallLocation);
                var agentExePath = System.IO.Path.Combine(agentInstallLocation, Strings.AgentExeName);
                _logger.LogInfo("agentExePath: {0}", agentExePath);

                var editor = new ConfigFileEditor(agentExePath);
                // Each call sets the port of one named service endpoint; nothing reaches disk
                // until Save runs.
                editor.UpdateServiceEndpointAddressPortNumber("Obrotro.Cds.BrokerAgent.LaunchManager", wcfPort);
                editor.UpdateServiceEndpointAddressPortNumber("Obrotro.Cds.BrokerAgent.QueryManagerCBPv1", wcfPort);
                editor.UpdateServiceEndpointAddressPortNumber("Obrotro.Cds.BrokerAgent.QueryManagerCBPv1_5", wcfPort);
                editor.UpdateServiceEndpointAddressPortNumber("Obrotro.Cds.BrokerAgent.ConfigurationManagerService", wcfPort);
                editor.UpdateServiceEndpointAddressPortNumber("Obrotro.Cds.BrokerAgent.SessionManager", wcfPort);
                editor.Save();

                _logger.LogInfo("Finished updating workstation agent config file...");
            }
        }

        /// <summary>
        /// Prevents the OS from asking for reboot due to PendingFileRenameOperations
        /// </summary>
        public void HidePendingReboots()
        {
            // Opened writable; when the key is missing the method returns without changing
            // anything.
            using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey(Strings.RegKey_SessionManager, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (hklm == null)
                    return;

                // The as-cast yields null for a missing value or a value of another type, and then
                // nothing is moved.
                var pendingRenameOps = hklm.GetValue(Strings.RegValueName_PendingFileRenameOperations) as string[];
                if (pendingRenameOps != null)
                {
                    // The list is copied to the backup value before the original is deleted, so it
                    // is never held only in memory.
                    hklm.SetValue(Strings.RegValueName_PrevPendingFileRenameOperations, pendingRenameOps, RegistryValueKind.MultiString);
                    hklm.DeleteValue(Strings.RegValueName_PendingFileRenameOperations);
                }
            }
        }

        /// <summary>
        /// Restores PendingFileRenameOperations
        /// </summary>
        public void RestorePendingReboots()
        {
            using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey(Strings.RegKey_SessionManager, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (hklm == null)
                    return;

                // Restore puts the backup first: backup [a, b] and current [c] give [a, b, c].
                // With no backup, the current list is left untouched.
                var prevPendingRenameOps = hklm.GetValue(Strings.RegValueName_PrevPendingFileRenameOperations) as string[];
                var newPendingRenameOps = hklm.GetValue(Strings.RegValueName_PendingFileRenameOperations) as string[];
                if (prevPendingRenameOps != null)
                {
                    if (newPendingRenameOps != null)
                    {
                        prevPendingRenameOps = prevPendingRenameOps.Concat(newPendingRenameOps).ToArray();
                    }
                    hklm.SetValue(Strings.RegValueName_PendingFileRenameOperations, prevPendingRenameOps, RegistryValueKind.MultiString);
                    // Deleting the backup makes a second Restore do nothing.
                    hklm.DeleteValue(Strings.RegValueName_PrevPendingFileRenameOperations);
                }
            }
        }

        /// <summary>
        /// Deletes the existing firewall rules and adds a priority rule to allow traffic on for broker agent.
        /// </summary>
        public void EnableBrokerPorts(int wcfPort)
        {
            using (_logger.LogFunction(ClassName, MethodBase.GetCurrentMethod().Name, () => wcfPort))
            {
                // -1 when no port was stored before.
                var existingPortNumber = this.GetExistingWorkstationAgentPortNumber(RegistryView.Default);
                var firewallConfig = new FirewallConfiguration(_container);
                // When the firewall service is not running, no rule is changed and the method only
                // logs.
                if (firewallConfig.IsFirewallServiceRunning)
                {
                    // Allow TCP traffic on the wcf port for broker agent
                    if (wcfPort != existingPortNumber && existingPortNumber != -1)
                    {
                        // The old rule, found by friendly name, is removed only when a stored port
                        // exists and differs: stored 8080 with new 8081 removes it, while stored
                        // -1 does not.
                        _logger.LogInfo("Workstation agent port number changing from {0} to {1},", existingPortNumber, wcfPort);
                        firewallConfig.RemovePortException(Strings.WorkstationAgentFriendlyName, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
                    }

                    var nfi = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;

                    // Adds an inbound TCP rule in the agent's group, even when the port is
                    // unchanged and the old rule was kept; the port text uses the current
                    // culture's number format.
                    firewallConfig.AddPortException(Strings.WorkstationAgentFriendlyName, Strings.WorkstationAgentDesc, wcfPort.ToString(nfi),
                                                    NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, Strings.AdvFirewallGroupName, NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN);
                    _logger.LogInfo("{0} {1}: New WCF Port specified is opened in firewall and enabled", Strings.WorkstationAgentFriendlyName, wcfPort);
                }
                else
                {
                    _logger.LogInfo("The firewall service is not running.");
                }
                firewallConfig.Dispose();   
            }
        }

        public void PrintConfiguration(RegistryView registryView)
        {
            // Logs a snapshot of the configuration; reading the properties also fills the OS and
            // install-location caches.
            var installedVersions = this.ListOfInstalledVdaVersions();

            _logger.LogInfo("IsServerOs is " + this.IsServerOs);
            _logger.LogInfo("IsWorkStationOs is " + this.IsWorkStationOs);

            _logger.LogInfo("installedVersions count is " + installedVersions.Count);
            foreach (var version in installedVersions)
            {
                _logger.LogInfo("Vda version {0} is installed.", version);
            }

            _logger.LogInfo("Install Location " + this.GetInstallLocation);
            _logger.LogInfo("Wcf Port Number " + this.GetExistingWorkstationAgentPortNumber(registryView));
            _logger.LogInfo("Farm Guid " + this.TheFarmGuid(registryView));
            _logger.LogInfo("Controller Names" + this.TheListOfControllerNames(registryView));
            _logger.LogInfo("IsBrokerAgentInstalled is " + this.IsBrokerAgentInstalled);
        }

        /// <summary>
        /// Creates the given subkey (or if it already exists, just opens it) with write access.
        /// </summary>
        /// <param name="subKey"></param>
        /// <returns></returns>
        private static RegistryKey OpenOrCreateKey(string subKey)
        {
            // CreateSubKey opens the key if it exists and creates it if not; the caller owns the
            // returned key and must dispose it.
            var regkey = Registry.LocalMachine.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (regkey == null)
            {
                throw new RegistryKeyException(subKey);
            }
            return regkey;
        }

        /// <summary>
        /// Deletes the specified value from the registry key.
        /// </summary>
        /// <param name="subKey"></param>
        /// <param name="valueKey"></param>
        private static void DeleteValue(string subKey, string valueKey)
        {
            // A missing key is skipped, a missing value is ignored (throwOnMissingValue is false),
            // and any ArgumentException is swallowed.
            try
            {
                using (var regkey = Registry.LocalMachine.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (regkey != null)
                        regkey.DeleteValue(valueKey, false);
                }
            }
            catch (ArgumentException) { }
        }
    }
}
