/*
 * Runs the license server configuration tool: Main builds the application from the command-line
 * arguments and returns the integer value of the OperationResult that Run produces. Run first sets
 * up the Unity container, the shared UserPreferences and a ConfigManager around one
 * PostInstallConfigHelper, then settles where the log goes and makes sure only one copy runs. It
 * then takes the first path that applies, in this order: analytics-only update, analytics
 * read-only, silent configuration driven by the command line, or the WPF wizard. Failures from
 * Detect, from refreshing install details, from input validation and from Configure are written to
 * the Application event log with id 3000 before the result is returned.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using Obrotro.Console.Common;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.UI.Common;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.ViewModels;
using Unity;
using SingleInstance = Obrotro.Agent.Tools.AgentConfiguration.SingleInstance;

namespace Licensing.Configuration.Tool
{
    public class LicenseConfigurationApplication : LicenseServerApplication
    {
        /// <summary>
        /// Created in initialize and also handed to the ConfigManager, so the UpdateInstallDetails
        /// and Configure calls in Run act on the same helper whose progress the manager relays.
        /// </summary>
        private PostInstallConfigHelper _configHelper = null;
        private IntPtr _windowHandle = IntPtr.Zero;
        /// <summary>
        /// Parsed once in the constructor and reused by SetLogPath, by both analytics flag checks
        /// and by ReadAndValidateUserInputs, so every step sees the same arguments.
        /// </summary>
        private CommandLineArgumentParser _cmdLineParser = null;

        private readonly string _logFileInitial = "LicenseServerConfiguration";
        public LicenseConfigurationApplication(string[] args)
        {
            _cmdLineParser = new CommandLineArgumentParser(args);
            // The default name is the prefix, an underscore, a 14-digit local timestamp from year
            // down to seconds, and .log. The invariant culture keeps the digits independent of the
            // user's locale, and SetLogPath may replace the whole name.
            LogFileName = string.Format("{0}_{1}.log", _logFileInitial, DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            // This is a process-level variable, set before any other work, so it applies to the
            // rest of this run and to any processes it starts later.
            Environment.SetEnvironmentVariable("FORCE_NO_SERVICE", "1");
        }

        /// <summary>
        /// Private and settable, so SetLogPath can replace the timestamped default before Run
        /// attaches the file sink.
        /// </summary>
        private string LogFileName { get; set; }

        /// <summary>
        /// Must run before anything reads InstallationEnvironment.Manager or the log settings.
        /// SetLogPath comes last because it writes the log location into
        /// InstallationEnvironment.UserPrefs.
        /// </summary>
        private void initialize()
        {
            // Initialize the system components
            InstallationEnvironment.Container = new UnityContainer();
            FailoverCluster failoverCluster = new FailoverCluster();
            InstallationEnvironment.Container.RegisterInstance<FailoverCluster>(failoverCluster);
            UserPreferences pref = new UserPreferences();
            InstallationEnvironment.Container.RegisterInstance<UserPreferences>(pref);

            _configHelper = new PostInstallConfigHelper();
            // The manager subscribes to this helper's progress event in its constructor, so the
            // helper has to exist first; a null helper makes the constructor throw.
            InstallationEnvironment.Manager = new ConfigManager(_configHelper);

            ICommonLog log = new NullLog();
            CommonInitialization.Initialize(InstallationEnvironment.Container, "LS Post Config Tool", "10.0", "LSPCT", log);
            CommonControlsInitialization.Initialize(InstallationEnvironment.Container, System.Windows.Threading.Dispatcher.CurrentDispatcher, Licensing.UI.Common.Resources.UIPageStrings.ApplicationName);
            SetLogPath();
        }

        public override OperationResult Run()
        {
            initialize();
            Log.TraceInfo("Command line:{0}", _cmdLineParser);
            // The file path is LogPath combined with LogFileName, and SetLogPath, called from
            // initialize, may have changed both of them.
            Log.AddLogSink(new Log.FileLogSink(System.IO.Path.Combine(InstallationEnvironment.UserPrefs.LogPath, LogFileName)));

            // Activate single instance
            string singleInstanceGuid = SingleInstance.GetGUID();
            // Without a GUID the mutex cannot be created, so the tool exits with IncorrectArgs
            // before doing any work.
            if (string.IsNullOrEmpty(singleInstanceGuid))
            {
                return OperationResult.IncorrectArgs;
            }

            Log.TraceInfo("Checking single instance");
            // The using block disposes the single-instance object on every return path, including
            // the early returns inside it.
            using (SingleInstance singleInstance = new SingleInstance(singleInstanceGuid))
            {
                // A second copy reports SingleInstanceError, brings the first copy's window
                // forward, and exits without configuring anything.
                if (!singleInstance.IsSingleInstance)
                {
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.SingleInstanceError);
                    Licensing.UI.Common.Utilities.Utilities.ReportError(InstallationEnvironment.ResultHandler.Message);

                    // Bring existing instance to the front.
                    singleInstance.BringProcessToFront();

                    return OperationResult.SingleInstanceError;
                }

                //Supports two modes of operation CEIP Option Only configuration and Full Configuration

                // Check for Analytics Config Only Mode
                OperationResult result = CheckForAnalyticsOnlyInvocation();
                // A malformed analytics-only flag is only logged. ConfigureAnalyticsOnly stays
                // false, so the run carries on to the next mode check.
                if (result != OperationResult.Success)
                {
                    Log.TraceInfo("Failed in checking for CEIP Only argument parsing {0}", result.ToString());
                }

                // If configuration is possible without requiring full 
                if (InstallationEnvironment.UserPrefs.ConfigureAnalyticsOnly)
                {
                    // This mode returns before Detect, so install details are never refreshed and
                    // no event log entry is written on this path.
                    return PerformAnalyticsOnlyConfiguration();
                }

                // Check for Read Analytics Config Only Mode
                result = CheckForReadAnalyticsOnlyInvocation();
                // Same pattern as above: a bad read flag leaves ReadAnalyticsOnly false, and the
                // run falls through to full configuration.
                if (result != OperationResult.Success)
                {
                    Log.TraceInfo("Failed in checking for READCEIP Only argument parsing {0}", result.ToString());
                }

                // If configuration is possible without requiring full 
                if (InstallationEnvironment.UserPrefs.ReadAnalyticsOnly)
                {
                    try
                    {
                        // The value read here is only logged and is not stored in UserPrefs.
                        AnalyticsOptIn optIn = AnalyticsConfigUpdater.ReadOptionFileAnalytics();
                        Log.TraceInfo("ReadOptionFileAnalytics returned {0}", optIn.ToString());
                        return OperationResult.Success;
                    }

                    catch (System.MissingFieldException)
                    {
                        // A field missing from the option file becomes IncorrectArgs instead of an
                        // exception that escapes Run.
                        return OperationResult.IncorrectArgs;
                    }
                }





                // Check if its silent installation
                bool silent = (_cmdLineParser.Count >= 4);

                //Attempt configuration in normal Full Configuraion Mode
                if (silent)
                {
                    // Silent mode depends only on the argument count. Four or more arguments mean
                    // silent; for example, three arguments start the wizard unless the upgrade
                    // check below switches to silent.
                    Log.TraceInfo("Its Silent Installation");
                    InstallationEnvironment.UserPrefs.DisplayMode = Common.DisplayMode.Quiet;
                }

                // Repair is only a starting value, because Detect always overwrites it. Detect
                // sets Repair when the tool is already configured, which also makes the check
                // below fail, and Configure otherwise.
                LaunchMode mode = LaunchMode.Repair;
                result = InstallationEnvironment.Manager.Detect(ref mode);

                // An already configured machine stops here with AlreadyConfigured, after the
                // message is shown and event 3000 is written.
                if (result != OperationResult.Success)
                {
                    Licensing.UI.Common.Utilities.Utilities.ReportError(InstallationEnvironment.ResultHandler.Message);

                    // write LicenseServer specific event log
                    EventLogWriter eventLogWriter = new EventLogWriter("Application", Licensing.Common.Resources.ErrorStrings.EventLogSourceName_Configuration);
                    eventLogWriter.LogError(InstallationEnvironment.ResultHandler.Message, 3000);
                    return result;
                }

                // This must be set before the wizard starts, because CreateWizardModel builds a
                // model only for Configure.
                InstallationEnvironment.LaunchMode = mode;

                // Install details are refreshed here, before either the wizard or the silent path,
                // because Run calls Configure itself rather than going through the manager's
                // PerformOperation.
                result = _configHelper.UpdateInstallDetails();

                if (result != OperationResult.Success)
                {
                    Licensing.UI.Common.Utilities.Utilities.ReportError(InstallationEnvironment.ResultHandler.Message);

                    // write LicenseServer specific event log
                    EventLogWriter eventLogWriter = new EventLogWriter("Application", Licensing.Common.Resources.ErrorStrings.EventLogSourceName_Configuration);
                    eventLogWriter.LogError(InstallationEnvironment.ResultHandler.Message, 3000);
                    return result;
                }

                // A LAC_WITH_SLS upgrade that already has a renewal option configured is forced
                // into silent mode even with fewer than four arguments.
                if (!silent)
                {
                    if (InstallationEnvironment.UpgradeFrom == UpgradeFrom.LAC_WITH_SLS && InstallationEnvironment.SARenewalOptionConfigured)
                    {

                        // LACWEB upgrade (SLS installation)
                        Log.TraceInfo("Upgrade from LAC with SLS");
                        silent = true;
                    }
                }

                //Start the configuration
                if (!silent)
                {
                    // Show UI.
                    Log.TraceInfo("Configuring in GUI mode");
                    // On this path Run falls through to return
                    // InstallationEnvironment.InstallResult, which this method does not set when
                    // the wizard is used.
                    InstallationEnvironment.UserPrefs.DisplayMode = Common.DisplayMode.Full;
                    RunWizard();
                }
                else
                {
                    Log.TraceInfo("Configuring in Silent mode");
                    InstallationEnvironment.UserPrefs.DisplayMode = Common.DisplayMode.Quiet;
                    // Ports, the firewall choice and the opt-in values from the command line go
                    // into UserPrefs here, and they must pass validation before Configure is
                    // called.
                    result = InstallationEnvironment.Manager.ReadAndValidateUserInputs(_cmdLineParser);
                    if (result != OperationResult.Success)
                    {
                        Licensing.UI.Common.Utilities.Utilities.ReportError(InstallationEnvironment.ResultHandler.Message);

                        // write LicenseServer specific event log
                        EventLogWriter eventLogWriter = new EventLogWriter("Application", Licensing.Common.Resources.ErrorStrings.EventLogSourceName_Configuration);
                        eventLogWriter.LogError(InstallationEnvironment.ResultHandler.Message, 3000);
                        return result;
                    }

                    try
                    {
                        // Calling Configure directly skips Manager.PerformOperation, so the
                        // manager's CurrentState is not moved to Configuring or Completed on this
                        // path.
                        result = _configHelper.Configure();
                        // The result is stored in InstallationEnvironment.InstallResult, so if
                        // writing the event log throws, the return after the catch still reports
                        // what Configure returned.
                        InstallationEnvironment.InstallResult = result;
                        if (InstallationEnvironment.InstallResult != OperationResult.Success)
                        {
                            // write LicenseServer specific event log
                            EventLogWriter eventLogWriter = new EventLogWriter("Application", Licensing.Common.Resources.ErrorStrings.EventLogSourceName_Configuration);
                            eventLogWriter.LogError(InstallationEnvironment.ResultHandler.Message, 3000);
                        }
                        return result;
                    }
                    catch (Exception exception)
                    {
                        // The exception is only traced. If Configure itself threw, the final
                        // return gives whatever InstallResult held before the call.
                        Log.TraceException(exception);
                    }
                }
            }
            return InstallationEnvironment.InstallResult;
        }

        /// <summary>
        /// Shows the wizard. The WPF types stay in this method of their own, so Run is loadable
        /// where WPF is absent (the command-line and silent modes).
        /// </summary>
        private void RunWizard()
        {
            LicenseServerWpfApplication licenseServerWpfApplication = new LicenseServerWpfApplication(this, null);
            licenseServerWpfApplication.Run();
        }

        public override MainWindowViewModel CreateWizardModel()
        {
            // A new data model is built on every call, and it is passed to a view model only in
            // the Configure case.
            BaseDataModel model = new BaseDataModel();
            // Only Configure creates a wizard model. Every other mode logs an error and returns
            // null.
            switch (InstallationEnvironment.LaunchMode)
            {
                case LaunchMode.Configure:
                    return new ConfigurationMainViewModel(InstallationEnvironment.Container, model, Licensing.UI.Common.Resources.UIPageStrings.ShortApplicationName);
                case LaunchMode.Repair:
                    Log.TraceError("Unsupported launch mode in Configuration tool");
                    return null;
                case LaunchMode.Remove:
                    Log.TraceError("Unsupported launch mode in Configuration tool");
                    return null;
                case LaunchMode.Upgrade:
                    Log.TraceError("Unsupported launch mode in Configuration tool");
                    return null;
                default:
                    Log.TraceError("Unsupported launch mode in Configuration tool");
                    return null;
            }
        }

        public override void SetWindowPtr(IntPtr windowHandle)
        {
            _windowHandle = windowHandle;
        }

        /// <summary>
        /// The order of precedence is the full log file argument, then its short form, then a log
        /// directory argument. With none of them, LogPath stays as UserPreferences had it and
        /// LogFileName keeps its timestamped default.
        /// </summary>
        private void SetLogPath()
        {
            // Determine the log format adhering to MetaInstaller.
            string logFile = _cmdLineParser[InputArgumentProperty.LogFile];
            if (string.IsNullOrEmpty(logFile))
            {
                logFile = _cmdLineParser[InputArgumentProperty.LogFileShort];
            }

            if (!string.IsNullOrEmpty(logFile))
            {
                // A rooted file such as C:\Logs\cfg.log gives LogPath C:\Logs and LogFileName
                // cfg.log.
                if (Path.IsPathRooted(logFile))
                {
                    InstallationEnvironment.UserPrefs.LogFile = logFile;
                    InstallationEnvironment.UserPrefs.LogPath = Path.GetDirectoryName(logFile);
                    LogFileName = Path.GetFileName(InstallationEnvironment.UserPrefs.LogFile);
                }
                else
                {
                    // A relative file name is placed beside the running assembly; for example,
                    // cfg.log becomes the assembly folder plus cfg.log. That name replaces the
                    // timestamped default.
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    if (executingAssembly != null)
                    {
                        string currentDirectory = Path.GetDirectoryName(executingAssembly.Location);
                        InstallationEnvironment.UserPrefs.LogPath = currentDirectory;
                        InstallationEnvironment.UserPrefs.LogFile = Path.Combine(currentDirectory, logFile);
                        LogFileName = Path.GetFileName(InstallationEnvironment.UserPrefs.LogFile);
                    }
                }
            }

            else
            {
                // Only the directory changes in this branch, so the timestamped file name is kept;
                // a relative directory such as logs is resolved under the assembly folder.
                string logDirectory = _cmdLineParser[InputArgumentProperty.LogPathVariable];
                if (!string.IsNullOrEmpty(logDirectory))
                {
                    if (Path.IsPathRooted(logDirectory))
                    {
                        InstallationEnvironment.UserPrefs.LogPath = logDirectory;
                    }
                    else
                    {
                        Assembly executingAssembly = Assembly.GetExecutingAssembly();
                        if (executingAssembly != null)
                        {
                            string currentDirectory = Path.GetDirectoryName(executingAssembly.Location);
                            InstallationEnvironment.UserPrefs.LogPath = Path.Combine(currentDirectory, logDirectory);
                        }
                    }
                }

                
            }
        }

        private OperationResult PerformAnalyticsOnlyConfiguration()
        {
            // Run calls this only after ConfigureAnalyticsOnly has been set, so the else branch
            // returns Success without doing any work.
            if (InstallationEnvironment.UserPrefs.ConfigureAnalyticsOnly)
            {
                Log.TraceInfo("CEIP Only update");
                // Without an opt-in argument, the preference keeps its current value when the
                // updater runs.
                if (!string.IsNullOrEmpty(_cmdLineParser[InputArgumentProperty.AnalyticsOptIn]))
                {
                    bool parsedValue = false;
                    // Matching compares against enum member names and ignores case, so any casing
                    // of a name is accepted. A numeric string never matches, because ToString
                    // yields the name.
                    foreach (AnalyticsOptIn optIn in Enum.GetValues(typeof(AnalyticsOptIn)))
                    {
                        if (optIn.ToString().Equals(_cmdLineParser[InputArgumentProperty.AnalyticsOptIn], StringComparison.OrdinalIgnoreCase))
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

                Log.TraceInfo("Specified CEIPOPTIN : {0} ",
              InstallationEnvironment.UserPrefs.AnalyticsOptInPreference.ToString());

                return AnalyticsConfigUpdater.ReadAndUpdateAnalyticsPreferences();
            }

            else
            {
                return OperationResult.Success;
            }
        }

        /// <summary>
        /// The flag is reset first, so only a value that parses to exactly 1 turns analytics-only
        /// mode on. Values such as 0, 2 or -1 leave it off, and a non-number returns IncorrectArgs
        /// with the flag still false.
        /// </summary>
        private OperationResult CheckForAnalyticsOnlyInvocation()
        {
            InstallationEnvironment.UserPrefs.ConfigureAnalyticsOnly = false;
            if (!string.IsNullOrEmpty(_cmdLineParser[InputArgumentProperty.AnalyticsConfigurationOnly]))
            {
                int analyticsOnly = 0;
                Log.TraceInfo("Called for CEIP Only Configuration");

                if (!int.TryParse(_cmdLineParser[InputArgumentProperty.AnalyticsConfigurationOnly], out analyticsOnly))
                {
                    Log.TraceError("Called for CEIP Only Configuration with incorrect arguments");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                    return OperationResult.IncorrectArgs;
                }

                InstallationEnvironment.UserPrefs.ConfigureAnalyticsOnly = (analyticsOnly == 1) ? true : false;
            }

            return OperationResult.Success;

        }

        /// <summary>
        /// Same rules for the read-only flag: it is reset first, only 1 enables it, and a
        /// non-number gives IncorrectArgs.
        /// </summary>
        private OperationResult CheckForReadAnalyticsOnlyInvocation()
        {
            InstallationEnvironment.UserPrefs.ReadAnalyticsOnly = false;
            if (!string.IsNullOrEmpty(_cmdLineParser[InputArgumentProperty.ReadAnalyticsConfigurationOnly]))
            {
                int readAnalyticsOnly = 0;
                Log.TraceInfo("Called for CEIP Only Configuration");

                if (!int.TryParse(_cmdLineParser[InputArgumentProperty.ReadAnalyticsConfigurationOnly], out readAnalyticsOnly))
                {
                    Log.TraceError("Called for CEIP Only Configuration with incorrect arguments");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                    return OperationResult.IncorrectArgs;
                }

                InstallationEnvironment.UserPrefs.ReadAnalyticsOnly = (readAnalyticsOnly == 1) ? true : false;
            }

            return OperationResult.Success;

        }


        /// <summary>
        /// Main method of the License Server Configuration Tool.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        /// <returns>Operation result.</returns>
        [STAThread]
        public static int Main(string[] args)
        {
            LicenseConfigurationApplication app = new LicenseConfigurationApplication(args);
            OperationResult result = app.Run();
            // The process exit code is the numeric value of the OperationResult; for example,
            // Success or SingleInstanceError reach the caller as their enum integers.
            return (int)result;
        }
    }
}
