namespace Obrotro.Agent.Tools.AgentConfiguration.Exceptions {
    using System;


    /// <summary>
    /// The texts of the agent configuration's exceptions (ExceptionStrings.resx).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ExceptionStrings {

        private static System.Resources.ResourceManager _resourceManager;

        private static System.Globalization.CultureInfo _culture;

        private ExceptionStrings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(_resourceManager, null)) {
                    _resourceManager = new global::System.Resources.ResourceManager("Obrotro.Agent.Tools.AgentConfiguration.Exceptions.ExceptionStrings", typeof(ExceptionStrings).Assembly);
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
        ///The Obrotro Virtual Desktop Agent is not installed on this machine.
        ///</summary>
        public static string BrokerAgentNotInstalled {
            get {
                return Raw.BrokerAgentNotInstalled;
            }
        }

        ///<summary>
        ///The version must have the form major[.minor[.build]] with numeric parts.
        ///</summary>
        public static string MsiVersion_FromStringForm {
            get {
                return Raw.MsiVersion_FromStringForm;
            }
        }

        ///<summary>
        ///The version is not valid.
        ///</summary>
        public static string MsiVersion_FromStringInvalid {
            get {
                return Raw.MsiVersion_FromStringInvalid;
            }
        }

        ///<summary>
        ///The version is null or empty.
        ///</summary>
        public static string MsiVersion_FromStringNull {
            get {
                return Raw.MsiVersion_FromStringNull;
            }
        }

        ///<summary>
        ///You must be an administrator to configure the Obrotro Virtual Desktop Agent.
        ///</summary>
        public static string MustBeAnAdministrator {
            get {
                return Raw.MustBeAnAdministrator;
            }
        }

        ///<summary>
        ///Could not open or create the registry key {0}.
        ///</summary>
        public static string RegistryKey_CouldNotOpen(string subKey) {
            return Format(Raw.RegistryKey_CouldNotOpen, subKey);
        }

        ///<summary>
        ///Could not start the process {0}.
        ///</summary>
        public static string ShellUtil_CouldNotStartProcess(string command) {
            return Format(Raw.ShellUtil_CouldNotStartProcess, command);
        }

        ///<summary>
        ///The process {0} did not finish in time and was stopped.
        ///</summary>
        public static string ShellUtil_ProcessTimedOut(string command) {
            return Format(Raw.ShellUtil_ProcessTimedOut, command);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public class Raw {

            private Raw() {
            }

            ///<summary>
            ///The Obrotro Virtual Desktop Agent is not installed on this machine.
            ///</summary>
            public static string BrokerAgentNotInstalled {
                get {
                    return ExceptionStrings.ResourceManager.GetString("BrokerAgentNotInstalled", ExceptionStrings.Culture);
                }
            }

            ///<summary>
            ///The version must have the form major[.minor[.build]] with numeric parts.
            ///</summary>
            public static string MsiVersion_FromStringForm {
                get {
                    return ExceptionStrings.ResourceManager.GetString("MsiVersion_FromStringForm", ExceptionStrings.Culture);
                }
            }

            ///<summary>
            ///The version is not valid.
            ///</summary>
            public static string MsiVersion_FromStringInvalid {
                get {
                    return ExceptionStrings.ResourceManager.GetString("MsiVersion_FromStringInvalid", ExceptionStrings.Culture);
                }
            }

            ///<summary>
            ///The version is null or empty.
            ///</summary>
            public static string MsiVersion_FromStringNull {
                get {
                    return ExceptionStrings.ResourceManager.GetString("MsiVersion_FromStringNull", ExceptionStrings.Culture);
                }
            }

            ///<summary>
            ///You must be an administrator to configure the Obrotro Virtual Desktop Agent.
            ///</summary>
            public static string MustBeAnAdministrator {
                get {
                    return ExceptionStrings.ResourceManager.GetString("MustBeAnAdministrator", ExceptionStrings.Culture);
                }
            }

            ///<summary>
            ///Could not open or create the registry key {0}.
            ///</summary>
            public static string RegistryKey_CouldNotOpen {
                get {
                    return ExceptionStrings.ResourceManager.GetString("RegistryKey_CouldNotOpen", ExceptionStrings.Culture);
                }
            }

            ///<summary>
            ///Could not start the process {0}.
            ///</summary>
            public static string ShellUtil_CouldNotStartProcess {
                get {
                    return ExceptionStrings.ResourceManager.GetString("ShellUtil_CouldNotStartProcess", ExceptionStrings.Culture);
                }
            }

            ///<summary>
            ///The process {0} did not finish in time and was stopped.
            ///</summary>
            public static string ShellUtil_ProcessTimedOut {
                get {
                    return ExceptionStrings.ResourceManager.GetString("ShellUtil_ProcessTimedOut", ExceptionStrings.Culture);
                }
            }
        }
    }
}
