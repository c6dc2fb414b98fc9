namespace Obrotro.Agent.Tools.AgentConfiguration {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3372.12367")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings {
        
        private static System.Resources.ResourceManager _resourceManager;

        private static System.Globalization.CultureInfo _culture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private Strings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(_resourceManager, null)) {
                    _resourceManager = new global::System.Resources.ResourceManager("Obrotro.Agent.Tools.AgentConfiguration.Strings", typeof(Strings).Assembly);
                }
                return _resourceManager;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return _culture;
            }
            set {
                _culture = value;
            }
        }

        /// <summary>
        /// Returns a formatted Localized string.
        /// </summary>
        /// <param name="format">A composite format string</param>
        /// <param name="args">An array of objects to format</param>
        /// <returns>Formatted Localized string.</returns>
        public static global::System.String Format(global::System.String format, params object[] args) {
            return global::System.String.Format(Culture, format, args);
        }
            
        ///<summary>
        ///Open firewall ports
        ///</summary>
        public static string Action_OpenFirewallPorts {
            get {
                return Raw.Action_OpenFirewallPorts;
            }
        }

        ///<summary>
        ///Read broker configuration
        ///</summary>
        public static string Action_ReadBrokerConfiguration {
            get {
                return Raw.Action_ReadBrokerConfiguration;
            }
        }

        ///<summary>
        ///Save WCF ports
        ///</summary>
        public static string Action_SaveWcfPorts {
            get {
                return Raw.Action_SaveWcfPorts;
            }
        }

        ///<summary>
        ///Set proxy configuration
        ///</summary>
        public static string Action_SetProxyConfiguration {
            get {
                return Raw.Action_SetProxyConfiguration;
            }
        }

        ///<summary>
        ///Setting site configuration
        ///</summary>
        public static string Action_SetSiteConfiguration {
            get {
                return Raw.Action_SetSiteConfiguration;
            }
        }

        ///<summary>
        ///Un-config Agent Configuration
        ///</summary>
        public static string Action_UnconfigureAgentConfig {
            get {
                return Raw.Action_UnconfigureAgentConfig;
            }
        }

        ///<summary>
        ///Updating agent configuration
        ///</summary>
        public static string Action_UpdateAgentConfig {
            get {
                return Raw.Action_UpdateAgentConfig;
            }
        }

        ///<summary>
        ///Write broker configuration
        ///</summary>
        public static string Action_WriteBrokerConfiguration {
            get {
                return Raw.Action_WriteBrokerConfiguration;
            }
        }

        ///<summary>
        ///Obrotro Virtual Desktops
        ///</summary>
        public static string AdvFirewallGroupName {
            get {
                return Raw.AdvFirewallGroupName;
            }
        }

        ///<summary>
        ///Obrotro\XenDesktopVdAgent
        ///</summary>
        public static string AgentDirectoryName {
            get {
                return Raw.AgentDirectoryName;
            }
        }

        ///<summary>
        ///BrokerAgent.exe
        ///</summary>
        public static string AgentExeName {
            get {
                return Raw.AgentExeName;
            }
        }

        ///<summary>
        ///Ports used by the Obrotro Virtual Desktop agent
        ///</summary>
        public static string AnonymousUsersComment {
            get {
                return Raw.AnonymousUsersComment;
            }
        }

        ///<summary>
        ///Agent Configuration
        ///</summary>
        public static string AnonymousUsersGroupComment {
            get {
                return Raw.AnonymousUsersGroupComment;
            }
        }

        ///<summary>
        ///See C:\Windows\SetupLogs\Obrotro\ObrotroLogs\XenDesktopVDAMSI\Obrotro_Desktop_Virtual_Desktop_(ICASetup)_&lt;date&gt;_&lt;time&gt;_&lt;x&gt;_0_Installation.log and C:\Windows\SetupLogs\Obrotro\ObrotroLogs\XDAgentConfig\XDAgentConfig.log for more information.
        ///</summary>
        public static string CommitFailedError {
            get {
                return Raw.CommitFailedError;
            }
        }

        ///<summary>
        ///Obrotro Virtual Apps and Desktops Virtual Desktop Agent Configuration
        ///</summary>
        public static string ConfigurationAppName {
            get {
                return Raw.ConfigurationAppName;
            }
        }

        ///<summary>
        ///Error Opening MSI Package: {0} {1}.
        ///</summary>
        public static string ErrorOpeningMSIPackage(string errorCode, string packagePath) {
            return Format(Raw.ErrorOpeningMSIPackage, errorCode, packagePath);
        }

        ///<summary>
        ///ControllerRegistrarPort
        ///</summary>
        public static string KeyName_ControllerRegistrarPort {
            get {
                return Raw.KeyName_ControllerRegistrarPort;
            }
        }

        ///<summary>
        /// Control Registrar Port
        ///</summary>
        public static string KeyName_ControllerRegistrarPortWithSpace {
            get {
                return Raw.KeyName_ControllerRegistrarPortWithSpace;
            }
        }

        ///<summary>
        ///FarmGUID
        ///</summary>
        public static string KeyName_FarmGUID {
            get {
                return Raw.KeyName_FarmGUID;
            }
        }

        ///<summary>
        ///Location
        ///</summary>
        public static string KeyName_Location {
            get {
                return Raw.KeyName_Location;
            }
        }

        ///<summary>
        ///ProductInstalled
        ///</summary>
        public static string KeyName_ProductInstalled {
            get {
                return Raw.KeyName_ProductInstalled;
            }
        }

        ///<summary>
        ///ProxySettings
        ///</summary>
        public static string KeyName_ProxySettings {
            get {
                return Raw.KeyName_ProxySettings;
            }
        }

        ///<summary>
        ///Key Name: RegistryOverridesAutoUpdate
        ///</summary>
        public static string KeyName_RegistryOverridesAutoUpdate {
            get {
                return Raw.KeyName_RegistryOverridesAutoUpdate;
            }
        }

        ///<summary>
        ///Key Name: SuppressReg
        ///</summary>
        public static string KeyName_SuppressReg {
            get {
                return Raw.KeyName_SuppressReg;
            }
        }

        ///<summary>
        ///WcfPort
        ///</summary>
        public static string KeyName_WcfPort {
            get {
                return Raw.KeyName_WcfPort;
            }
        }

        ///<summary>
        ///The package doesn&apos;t exist: {0}.
        ///</summary>
        public static string MissingPackage(string packagePath) {
            return Format(Raw.MissingPackage, packagePath);
        }

        ///<summary>
        ///InstallData
        ///</summary>
        public static string RegKey_InstallData {
            get {
                return Raw.RegKey_InstallData;
            }
        }

        ///<summary>
        ///System\CurrentControlSet\Control\Session Manager
        ///</summary>
        public static string RegKey_SessionManager {
            get {
                return Raw.RegKey_SessionManager;
            }
        }

        ///<summary>
        ///State2
        ///</summary>
        public static string RegKey_State2 {
            get {
                return Raw.RegKey_State2;
            }
        }

        ///<summary>
        ///Obrotro\Agent
        ///</summary>
        public static string RegKey_VirtualDesktopAgent {
            get {
                return Raw.RegKey_VirtualDesktopAgent;
            }
        }

        ///<summary>
        ///PendingFileRenameOperations
        ///</summary>
        public static string RegValueName_PendingFileRenameOperations {
            get {
                return Raw.RegValueName_PendingFileRenameOperations;
            }
        }

        ///<summary>
        ///PrevPendingFileRenameOperations
        ///</summary>
        public static string RegValueName_PrevPendingFileRenameOperations {
            get {
                return Raw.RegValueName_PrevPendingFileRenameOperations;
            }
        }

        ///<summary>
        ///Obrotro Desktop Service
        ///</summary>
        public static string ServiceName_BrokerAgent {
            get {
                return Raw.ServiceName_BrokerAgent;
            }
        }

        ///<summary>
        ///Obrotro Virtual Apps and Desktops desktop agent allows users to connect to and access their desktops remotely
        ///</summary>
        public static string WorkstationAgentDesc {
            get {
                return Raw.WorkstationAgentDesc;
            }
        }

        ///<summary>
        ///Obrotro Virtual Apps and Desktops Agent
        ///</summary>
        public static string WorkstationAgentFriendlyName {
            get {
                return Raw.WorkstationAgentFriendlyName;
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3372.12367")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public class Raw {
            
            private Raw() {
            }
            
            ///<summary>
            ///Open firewall ports
            ///</summary>
            public static string Action_OpenFirewallPorts {
                get {
                    return Strings.ResourceManager.GetString("Action_OpenFirewallPorts", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Read broker configuration
            ///</summary>
            public static string Action_ReadBrokerConfiguration {
                get {
                    return Strings.ResourceManager.GetString("Action_ReadBrokerConfiguration", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Save WCF ports
            ///</summary>
            public static string Action_SaveWcfPorts {
                get {
                    return Strings.ResourceManager.GetString("Action_SaveWcfPorts", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Set proxy configuration
            ///</summary>
            public static string Action_SetProxyConfiguration {
                get {
                    return Strings.ResourceManager.GetString("Action_SetProxyConfiguration", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Setting site configuration
            ///</summary>
            public static string Action_SetSiteConfiguration {
                get {
                    return Strings.ResourceManager.GetString("Action_SetSiteConfiguration", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Un-config Agent Configuration
            ///</summary>
            public static string Action_UnconfigureAgentConfig {
                get {
                    return Strings.ResourceManager.GetString("Action_UnconfigureAgentConfig", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Updating agent configuration
            ///</summary>
            public static string Action_UpdateAgentConfig {
                get {
                    return Strings.ResourceManager.GetString("Action_UpdateAgentConfig", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Write broker configuration
            ///</summary>
            public static string Action_WriteBrokerConfiguration {
                get {
                    return Strings.ResourceManager.GetString("Action_WriteBrokerConfiguration", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Obrotro Virtual Desktops
            ///</summary>
            public static string AdvFirewallGroupName {
                get {
                    return Strings.ResourceManager.GetString("AdvFirewallGroupName", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Obrotro\XenDesktopVdAgent
            ///</summary>
            public static string AgentDirectoryName {
                get {
                    return Strings.ResourceManager.GetString("AgentDirectoryName", Strings.Culture);
                }
            }
            
            ///<summary>
            ///BrokerAgent.exe
            ///</summary>
            public static string AgentExeName {
                get {
                    return Strings.ResourceManager.GetString("AgentExeName", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Ports used by the Obrotro Virtual Desktop agent
            ///</summary>
            public static string AnonymousUsersComment {
                get {
                    return Strings.ResourceManager.GetString("AnonymousUsersComment", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Agent Configuration
            ///</summary>
            public static string AnonymousUsersGroupComment {
                get {
                    return Strings.ResourceManager.GetString("AnonymousUsersGroupComment", Strings.Culture);
                }
            }
            
            ///<summary>
            ///See C:\Windows\SetupLogs\Obrotro\ObrotroLogs\XenDesktopVDAMSI\Obrotro_Desktop_Virtual_Desktop_(ICASetup)_&lt;date&gt;_&lt;time&gt;_&lt;x&gt;_0_Installation.log and C:\Windows\SetupLogs\Obrotro\ObrotroLogs\XDAgentConfig\XDAgentConfig.log for more information.
            ///</summary>
            public static string CommitFailedError {
                get {
                    return Strings.ResourceManager.GetString("CommitFailedError", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Obrotro Virtual Apps and Desktops Virtual Desktop Agent Configuration
            ///</summary>
            public static string ConfigurationAppName {
                get {
                    return Strings.ResourceManager.GetString("ConfigurationAppName", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Error Opening MSI Package: {0} {1}.
            ///</summary>
            public static string ErrorOpeningMSIPackage {
                get {
                    return Strings.ResourceManager.GetString("ErrorOpeningMSIPackage", Strings.Culture);
                }
            }
            
            ///<summary>
            ///ControllerRegistrarPort
            ///</summary>
            public static string KeyName_ControllerRegistrarPort {
                get {
                    return Strings.ResourceManager.GetString("KeyName_ControllerRegistrarPort", Strings.Culture);
                }
            }
            
            ///<summary>
            /// Control Registrar Port
            ///</summary>
            public static string KeyName_ControllerRegistrarPortWithSpace {
                get {
                    return Strings.ResourceManager.GetString("KeyName_ControllerRegistrarPortWithSpace", Strings.Culture);
                }
            }
            
            ///<summary>
            ///FarmGUID
            ///</summary>
            public static string KeyName_FarmGUID {
                get {
                    return Strings.ResourceManager.GetString("KeyName_FarmGUID", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Location
            ///</summary>
            public static string KeyName_Location {
                get {
                    return Strings.ResourceManager.GetString("KeyName_Location", Strings.Culture);
                }
            }
            
            ///<summary>
            ///ProductInstalled
            ///</summary>
            public static string KeyName_ProductInstalled {
                get {
                    return Strings.ResourceManager.GetString("KeyName_ProductInstalled", Strings.Culture);
                }
            }
            
            ///<summary>
            ///ProxySettings
            ///</summary>
            public static string KeyName_ProxySettings {
                get {
                    return Strings.ResourceManager.GetString("KeyName_ProxySettings", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Key Name: RegistryOverridesAutoUpdate
            ///</summary>
            public static string KeyName_RegistryOverridesAutoUpdate {
                get {
                    return Strings.ResourceManager.GetString("KeyName_RegistryOverridesAutoUpdate", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Key Name: SuppressReg
            ///</summary>
            public static string KeyName_SuppressReg {
                get {
                    return Strings.ResourceManager.GetString("KeyName_SuppressReg", Strings.Culture);
                }
            }
            
            ///<summary>
            ///WcfPort
            ///</summary>
            public static string KeyName_WcfPort {
                get {
                    return Strings.ResourceManager.GetString("KeyName_WcfPort", Strings.Culture);
                }
            }
            
            ///<summary>
            ///The package doesn&apos;t exist: {0}.
            ///</summary>
            public static string MissingPackage {
                get {
                    return Strings.ResourceManager.GetString("MissingPackage", Strings.Culture);
                }
            }
            
            ///<summary>
            ///InstallData
            ///</summary>
            public static string RegKey_InstallData {
                get {
                    return Strings.ResourceManager.GetString("RegKey_InstallData", Strings.Culture);
                }
            }
            
            ///<summary>
            ///System\CurrentControlSet\Control\Session Manager
            ///</summary>
            public static string RegKey_SessionManager {
                get {
                    return Strings.ResourceManager.GetString("RegKey_SessionManager", Strings.Culture);
                }
            }
            
            ///<summary>
            ///State2
            ///</summary>
            public static string RegKey_State2 {
                get {
                    return Strings.ResourceManager.GetString("RegKey_State2", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Obrotro\Agent
            ///</summary>
            public static string RegKey_VirtualDesktopAgent {
                get {
                    return Strings.ResourceManager.GetString("RegKey_VirtualDesktopAgent", Strings.Culture);
                }
            }
            
            ///<summary>
            ///PendingFileRenameOperations
            ///</summary>
            public static string RegValueName_PendingFileRenameOperations {
                get {
                    return Strings.ResourceManager.GetString("RegValueName_PendingFileRenameOperations", Strings.Culture);
                }
            }
            
            ///<summary>
            ///PrevPendingFileRenameOperations
            ///</summary>
            public static string RegValueName_PrevPendingFileRenameOperations {
                get {
                    return Strings.ResourceManager.GetString("RegValueName_PrevPendingFileRenameOperations", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Obrotro Desktop Service
            ///</summary>
            public static string ServiceName_BrokerAgent {
                get {
                    return Strings.ResourceManager.GetString("ServiceName_BrokerAgent", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Obrotro Virtual Apps and Desktops desktop agent allows users to connect to and access their desktops remotely
            ///</summary>
            public static string WorkstationAgentDesc {
                get {
                    return Strings.ResourceManager.GetString("WorkstationAgentDesc", Strings.Culture);
                }
            }
            
            ///<summary>
            ///Obrotro Virtual Apps and Desktops Agent
            ///</summary>
            public static string WorkstationAgentFriendlyName {
                get {
                    return Strings.ResourceManager.GetString("WorkstationAgentFriendlyName", Strings.Culture);
                }
            }
        }
    }
}
