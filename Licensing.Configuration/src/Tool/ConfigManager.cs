using System;
using System.Linq;
using System.IO;

using Licensing.Common;

namespace Licensing.Configuration.Tool
{
    /// <summary>
    /// Drives post-install configuration of the license server through PostInstallConfigHelper.
    /// Detect, PerformOperation and ReadAndValidateUserInputs each return an OperationResult rather
    /// than throwing.
    /// </summary>
    public class ConfigManager : IManager
    {
        private PostInstallConfigHelper _configHelper = null;
        private InstallationState _currentState;

        public ConfigManager(PostInstallConfigHelper configHelper)
        {
            // A null helper is rejected here, so every later member can use _configHelper without
            // checking it.
            if (configHelper == null)
            {
                throw new NullReferenceException("Config Helper is null");
            }

            _configHelper = configHelper;
            // The helper's progress is re-raised from this manager. The subscription is never
            // removed, so the helper keeps this manager alive for as long as the helper lives.
            _configHelper.OperationProgress += ActivityProgress;
        }

        private void ActivityProgress(object sender, ProgressEventArgs e)
        {
            // Only the percentage is taken from the helper's event. The state always comes from
            // this manager's own _currentState.
            ProgressEventArgs argument = new ProgressEventArgs(e.OverallPercentage, _currentState);
            // The delegate is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler<ProgressEventArgs> handler = OperationProgress;
            if (handler != null)
                handler(this, argument);
        }

        #region IManager Implementation

        /// <summary>
        /// Keeps track of the current state of the setup
        /// </summary>
        public InstallationState CurrentState
        {
            get { return _currentState; }
        }

        /// <summary>
        /// Event which is triggered when the overall progress changes.
        /// </summary>
        public event EventHandler<ProgressEventArgs> OperationProgress;

        /// <summary>
        /// Event which is triggered when individual component progress changes.
        /// </summary>
        public event EventHandler<ComponentInstallProgressArgs> ComponentInstallProgress
        {
            // The accessors are empty, so subscribers are never stored and this event never fires.
            add { }
            remove { }
        }


        /// <summary>
        /// Detects the previously installed components and determine whether installation,
        /// upgrade or repair needs to be performed
        /// </summary>
        /// <param name="predictedLaunchMode">launch mode</param>
        /// <returns>Operation Result</returns>
        public OperationResult Detect(ref LaunchMode predictedLaunchMode)
        {
            // An already configured server is reported as Repair with a non-success result. The
            // caller treats any non-success as fatal, so a second configuration run stops here.
            if (_configHelper.IsAlreadyConfigured)
            {
                predictedLaunchMode = LaunchMode.Repair;
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.AlreadyConfigured);
                return OperationResult.AlreadyConfigured;
            }

            predictedLaunchMode = LaunchMode.Configure;
            InstallationEnvironment.ResultHandler.SetResult(OperationResult.Success);
            return OperationResult.Success;
        }

        /// <summary>
        /// Installs or updates the required components.
        /// </summary>
        /// <param name="runmode">installation runmode</param>
        /// <returns>Operation Result</returns>        
        public OperationResult PerformOperation(Common.LaunchMode runmode)
        {
            Log.TraceEntryExit("Entry");
            OperationResult result = OperationResult.Success;

            // Validate the launch mode
            if (runmode != Common.LaunchMode.Configure)
            {
                // Only Configure is accepted. Every other launch mode returns IncorrectArgs
                // before any state changes.
                Log.TraceError("{0} is not supported", runmode.ToString());
                return OperationResult.IncorrectArgs;
            }

            // Check whether CEIP only configuration is requested
            if (runmode == Common.LaunchMode.Configure && (InstallationEnvironment.UserPrefs.ConfigureAnalyticsOnly))
            {
                // The analytics-only update returns straight away and skips UpdateInstallDetails
                // and Configure completely.
                result = AnalyticsConfigUpdater.ReadAndUpdateAnalyticsPreferences();
                Log.TraceInfo("ReadAndUpdateAnalyticsPreferences returned {0}", result.ToString());
                return result;
            }

            if (runmode == Common.LaunchMode.Configure && (InstallationEnvironment.UserPrefs.ReadAnalyticsOnly))
            {
                // Read-only mode just logs the stored opt-in. A MissingFieldException from reading
                // the option file becomes IncorrectArgs instead of being thrown to the caller.
                try
                {
                    AnalyticsOptIn optIn = AnalyticsConfigUpdater.ReadOptionFileAnalytics();
                    Log.TraceInfo("ReadOptionFileAnalytics returned {0}", optIn.ToString());
                    return OperationResult.Success;
                }

                catch (System.MissingFieldException)
                {
                    return OperationResult.IncorrectArgs;
                }
            }

            // Normal postconfig operation

            _currentState = InstallationState.Configuring;

            // Install details must be refreshed before Configure runs. On failure _currentState
            // stays at Configuring.
            result = _configHelper.UpdateInstallDetails();

            if (result != OperationResult.Success)
            {
                Log.TraceInfo("UpdateInstallDetails failed with {0}", result.ToString());
                return result;
            }

            // Completed is set whatever Configure returns, so the state alone does not
            // show success.
            result = _configHelper.Configure();
            _currentState = InstallationState.Completed;
            Log.TraceEntryExit("Exit");
            return result;
        }


        /// <summary>
        /// Reads user inputs supplied through the command line and validates the same.
        /// </summary>
        /// <param name="args">command line arguments</param>
        /// <returns>Operation Result</returns>
        public OperationResult ReadAndValidateUserInputs(string[] args)
        {
            Log.TraceEntryExit("Entry");
            CommandLineArgumentParser cmdLineParser = new CommandLineArgumentParser(args);
            return ReadAndValidateUserInputs(cmdLineParser);
        }


        /// <summary>
        /// Reads user inputs supplied through the command line and validates the same.
        /// </summary>
        /// <param name="cmdLineInput">command line argument parser</param>
        /// <returns>Operation Result</returns>
        public OperationResult ReadAndValidateUserInputs(CommandLineArgumentParser cmdLineInput)
        {
            Log.TraceEntryExit("Entry");
            // An upgrade from LAC_WITH_SLS skips the port arguments entirely, and the ports
            // already in UserPrefs are kept.
            if (InstallationEnvironment.UpgradeFrom != UpgradeFrom.LAC_WITH_SLS)
            {
                // The Count check comes first, but all three ports must also be non-empty. A
                // fourth argument alone does not satisfy this test.
                if (cmdLineInput.Count < 4 ||
                    string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.LicenseServerPort]) ||
                    string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.WebServicesForLicensingPort]) ||
                    string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.VendorDaemonPort]))
                {
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                    return OperationResult.IncorrectArgs;
                }

                long lsPort;
                if (!long.TryParse(cmdLineInput[InputArgumentProperty.LicenseServerPort], out lsPort))
                {
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.LSPortInvalid);
                    return OperationResult.LSPortInvalid;
                }

                // A port of 0 leaves the existing UserPrefs value unchanged, so "0" means keep the
                // default. Negative or out-of-range values are left for
                // Validator.ValidateUserInputs to reject.
                if (lsPort != 0)
                {
                    InstallationEnvironment.UserPrefs.LSPort = lsPort;
                }

                //Ignore the MC port input and use default.
                InstallationEnvironment.UserPrefs.LACPort = 0;

                long wsPort;
                if (!long.TryParse(cmdLineInput[InputArgumentProperty.WebServicesForLicensingPort], out wsPort))
                {
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.WSLPortInvalid);
                    return OperationResult.WSLPortInvalid;
                }

                if (wsPort != 0)
                {
                    InstallationEnvironment.UserPrefs.WSLPort = wsPort;
                }

                long vdPort;
                if (!long.TryParse(cmdLineInput[InputArgumentProperty.VendorDaemonPort], out vdPort))
                {
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.VDPortInvalid);
                    return OperationResult.VDPortInvalid;
                }

                if (vdPort != 0)
                {
                    InstallationEnvironment.UserPrefs.VDPort = vdPort;
                }
            }

            int noFirewall = 0;
            if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.NoFirewallException]))
            {
                if (!int.TryParse(cmdLineInput[InputArgumentProperty.NoFirewallException], out noFirewall))
                {
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                    return OperationResult.IncorrectArgs;
                }

                // Any non-zero number disables the firewall exception. For example "1" or "-5"
                // gives ConfigureFirewall = false. When the argument is absent, the current
                // preference is kept.
                InstallationEnvironment.UserPrefs.ConfigureFirewall = (noFirewall != 0) ? false : true;                
            }

            //Validate Analytics Opt-In setting.
            if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.AnalyticsOptIn]))
            {
                bool parsedValue = false;
                // The value is matched against the enum names, ignoring case. Numeric strings
                // therefore never match here, even when Enum.Parse would accept them.
                foreach (AnalyticsOptIn optIn in Enum.GetValues(typeof(AnalyticsOptIn)))
                {
                    if (optIn.ToString().Equals(cmdLineInput[InputArgumentProperty.AnalyticsOptIn], StringComparison.OrdinalIgnoreCase))
                    {
                        InstallationEnvironment.UserPrefs.AnalyticsOptInPreference = optIn;
                        parsedValue = true;
                        break;
                    }
                }

                if (!parsedValue)
                {
                    Log.TraceInfo("CEIPOPTIN invalid");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                    return OperationResult.IncorrectArgs;
                }
            }

            else
            {   // Default is to read from Option File on the Image
                // If no opt-in is given on the command line, the option file decides. A file
                // without the field falls back to AnalyticsOptIn.None.
                try
                {
                    Log.TraceInfo("Reading Option File in Postconfig");
                    InstallationEnvironment.UserPrefs.AnalyticsOptInPreference = AnalyticsConfigUpdater.ReadOptionFileAnalytics();
                }
                catch (System.MissingFieldException)
                {
                    Log.TraceInfo("IInside PostConfig , Setting CEIP to be None");
                    InstallationEnvironment.UserPrefs.AnalyticsOptInPreference = AnalyticsOptIn.None;
                }
            }


            // Unlike analytics, a missing renewal opt-in keeps the current preference, and the
            // option file is not read.
            if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.SARenewalOptIn]))
            {
                bool parsedValue = false;
                foreach (SARenewalOptIn optIn in Enum.GetValues(typeof(SARenewalOptIn)))
                {
                    if (optIn.ToString().Equals(cmdLineInput[InputArgumentProperty.SARenewalOptIn], StringComparison.OrdinalIgnoreCase))
                    {
                        InstallationEnvironment.UserPrefs.SARenewalOptInPreference = optIn;
                        parsedValue = true;
                        break;
                    }
                }

                if (!parsedValue)
                {
                    Log.TraceInfo("SARENEWALOPTIN invalid");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                    return OperationResult.IncorrectArgs;
                }
            }
            



            Log.TraceInfo("LSPORT : {0}, VDPORT : {1}, WSLPORT : {2}, MCPORT : {3}, NO_FIREWALL : {4} CEIPOPTIN : {5} SARENEWALOPTIN: {6}",
                InstallationEnvironment.UserPrefs.LSPort, InstallationEnvironment.UserPrefs.VDPort,
                InstallationEnvironment.UserPrefs.WSLPort, InstallationEnvironment.UserPrefs.LACPort,
                !InstallationEnvironment.UserPrefs.ConfigureFirewall, InstallationEnvironment.UserPrefs.AnalyticsOptInPreference.ToString(),
                InstallationEnvironment.UserPrefs.SARenewalOptInPreference.ToString());

            Log.TraceEntryExit("Exit");

            // Range and conflict checks are left to Validator, so the parsing above only rejects
            // text that cannot be parsed.
            return Validator.ValidateUserInputs();
        }


        /// <summary>
        /// Flag for canceling the operation.
        /// </summary>
        public bool CancelOperation { get; set; }

        #endregion
    }
}
