using System;
using System.Collections;
using System.Linq;
using System.Globalization;
using System.Runtime.InteropServices;
using System.ServiceProcess;

using Unity;
using Obrotro.Agent.Tools.AgentConfiguration.Logging;

namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    #region FirewallConfiguration
    /// <summary>
    /// Class that provides firewall configurations to automatically exclude applications for allowing inbound traffic.
    /// Provides API to exclude an inbound application instead of modifying port. This is required
    /// because some of the applications (like Agent) choose a port dynamically on their own each time they are launched.
    /// This task involves dealing with COM objects provided by source. This class makes use these COM objects to
    /// configure the firewall application exceptions.
    /// </summary>
    public sealed class FirewallConfiguration : IDisposable
    {
        private const string ClassName = "FirewallConfiguration";
        private const string CLSID_FIREWALL_MANAGER = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";
        //CLSID FOR ALLOWING APPLICATION
        private const string PROGID_ALLOW_APPLICATION = "HNetCfg.FwAuthorizedApplication";
        //CLSID FOR OPENING PORT
        private const string PROGID_OPEN_PORT = "HNetCfg.FWOpenPort";
        //CLSID FOR ADVANCED FIREWALL
        private const string PROGID_ADV_FIREWALL = "HNetCfg.FwPolicy2";
        //CLSID FOR ADVANCED FIREWALL RULES
        private const string PROGID_ADV_FIREWALL_RULE = "HNetCfg.FWRule";
        // Even in Windows 7, Windows Firewall service is named MpsSvc 
        private const string WindowsFirewallServiceName = "MpsSvc";

        /// <summary>
        /// fwManager serves the fallback lists. It also serves IsFirewallEnabled,
        /// IsAppAlreadyExcluded and IsPortAlreadyExcluded, even when advanced rules handle add and
        /// remove. Either field is null if its creation failed.
        /// </summary>
        private Interop.NetFwTypeLib.INetFwMgr fwManager = null;
        private Interop.NetFwTypeLib.INetFwPolicy2 fwPolicy2 = null;

        private bool bDisposed;

        readonly IUnityContainer _container;
        readonly ILogger _logger;

        /// <summary>
        /// The number format is taken from the current culture at construction. It is used only to
        /// parse the single fallback port.
        /// </summary>
        private NumberFormatInfo numberFormatInfo =
                    CultureInfo.CurrentCulture.NumberFormat;

        //PUBLIC METHODS...
        #region Public Methods

        /// <summary>
        /// Constructor. Initializes the firewall manager and also determines if
        /// Advanced Firewall configration is possible or not.
        /// </summary>
        public FirewallConfiguration(IUnityContainer container)
        {
            _container = container;
            _logger = _container.Resolve<ILogger>();

            //Initialize the Firewall Manager
            fwManager = GetFirewallManager();

            //The IFirewall Policy is used for Advanced Firewall configuration
            //This is not supported on W2K3 and XP. On Vista it requires Firewall
            //in ON state. On exception -- log error and move on silently.
            this.fwPolicy2 = GetFirewallPolicy2();

            // By default rules apply to all profiles, which in fallback mode means the standard
            // and domain profiles.
            CurrentProfileOnly = false;
        }

        /// <summary>
        /// Returns true if firewall is enabled in the current profile. False otherwise.
        /// </summary>
        public bool IsFirewallEnabled
        {
            get
            {
                using (var func = _logger.LogFunction<bool>(ClassName, "IsFirewallEnabled"))
                {
                    try
                    {
                        // Any failure returns false, including a null manager, so false also means
                        // the state could not be read. ReturnValue is set so the logging scope
                        // records the result.
                        func.ReturnValue = fwManager.LocalPolicy.CurrentProfile.FirewallEnabled;
                        return func.ReturnValue;
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("Unable to get Firewall data. COM runtime error {0}", e.ToString());
                        return false;
                    }
                    catch (ArgumentNullException e1)
                    {
                        _logger.LogError("Null reference. This could also happen if firewall is turned off {0}", e1.ToString());
                        return false;
                    }
                    catch (Exception e2)
                    {
                        _logger.LogError("Unknown Exception. Unable to get Firewall data {0}", e2.ToString());
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if Firewall Windows service name MpsSvc is running and false otherwise
        /// </summary>
        public bool IsFirewallServiceRunning
        {
            get
            {
                var isFwServiceRunning = false;
                using (var func = _logger.LogFunction<bool>(ClassName, "IsFirewallServiceRunning"))
                {
                    // The value is stored in the logging scope before the scope is disposed, so
                    // the exit log records the result.
                    isFwServiceRunning = (func.ReturnValue = WindowsService.IsServiceRunning(WindowsFirewallServiceName));
                }
                return isFwServiceRunning;
            }
        }
        /// <summary>
        /// Returns true if Advanced Firewall is supported on this OS.
        /// </summary>
        public bool IsAdvanceFirewallSupported
        {
            get
            {
                // This is decided once, in the constructor. If INetFwPolicy2 could not be created
                // then, every add, remove and rule-group call on this instance uses the older
                // per-profile lists, or returns false, for the whole life of the object.
                if (this.fwPolicy2 != null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// If set this will exclude only the current profile.
        /// Will exclude all profiles otherwise. Only has effect when
        /// Advanced Firewall setting.
        /// </summary>
        public bool CurrentProfileOnly
        {
            // The fallback methods also read this flag. When true they touch only the current
            // profile; when false they touch the standard and domain profiles.
            get;
            set;
        }

        /// <summary>
        /// Adds a application to firewall exception
        /// </summary>
        /// <param name="name">Name of the application</param>
        /// <param name="applicationPath">Full path of the application</param>
        /// <param name="description">Description of the application</param>
        /// <param name="allowedPorts">Comma-separated string containing port numbers or port-ranges given as<[portnum1,portnum2,(port1-port2)]></param>
        ///                     Ignored for "Allow application" configurations.
        ///                     Applied for "Port exclusion" configurations. For example, "80, 1000-1010" specifies that ports 80, 1000,1001 ... 1010
        ///                     should be allowed.
        /// <param name="protocol">Protocol (Default is TCP)</param>
        /// <param name="direction">Direction (Inbound or Outbound)</param>
        /// <param name="groupName">Name given to an optional group of rules configured as part of application exception</param>
        public void AddApplicationException(string name, string applicationPath, string description, string allowedPorts,
                                            Interop.NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol, string groupName, Interop.NetFwTypeLib.NET_FW_RULE_DIRECTION_ direction)
        {

            // COM errors are logged and swallowed, so a normal return does not prove the exception
            // was added. Any other exception is logged and rethrown.
            try
            {
                if (IsAdvanceFirewallSupported)
                {
                    //On Win7 we will use the newer INetFwRule COM Object to add a new configuration.
                    AddRuleToAdvancedFirewall(name, applicationPath, description, allowedPorts, protocol, groupName, direction);
                }
                else
                {
                    // The fallback ignores allowedPorts, protocol, groupName and direction; only
                    // name and path are used.
                    FWAddAppExceptionSimple(name, applicationPath);
                }
            }
            catch (COMException e)
            {
                _logger.LogError("AddApplicationException: COM runtime error. Failed to add {0} application to firewall exceptions. {1}", name, e.ToString());
            }
            catch (Exception e1)
            {
                _logger.LogError("AddApplicationException: Unknown Exception. Failed to add {0} application to firewall exceptions. {1}", name, e1.ToString());
                throw;
            }
        }

        /// <summary>
        /// Adds a port with corresponding protocol to firewall exceptions (FirewallEnabled-mode only)
        /// </summary>
        /// <param name="name">Name of the application</param>
        /// <param name="description">Description of the port exception</param>
        /// <param name="allowedPorts">Comma-separated string containing port numbers or port-ranges given as<[portnum1,portnum2,(port1-port2)]></param>
        ///																	 For example, "80, 1000-1010" specifies that ports 80, 1000,1001 ... 1010
        ///                                                                  should be allowed.
        /// <param name="protocol">Protocol (Default is TCP)</param>
        /// <param name="direction">Direction (Inbound or Outbound)</param>
        /// <param name="groupName">Name given to an optional group of rules configured as part of application exception</param>
        public void AddPortException(string name, string description, string allowedPorts, Interop.NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol,
                                     string groupName, Interop.NetFwTypeLib.NET_FW_RULE_DIRECTION_ direction)
        {

            try
            {
                if (IsAdvanceFirewallSupported)
                {
                    //On Win7 we will use the newer INetFwRule COM Object to add a new configuration
                    AddRuleToAdvancedFirewall(name, null, description, allowedPorts, protocol, groupName, direction);
                }
                else
                {
                    // In the fallback path allowedPorts must be one whole number, such as "8080".
                    // A list or range like "80, 1000-1010", or an empty string, throws
                    // FormatException, and null throws ArgumentNullException. Both are logged
                    // below and the call returns without opening any port. Parsing uses the
                    // culture captured when this instance was built.
                    FWAddPortExceptionSimple(name, Int32.Parse(allowedPorts, numberFormatInfo), protocol);
                }
            }
            catch (COMException e)
            {
                _logger.LogError("AddApplicationException: COM runtime error. Failed to add {0} application to firewall exceptions. {1}", name, e.ToString());
                return;
            }
            catch (ArgumentNullException e1)
            {
                _logger.LogError("AddApplicationException: Null Reference. Port number specified maybe null. {0}", e1.ToString());
                return;
            }
            catch (FormatException e2)
            {
                _logger.LogError("AddApplicationException: Format Exception. Port number {0} specified may not be of correct format. {1}", allowedPorts, e2.ToString());
                return;
            }
            catch (Exception e3)
            {
                _logger.LogError("AddApplicationException: Unknown Exception. Failed to add {0} application to firewall exceptions. {1}", name, e3.ToString());
                throw;
            }
        }

        /// <summary>
        /// Removes a application from firewall exception
        /// </summary>
        /// <param name="name">Name of the application</param>
        /// <param name="applicationPath">Full path of the application</param>
        public void RemoveApplicationException(string name, string applicationPath)
        {
            try
            {
                if (IsAdvanceFirewallSupported)
                {
                    //On Win7 we will use the newer INetFwRule COM Object to remove a existing
                    //rule.
                    RemoveRuleFromAdvancedFirewall(name);
                }
                else
                {
                    FWRemoveAppExceptionSimple(applicationPath);
                }
            }
            catch (COMException e)
            {
                _logger.LogError("RemoveApplicationException: COM runtime error. Failed to remove {0} application from firewall exceptions. {1}", name, e.ToString());
                return;
            }
            catch (Exception e1)
            {
                _logger.LogError("RemoveApplicationException: Unknown Exception. Failed to remove {0} application from firewall exceptions. {1}", name, e1.ToString());
                throw;
            }
        }

        /// <summary>
        /// Removes  a port from firewall exception
        /// </summary>
        /// <param name="name">Description of the port exception</param>
        /// <param name="protocol">Protocol (Default is TCP)</param>
        public void RemovePortException(string name, Interop.NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            try
            {
                if (IsAdvanceFirewallSupported)
                {
                    //On Win7 using more powerful NetFwRule COM Object to remove
                    // rule corresponding to this application (configured before)
                    RemoveRuleFromAdvancedFirewall(name);
                }
                else
                {
                    // The fallback looks up the entry by its friendly name in the current
                    // profile's open ports. It then removes that port number with the given
                    // protocol.
                    FWRemovePortExceptionSimple(name, protocol);
                }
            }
            catch (COMException e)
            {
                _logger.LogError("RemovePortException: COM runtime error. Failed to remove {0} port exception from firewall. {1}", name, e.ToString());
                return;
            }
            catch (Exception e1)
            {
                _logger.LogError("RemovePortException: Unknown Exception. Failed to remove {0} port exception from firewall. {1}", name, e1.ToString());
                throw;
            }
        }

        /// <summary>
        /// Check if an application already exluded from firewall. This is checked from the
        /// firewall in applications exception list and is accurate.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="applicationPath"></param>
        /// <returns></returns>
        public bool IsAppAlreadyExcluded(string appName, string applicationPath)
        {
            var appAlreadyExcluded = false;

            try
            {
                // This reads only the current profile's list, whatever CurrentProfileOnly says,
                // and never consults advanced rules. Any failure returns false, including a null
                // manager, so false does not tell "not excluded" apart from "could not check".
                appAlreadyExcluded = fwManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Item(applicationPath).Enabled;
            }
            catch (COMException e)
            {
                _logger.LogError("{0}: COM runtime error. Failed to find application in firewall exception list. {1}", appName, e.ToString());
                return false;
            }
            catch (Exception e1)
            {
                _logger.LogError("{0}: Unknown Exception. {1}", appName, e1.ToString());
                return false;
            }

            // Reached only when the entry exists. The result is its Enabled flag, which can still
            // be false.
            _logger.LogInfo("{0}: Found application in firewall exception list.", appName);
            return appAlreadyExcluded;
        }

        /// <summary>
        /// Checks if a port is already excluded from firewall. This is checked from the firewall
        /// in GloballyOpenPorts list and is accurate.
        /// </summary>
        /// <param name="portNum"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        public bool IsPortAlreadyExcluded(int portNum, Interop.NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            var portAlreadyExcluded = false;

            try
            {
                // The lookup is keyed by port and protocol together, so 80/TCP and 80/UDP are
                // separate entries. Only the current profile is read, and any failure returns
                // false.
                portAlreadyExcluded = fwManager.LocalPolicy.CurrentProfile.GloballyOpenPorts.Item(portNum, protocol).Enabled;
            }
            catch (COMException e)
            {
                _logger.LogError("{0}: COM runtime error. Failed to find port number in firewall globally open ports. {1}", portNum, e.ToString());
                return false;
            }
            catch (Exception e1)
            {
                _logger.LogError("{0}: Unknown Exception. {1}", portNum, e1.ToString());
                return false;
            }

            _logger.LogInfo("{0}: Found port in firewall globally open ports.", portNum);
            return portAlreadyExcluded;
        }

        /// <summary>
        /// Configured an existing rule group to enable or disable it. This is similar to clicking
        /// check box to enable or disable a rule from the Firewall GUI
        /// </summary>
        /// <param name="ruleGroupName">Name of the rule group to enable</param>
        /// <param name="bEnable">true implies enable, false implies disable</param>
        /// <returns>true if success false otherwise</returns>
        public bool ConfigureAdvFWRuleGroup(string ruleGroupName, bool bEnable)
        {
            //This is AdvFirewall feature.
            if (!IsAdvanceFirewallSupported)
            {
                _logger.LogInfo("ConfigureAdvFWRuleGroup: Advanced Firewall configuration not supported");
                return false;
            }

            //Check if its Current Profile Only based firewall config
            try
            {

                // CurrentProfileTypes is the mask of the profiles active now. The else branch
                // passes a mask of all profile types.
                if (this.CurrentProfileOnly)
                {
                    this.fwPolicy2.EnableRuleGroup(
                            this.fwPolicy2.CurrentProfileTypes,
                            ruleGroupName, bEnable
                        );
                }
                else
                {
                    this.fwPolicy2.EnableRuleGroup(
                            int.MaxValue,
                            ruleGroupName,
                            bEnable
                        );
                }
            }
            catch (COMException e)
            {
                _logger.LogError("ConfigureAdvFWRuleGroup: COM runtime error. Failed to configure rule group for {0}. {1}", ruleGroupName, e.ToString());
                return false;
            }
            catch (Exception e1)
            {
                _logger.LogError("ConfigureAdvFWRuleGroup: Unknown Exception. {0}", e1.ToString());
                throw;
            }

            _logger.LogInfo("ConfigureAdvFWRuleGroup: Successfully configured rule group {0}", ruleGroupName);
            return true;
        }

        /// <summary>
        /// Checks if a rule group is already enabled. This checked from already existing rules and
        /// is supported on Advance Firewall COM object only.
        /// </summary>
        /// <param name="ruleGroupName">Name of the rule group to check</param>
        /// <returns>true if enabled false otherwise</returns>
        public bool IsRuleGroupAlreadyEnabled(string ruleGroupName)
        {
            //This is AdvFirewall feature.
            if (!IsAdvanceFirewallSupported)
            {
                _logger.LogInfo("IsRuleGroupAlreadyEnabled: Advanced Firewall configuration not supported");
                return false;
            }

            //Check if its Current Profile Only based firewall config
            try
            {

                // This returns false when advanced mode is unsupported and on COM errors, the same
                // as for a disabled group.
                if (this.CurrentProfileOnly)
                {
                    return this.fwPolicy2.IsRuleGroupEnabled(
                            this.fwPolicy2.CurrentProfileTypes,
                            ruleGroupName
                        );
                }
                else
                {
                    return this.fwPolicy2.IsRuleGroupEnabled(
                             int.MaxValue, ruleGroupName
                        );
                }
            }
            catch (COMException e)
            {
                _logger.LogError("IsRuleGroupAlreadyEnabled: COM runtime error. {0}", e.ToString());
                return false;
            }
            catch (Exception e1)
            {
                _logger.LogError("IsRuleGroupAlreadyEnabled: Unknown Exception. {0}", e1.ToString());
                throw;
            }
        }

        #endregion

        //PRIVATE METHODS...
        #region Private Methods

        /// <summary>
        /// Gets the firewall manager. Return null on exception. Its upto the
        /// caller to determine COM errors.
        /// </summary>
        /// <returns>Success - Interop.NetFwTypeLib.INetFwMgr. Null in case of exceptions</returns>
        private Interop.NetFwTypeLib.INetFwMgr GetFirewallManager()
        {

            // Any failure to create the manager leaves fwManager null, and the constructor still
            // completes.
            Type objectType = Type.GetTypeFromCLSID(new Guid(CLSID_FIREWALL_MANAGER));
            try
            {
                return Activator.CreateInstance(objectType) as Interop.NetFwTypeLib.INetFwMgr;
            }
            catch (ArgumentNullException e)
            {
                _logger.LogError("GetFirewallManager failed. Null reference. This could also happen if firewall is turned off {0}", e.ToString());
                return null;
            }
            catch (COMException e1)
            {
                _logger.LogError("GetFirewallManager failed. COM runtime error {0}", e1.ToString());
                return null;
            }
            catch (Exception e2)
            {
                _logger.LogError("Unknown Exception. GetFirewallManager failed. {0}", e2.ToString());
                return null;
            }
        }

        /// <summary>
        /// Get the firewall policy for Advanced Firewall use. Return null on
        /// exception (unsupported) or some other error.
        /// </summary>
        /// <returns>Success - Interop.NetFwTypeLib.INetFwPolicy2. Failure/exception - returns null (no action taken)</returns>
        private Interop.NetFwTypeLib.INetFwPolicy2 GetFirewallPolicy2()
        {
            try
            {
                // An unregistered ProgID gives a null type and so an ArgumentNullException. The
                // direct cast makes an object of the wrong interface throw InvalidCastException.
                // Every failure returns null, which puts the whole instance into fallback mode.
                return (Interop.NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(
                    Type.GetTypeFromProgID(PROGID_ADV_FIREWALL)
                );
            }
            catch (System.NotSupportedException e)
            {
                _logger.LogError("GetFirewallPolicy2 failed. INetFwPolicy2 is probably not supported in the current OS. INetFwPolicy2 Requires Vista and above.{0}", e.ToString());
                return null;
            }
            catch (ArgumentNullException e1)
            {
                _logger.LogError("GetFirewallPolicy2 failed. Null reference. This could also happen if firewall is turned off {0}", e1.ToString());
                return null;
            }
            catch (COMException e2)
            {
                _logger.LogError("GetFirewallPolicy2 failed. COM runtime error{0}", e2.ToString());
                return null;
            }
            catch (Exception e3)
            {
                _logger.LogError("Unknown Exception. GetFirewallPolicy2 failed. {0}", e3.ToString());
                return null;
            }
        }

        /// <summary>
        /// Helper that enumerates updates and removes the port exception if
        /// friendlyName matches.
        /// </summary>
        /// <param name="enumerate"></param>
        /// <param name="fCfg"></param>
        /// <param name="friendlyName"></param>
        /// <param name="protocol"></param>
        private void FindAndRemovePortByName(IEnumerator enumerate,
                                                    FirewallConfiguration fCfg,
                                                    string friendlyName,
                                                    Interop.NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            Interop.NetFwTypeLib.INetFwOpenPort fwOpenPortObj = null;
            bool bFound = false;
            try
            {
                while (enumerate.MoveNext())
                {
                    fwOpenPortObj = (Interop.NetFwTypeLib.INetFwOpenPort)enumerate.Current;

                    // The match is exact and case-sensitive on Name, and only the first match is
                    // removed. Removal uses the caller's protocol, not the protocol of the entry
                    // found. It also follows CurrentProfileOnly: when that is false, the port is
                    // removed from standard and domain even though only the current profile was
                    // searched.
                    if (fwOpenPortObj != null && String.Equals(fwOpenPortObj.Name, friendlyName))
                    {
                        bFound = true;
                        _logger.LogInfo("{0} : Found port with specified friendly name.", friendlyName);
                        _logger.LogInfo("{0} : Removing port exception {1}...", friendlyName, fwOpenPortObj.Port);

                        //This will remove the port exception from the GloballyOpenPorts list
                        //for the appropriate firewall profile.
                        fCfg.FWRemovePortExceptionSimple(fwOpenPortObj.Port, protocol);
                        break;
                    }
                }

                if (!bFound)
                {
                    _logger.LogInfo("FindAndRemovePortByName: {0} : Port name was not found. No action taken.", friendlyName);
                }
                else
                {
                    _logger.LogInfo("FindAndRemovePortByName: {0} : Port name was found and removed.", friendlyName);
                }

            }
            catch (Exception e)
            {
                _logger.LogError("FindAndRemovePortByName: {0} : Failed to remove port from firewall exceptions. {1}", friendlyName, e.ToString());
                throw;
            }
            finally
            {
                fwOpenPortObj = null;
            }
        }

        //The following block handles the Advanced Firewall functionality where applicationPath can be null.
        private void AddRuleToAdvancedFirewall(string name,
                                                string applicationPath,
                                                string description,
                                                string allowedPorts,
                                                Interop.NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol,
                                                string groupName,
                                                Interop.NetFwTypeLib.NET_FW_RULE_DIRECTION_ direction)
        {

            // This object is created before the try, so a failure here (an unregistered ProgID or
            // a COM error) goes straight to the caller. Once it exists, the finally releases this
            // local reference whether or not the add succeeded.
            Interop.NetFwTypeLib.INetFwRule fwRuleObj = (Interop.NetFwTypeLib.INetFwRule)Activator.CreateInstance(
                                                        Type.GetTypeFromProgID(PROGID_ADV_FIREWALL_RULE)
                                                    );
            try
            {
                //Get a pointer to the rules collection. New rules are added to this collection.
                Interop.NetFwTypeLib.INetFwRules fwRules = fwPolicy2.Rules;

                //Check to see if a rule with name already exists
                //we need to delete the rule and create a new one with same name
                foreach (Interop.NetFwTypeLib.INetFwRule existingRule in fwRules)
                {
                    // An existing rule with the same name is removed before the new one is added,
                    // so a repeated add replaces the rule instead of adding a second copy. The
                    // loop stops at the first match.
                    if (existingRule.Name == name)
                    {
                        fwRules.Remove(name);
                        break;
                    }
                }

                //Note: we keep remote addresses, local interfaces and inbuilt
                //executable path rules to *, we want to allow all for these parameters
                //(not be specific to this machine). Spec of string means this field
                //accepts comma-separated.
                fwRuleObj.Name = name;
                // Protocol is set before the port list is assigned further down, because the
                // firewall accepts a port list only on TCP or UDP rules. With any other protocol
                // that assignment raises a COMException, which is logged and swallowed. The rule
                // is not added yet then, so nothing is opened.
                fwRuleObj.Protocol = (int)protocol;
                fwRuleObj.Description = description;
                // Without an application path the rule matches any program. AddPortException
                // relies on this to build port-only rules.
                if (!string.IsNullOrEmpty(applicationPath))
                {
                    fwRuleObj.ApplicationName = applicationPath;
                }
                fwRuleObj.Enabled = true;
                fwRuleObj.Action = Interop.NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                fwRuleObj.Direction = direction;
                // "*" matches any local address. RemoteAddresses below uses the same value.
                fwRuleObj.LocalAddresses = "*";
                // The rule applies on every interface type.
                fwRuleObj.InterfaceTypes = "All";
                // This uses the same profile choice as the rule-group methods: the active
                // profiles, or every profile type.
                if (this.CurrentProfileOnly)
                {
                    fwRuleObj.Profiles = this.fwPolicy2.CurrentProfileTypes;
                }
                else
                {
                    // int.MaxValue sets every bit below the sign bit, so the profile mask covers
                    // every profile type, not only those active right now.
                    fwRuleObj.Profiles = int.MaxValue;
                }
                fwRuleObj.RemoteAddresses = "*";
                fwRuleObj.EdgeTraversal = false;
                fwRuleObj.Grouping = groupName;

                //If port field is empty then no restriction on port
                //this is different than the AddRule input specification (where no ports is set to *)
                if (!string.IsNullOrEmpty(allowedPorts))
                {
                    // An empty or null allowedPorts leaves LocalPorts unset, so the rule is not
                    // limited by port.
                    fwRuleObj.LocalPorts = allowedPorts;
                }

                //Adding rule with other criterias (eg, port/protocol)
                fwRules.Add(fwRuleObj);

                //This is done to get the COM ACL set right. Otherwise,
                //firewall Add Rule GUI would display ?? instead of name
                //in the list of configured firewall rules
                fwRules.Item(name);
            }
            catch (COMException e)
            {
                _logger.LogError("AddRuleToAdvancedFirewall: COM runtime error. Failed to add application exception rule {0} to Firewall. {1}", name, e.ToString());
            }
            catch (Exception e1)
            {
                _logger.LogError("AddRuleToAdvancedFirewall: Unknown Exception. Failed to add application exception rule {0} to Firewall. {1}", name, e1.ToString());
                throw;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(fwRuleObj);
            }

        }

        //Find the rule based on ApplicationPath and/or PortOpenName and remove it.
        //Only if such a rule exists should the remove be attempted, otherwise
        //description mismatch exception is thrown.
        private void RemoveRuleFromAdvancedFirewall(string name)
        {
            try
            {
                //Get a pointer to the rules collection. Rules are removed from this pointer
                //after appropriate checks are performed.
                Interop.NetFwTypeLib.INetFwRules fwRules = fwPolicy2.Rules;
                // This removes by name only; nothing else about the rule is checked.
                fwRules.Remove(name);
            }
            catch (COMException e)
            {
                _logger.LogError("RemoveRuleFromAdvancedFirewall: COM runtime error. Failed to remove rule  {0} to Firewall. {1}", name, e.ToString());

            }
            catch (Exception e1)
            {
                _logger.LogError("RemoveRuleFromAdvancedFirewall: Unknown Exception. Failed to remove rule  {0} to Firewall. {1}", name, e1.ToString());
                throw;
            }
        }

        private void FWAddAppExceptionSimple(string appName, string applicationPath)
        {
            // GetTypeFromProgID returns null for an unregistered ProgID, and CreateInstance then
            // throws ArgumentNullException. This happens before the try, so it reaches the caller
            // without the logging below.
            Type objectType = Type.GetTypeFromProgID(PROGID_ALLOW_APPLICATION);
            Interop.NetFwTypeLib.INetFwAuthorizedApplication appAuth = Activator.CreateInstance(objectType) as Interop.NetFwTypeLib.INetFwAuthorizedApplication;
            // Two identical objects are built. One goes into the standard profile list and the
            // other into the domain profile list, so each Add gets its own instance. Both are
            // released in the finally.
            Interop.NetFwTypeLib.INetFwAuthorizedApplication domainAppAuth = Activator.CreateInstance(objectType) as Interop.NetFwTypeLib.INetFwAuthorizedApplication;

            appAuth.Name = domainAppAuth.Name = appName;
            appAuth.ProcessImageFileName = domainAppAuth.ProcessImageFileName = applicationPath;
            appAuth.Scope = domainAppAuth.Scope = Interop.NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
            appAuth.IpVersion = domainAppAuth.IpVersion = Interop.NetFwTypeLib.NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
            appAuth.Enabled = domainAppAuth.Enabled = true;

            try
            {
                //Allow application port only to firewall's current profile if CurrentProfile only config
                //Required on W2K8 since it does not have a Domain type
                if (this.CurrentProfileOnly)
                {
                    try
                    {
                        fwManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(appAuth);
                        _logger.LogInfo("{0}: Successfully added application to firewall Current Profile exception list and enabled it.", appName);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("{0}: COM runtime error. Failed to add the application to the firewall Current Profile exception list. {1}", appName, e.ToString());

                    }
                }
                else
                {
                    try
                    {
                        fwManager.LocalPolicy.GetProfileByType(Interop.NetFwTypeLib.NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_STANDARD).AuthorizedApplications.Add(appAuth);
                        _logger.LogInfo("{0}: Successfully added application to firewall Standard Profile exception list and enabled it.", appName);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("{0}: COM runtime error. Failed to add the application to the firewall Standard Profile exception list. {1}", appName, e.ToString());

                    }
                    //For W2K8 Domain type profile is not present
                    try
                    {
                        // This has its own try, separate from the standard profile add, so a
                        // COMException there does not skip this one.
                        fwManager.LocalPolicy.GetProfileByType(Interop.NetFwTypeLib.NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_DOMAIN).AuthorizedApplications.Add(domainAppAuth);
                        _logger.LogInfo("{0}: Successfully added application to firewall Domain Profile exception list and enabled it.", appName);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("{0}: COM runtime error. Failed to add the application to the firewall Domain Profile exception list. {1}", appName, e.ToString());

                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError("{0}: Unknown Exception. {1}", appName, e.ToString());
                throw;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(appAuth);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(domainAppAuth);
            }
        }

        private void FWRemoveAppExceptionSimple(string applicationPath)
        {
            try
            {
                //Remove application from firewall's current profile only if CurrentProfile only config
                //Required on W2K8 since it does not have a Domain type
                if (this.CurrentProfileOnly)
                {
                    try
                    {
                        fwManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Remove(applicationPath);
                        _logger.LogInfo("{0}: Successfully removed application from firewall current Profile exception list.", applicationPath);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("{0}: COM runtime error. Failed to remove the application from the firewall current profile exception list. {1}", applicationPath, e.ToString());

                    }
                }
                else
                {
                    try
                    {
                        // Both removals share one try. If the standard profile removal throws a
                        // COMException, the domain profile removal is skipped.
                        fwManager.LocalPolicy.GetProfileByType(Interop.NetFwTypeLib.NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_STANDARD).AuthorizedApplications.Remove(applicationPath);
                        //For W2K8 Domain type profile is not present
                        fwManager.LocalPolicy.GetProfileByType(Interop.NetFwTypeLib.NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_DOMAIN).AuthorizedApplications.Remove(applicationPath);
                        _logger.LogInfo("{0}: Successfully removed application from firewall standard and domain Profile exception list.", applicationPath);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("{0}: COM runtime error. Failed to remove the application from the firewall standard and domain profile exception list. {1}", applicationPath, e.ToString());

                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError("{0}: Unknown Exception. {1}", applicationPath, e.ToString());
                throw;
            }
        }

        private void FWAddPortExceptionSimple(string friendlyName, int portNum, Interop.NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            Type objectType = Type.GetTypeFromProgID(PROGID_OPEN_PORT);
            Interop.NetFwTypeLib.INetFwOpenPort objPort = Activator.CreateInstance(objectType) as Interop.NetFwTypeLib.INetFwOpenPort;
            Interop.NetFwTypeLib.INetFwOpenPort domainOpenPort = Activator.CreateInstance(objectType) as Interop.NetFwTypeLib.INetFwOpenPort;

            objPort.Name = domainOpenPort.Name = friendlyName;
            // Both objects carry the same port, protocol and scope. Only the profile they are
            // added to differs.
            objPort.Port = domainOpenPort.Port = portNum;
            objPort.Scope = domainOpenPort.Scope = Interop.NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
            objPort.Protocol = domainOpenPort.Protocol = protocol;
            objPort.IpVersion = domainOpenPort.IpVersion = Interop.NetFwTypeLib.NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;

            try
            {
                //Allow application port only to firewall's current profile if CurrentProfile only config
                //Required on W2K8 since it does not have a Domain type
                if (this.CurrentProfileOnly)
                {
                    try
                    {
                        fwManager.LocalPolicy.CurrentProfile.GloballyOpenPorts.Add(objPort);
                        _logger.LogInfo("{0} {1}: Successfully opened port in firewall current profile.", friendlyName, portNum);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("{0} {1}: COM runtime error. Failed to open port in firewall current profile. {2}", friendlyName, portNum, e.ToString());

                    }
                }
                else
                {
                    try
                    {
                        fwManager.LocalPolicy.GetProfileByType(Interop.NetFwTypeLib.NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_STANDARD).GloballyOpenPorts.Add(objPort);
                        _logger.LogInfo("{0} {1}: Successfully opened port in firewall standard profile.", friendlyName, portNum);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("{0} {1}: COM runtime error. Failed to open port in firewall standard profile. {2}", friendlyName, portNum, e.ToString());

                    }
                    //For W2K8 Domain type profile is not present
                    try
                    {
                        fwManager.LocalPolicy.GetProfileByType(Interop.NetFwTypeLib.NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_DOMAIN).GloballyOpenPorts.Add(domainOpenPort);
                        _logger.LogInfo("{0} {1}: Successfully opened port in firewall domain profile.", friendlyName, portNum);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("{0} {1}: COM runtime error. Failed to open port in firewall domain profile. {2}", friendlyName, portNum, e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError("{0} {1}: Unknown Exception. {2}", friendlyName, portNum, e.ToString());
                throw;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(objPort);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(domainOpenPort);
            }
        }

        private void FWRemovePortExceptionSimple(int portNum, Interop.NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            try
            {
                //Remove port from firewall's current profile only if CurrentProfile only config
                //Required on W2K8 since it does not have a Domain type
                if (this.CurrentProfileOnly)
                {
                    try
                    {
                        fwManager.LocalPolicy.CurrentProfile.GloballyOpenPorts.Remove(portNum, protocol);
                        _logger.LogInfo("{0} : Successfully removed port from firewall current profile.", portNum);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("Port {0} : COM runtime error. Failed to remove the open port from firewall current profile. {1}", portNum, e.ToString());


                    }
                }
                else
                {
                    try
                    {
                        // Both removals share one try. A COMException on the standard profile
                        // skips the domain profile removal.
                        fwManager.LocalPolicy.GetProfileByType(Interop.NetFwTypeLib.NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_STANDARD).GloballyOpenPorts.Remove(portNum, protocol);
                        fwManager.LocalPolicy.GetProfileByType(Interop.NetFwTypeLib.NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_DOMAIN).GloballyOpenPorts.Remove(portNum, protocol);
                        _logger.LogInfo("{0} : Successfully removed port from firewall standard and domain profile.", portNum);
                    }
                    catch (COMException e)
                    {
                        _logger.LogError("Port {0} : COM runtime error. Failed to remove the open port from firewall standard and domain profiles. {1}", portNum, e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError("Port {0} : Unknown Exception. {1}", portNum, e.ToString());
                throw;
            }
        }

        private void FWRemovePortExceptionSimple(string friendlyName, Interop.NetFwTypeLib.NET_FW_IP_PROTOCOL_ protocol)
        {
            IEnumerator enumerate = null;
            try
            {
                // The search reads only the current profile's open ports, whatever
                // CurrentProfileOnly says.
                enumerate = fwManager.LocalPolicy.CurrentProfile.GloballyOpenPorts.GetEnumerator();
                FindAndRemovePortByName(enumerate, this, friendlyName, protocol);
            }
            catch (COMException e)
            {
                _logger.LogError("Port {0} : COM runtime error. Failed to remove the port from firewall exceptions. {1}", friendlyName, e.ToString());
            }
            catch (Exception e1)
            {
                _logger.LogError("Port {0} : Unknown Exception. Failed to remove the port from firewall exceptions. {1}", friendlyName, e1.ToString());
                throw;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposal routine so that our firewall service
        /// cleanly goes down.
        /// </summary>
        public void Dispose()
        {

            // The COM objects are released only once. A second call just sets the flag again.
            if (!bDisposed)
            {
                if (fwManager != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fwManager);
                }
                if (fwPolicy2 != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(fwPolicy2);
                }
            }

            bDisposed = true;
            // After an explicit Dispose the finalizer is suppressed, so it cannot release the
            // objects a second time.
            GC.SuppressFinalize(this);
        }

        ~FirewallConfiguration()
        {
            // The finalizer reaches Dispose only when Dispose was never called.
            Dispose();
        }

        #endregion
    }
    #endregion

}
