/*
 * Runs a WiX Burn bootstrapper for the license server installer. It builds the shared installation
 * environment, detects what is installed, and picks a launch mode from the detection result, the
 * Burn command action and a Remove argument. It then either shows the WPF wizard or performs the
 * operation unattended. The constructor shows a splash screen only for interactive display, and
 * Run must call initialize before anything reads InstallationEnvironment, the bootstrapper model
 * or the parsed command line. initialize fills static state (bootstrapper model, dispatcher, Unity
 * container, install manager) that Run, SetLogPath, CreateWizardModel and SetWindowPtr all read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Threading;

using Unity;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using Obrotro.MetaInstaller.WizardFramework;
using Obrotro.Console.Common;
using Obrotro.Console.CommonControls;

using Licensing.UI.Common;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Utilities;
using Licensing.UI.Common.ViewModels;
using Licensing.UI.Common.Resources;
using Licensing.Common;
using Licensing.Common.Resources;

namespace Licensing.Bootstrapper
{
    /// <summary>
    /// Specialises LicenseServerApplication with Burn-specific setup and overrides Run,
    /// CreateWizardModel and SetWindowPtr.
    /// </summary>
    public class LicenseServerInstallerApplication : LicenseServerApplication
    {
        /// <summary>
        /// Burn application passed to the constructor; its Command supplies the display level, the
        /// launch action and the raw command-line arguments.
        /// </summary>
        private BootstrapperApplication _bootstrapperApp;
        /// <summary>
        /// Parsed command-line arguments; null until initialize runs, so SetLogPath, Run and
        /// ReadUserInputsForUI read it only after that.
        /// </summary>
        private CommandLineArgumentParser _cmdLineInput;
        /// <summary>
        /// Created on every launch but shown only for interactive display; RunWizard hands it to
        /// the WPF application.
        /// </summary>
        private LicensingSplashScreen _splashScreen;

        public LicenseServerInstallerApplication(BootstrapperApplication bootstrapper)
        {
            _bootstrapperApp = bootstrapper;

            //Show the Splashscreen only if NOT unattended (ie embedded or none)
            _splashScreen = new LicensingSplashScreen();
            // Embedded and None are the same two display levels that initialize maps to
            // DisplayMode.Quiet.
            if (_bootstrapperApp.Command.Display != Display.Embedded && 
                _bootstrapperApp.Command.Display != Display.None)
            {
                _splashScreen.Show();
            }
        }

        /// <summary>
        /// Builds shared state in a fixed order: the static bootstrapper model and dispatcher, then
        /// a new Unity container with the failover cluster and Burn-backed user preferences
        /// registered as instances, then the install manager. The display mode is written next, the
        /// common libraries are initialised against the same container, and the command line is
        /// parsed last because SetLogPath reads both it and the bootstrapper model.
        /// </summary>
        private void initialize()
        {
            LicenseServerBootstrapper.LicenseServerBAModel = new LicenseServerBAModel(_bootstrapperApp);
            LicenseServerBootstrapper.Dispatcher = Dispatcher.CurrentDispatcher;

            InstallationEnvironment.Container = new UnityContainer();
            var failoverCluster = new FailoverCluster();
            InstallationEnvironment.Container.RegisterInstance(failoverCluster);
            UserPreferences userPrefs = new BootstrapperUserPreferences(_bootstrapperApp);
            InstallationEnvironment.Container.RegisterInstance(userPrefs);
            InstallationEnvironment.Manager = new BootstrapInstallManager();

            // Quiet for Embedded and None, Full for every other display level; Run later branches
            // on this value to choose between the wizard and the unattended operation.
            switch (LicenseServerBootstrapper.LicenseServerBAModel.Command.Display)
            {
                case Display.Embedded:
                case Display.None:
                    {
                        InstallationEnvironment.UserPrefs.DisplayMode = DisplayMode.Quiet;
                        break;
                    }
                default:
                    {
                        InstallationEnvironment.UserPrefs.DisplayMode = DisplayMode.Full;
                        break;
                    }
            }

            ICommonLog log = new NullLog();
            CommonInitialization.Initialize(InstallationEnvironment.Container, 
                         "License Server Installer",
                         "10.0",
                         "LSI", log);

            CommonControlsInitialization.Initialize(InstallationEnvironment.Container, Dispatcher.CurrentDispatcher,
                                                    UIPageStrings.ApplicationName);

            // Parsed after the container setup and just before SetLogPath, which depends on it.
            _cmdLineInput = new CommandLineArgumentParser(LicenseServerBootstrapper.LicenseServerBAModel.Command.GetCommandLineArgs());
            SetLogPath();
        }

        /// <summary>
        /// Stores its result in InstallationEnvironment.InstallResult only on paths that reach the
        /// end. Early exits return without storing it: missing admin rights, failed detection, a
        /// detected Repair mode, or a refused request.
        /// </summary>
        public override OperationResult Run()
        {
            initialize();
            // Admin rights are checked before detection, so a non-admin user gets only this error
            // and Detect never runs.
            if (!InstallationEnvironment.CurrentUser.IsAdmin)
            {
                Utilities.ReportError(ErrorStrings.Error_PrivilegeUserRequired);
                return OperationResult.AdminPrivilegeRequired;
            }

            LaunchMode mode = default(LaunchMode);
            // Detect fills mode by reference. On success, result stays Success: the wizard path
            // returns that value, and the quiet path starts from it.
            OperationResult result = InstallationEnvironment.Manager.Detect(ref mode);

            if (result != OperationResult.Success)
            {
                Log.TraceInfo("Result : {0}", result.ToString());
                // The reported message comes from the result handler, so the handler is set to the
                // detection result only when it holds a different one, keeping any result the
                // manager already recorded.
                if (InstallationEnvironment.ResultHandler.Result != result)
                    InstallationEnvironment.ResultHandler.SetResult(result);
                Utilities.ReportError(InstallationEnvironment.ResultHandler.Message);
                return InstallationEnvironment.ResultHandler.Result;
            }
            InstallationEnvironment.LaunchMode = mode;

            // A detected Repair mode ends the run as a newer installed version unless Burn asked
            // to uninstall. An uninstall continues and becomes Remove below, because Repair is not
            // Install.
            if (InstallationEnvironment.LaunchMode == LaunchMode.Repair)
            {
                if (LicenseServerBootstrapper.LicenseServerBAModel.Command.Action != LaunchAction.Uninstall)
                {
                    Utilities.ReportError(ErrorStrings.Error_NewerVersionInstalled);
                    return OperationResult.NewerVersionInstalled;
                }
            }

            // Case-sensitive match: only the exact text "true" counts as a removal request, and it
            // takes precedence over the Burn action; any other value falls through to the action
            // switch.
            if (_cmdLineInput[InputArgumentProperty.Remove] == "true")
            {
                if (InstallationEnvironment.LaunchMode == LaunchMode.Install)
                {
                    Utilities.ReportError(ErrorStrings.Error_UninstallWithoutInstall);
                    return OperationResult.ProductNotInstalled;
                }
                else
                    InstallationEnvironment.LaunchMode = LaunchMode.Remove;
            }
            else
            {
                // Uninstall mirrors the Remove argument and Repair is refused; any other action
                // leaves the detected mode unchanged.
                switch (LicenseServerBootstrapper.LicenseServerBAModel.Command.Action)
                {
                    case LaunchAction.Uninstall:
                        {
                            if (InstallationEnvironment.LaunchMode == LaunchMode.Install)
                            {
                                Utilities.ReportError(ErrorStrings.Error_UninstallWithoutInstall);
                                return OperationResult.ProductNotInstalled;
                            }
                            else
                                InstallationEnvironment.LaunchMode = LaunchMode.Remove;
                            break;
                        }
                    case LaunchAction.Repair:
                        {
                            Utilities.ReportError(ErrorStrings.Error_RepairNotSupported);
                            return OperationResult.RepairNotSupported;
                        }
                }
            }

            // Command-line values are copied into the preferences before RunWizard.
            if (InstallationEnvironment.UserPrefs.DisplayMode != DisplayMode.Quiet)
            {
                ReadUserInputsForUI(_cmdLineInput);
                RunWizard();
            }
            else
            {
                // Removal skips input reading and validation, so PerformOperation runs with the
                // Success left by Detect. For other modes a validation failure skips
                // PerformOperation. Any failure is reported and written to the Application event
                // log with event id 3000.
                if (InstallationEnvironment.LaunchMode != LaunchMode.Remove)
                    result = InstallationEnvironment.Manager.ReadAndValidateUserInputs(_cmdLineInput);
                if (result == OperationResult.Success)
                    result = InstallationEnvironment.Manager.PerformOperation(InstallationEnvironment.LaunchMode);
                if (result != OperationResult.Success)
                {
                    Utilities.ReportError(InstallationEnvironment.ResultHandler.Message);
                    EventLogWriter logger = new EventLogWriter("Application", ErrorStrings.EventLogSourceName_Installer);
                    logger.LogError(InstallationEnvironment.ResultHandler.Message, 3000);
                }
            }
            InstallationEnvironment.InstallResult = result;
            return InstallationEnvironment.InstallResult;
        }

        /// <summary>
        /// Shows the wizard. The WPF types stay in this method of their own, so Run is loadable
        /// where WPF is absent (the unattended modes).
        /// </summary>
        private void RunWizard()
        {
            // Passes this instance and the splash screen created in the constructor to the WPF
            // application.
            LicenseServerWpfApplication lsWpfApp = new LicenseServerWpfApplication(this, _splashScreen);

            lsWpfApp.Run();
        }

        /// <summary>
        /// Picks the main view model from the launch mode set by Run; each gets the shared
        /// container, a new BaseDataModel and the short application name. Through Run, Repair never
        /// reaches here, because it either returns early or becomes Remove. Any other unlisted mode
        /// reports an unsupported operation and returns null.
        /// </summary>
        public override MainWindowViewModel CreateWizardModel()
        {
            var computerDetailsData = new BaseDataModel();
            switch (InstallationEnvironment.LaunchMode)
            {
                case LaunchMode.Install:
                    return new InstallerMainViewModel(InstallationEnvironment.Container, computerDetailsData, UIPageStrings.ShortApplicationName);
                case LaunchMode.Remove:
                    return new UninstallerMainViewModel(InstallationEnvironment.Container, computerDetailsData, UIPageStrings.ShortApplicationName);
                case LaunchMode.Configure:
                    return new ConfigurationMainViewModel(InstallationEnvironment.Container, computerDetailsData, UIPageStrings.ShortApplicationName);
                case LaunchMode.Upgrade:
                    return new UpgradeMainViewModel(InstallationEnvironment.Container, computerDetailsData, UIPageStrings.ShortApplicationName);
                default:
                    Utilities.ReportError(ErrorStrings.Error_UnsupportedOperation);
                    return null;
            }
        }

        public override void SetWindowPtr(IntPtr windowHandle)
        {
            LicenseServerBootstrapper.LicenseServerBAModel.WindowHandle = windowHandle;
        }

        #region Functions-private

        /// <summary>
        /// Chooses the log location during initialize. An explicit LogPathVariable argument wins: a
        /// rooted path is used as is, and a relative one is resolved against the executing
        /// assembly's folder; only LogPath is set in this branch. Without that argument, the Burn
        /// WixBundleLog variable is consulted; if neither is present, the preferences keep their
        /// own values. Example: "logs" with the assembly in "C:\Setup" gives "C:\Setup\logs".
        /// </summary>
        private void SetLogPath()
        {
            string logPath = _cmdLineInput[InputArgumentProperty.LogPathVariable];
            Log.TraceInfo("LogPath {0}", logPath);

            if (!string.IsNullOrEmpty(logPath))
            {
                if (Path.IsPathRooted(logPath))
                    InstallationEnvironment.UserPrefs.LogPath = logPath;
                else
                {
                    Assembly asm = Assembly.GetExecutingAssembly();
                    if (asm != null)
                    {
                        string installerLocation = Path.GetDirectoryName(asm.Location);
                        InstallationEnvironment.UserPrefs.LogPath = Path.Combine(installerLocation, logPath);
                    }
                }
            }
            else if (LicenseServerBootstrapper.LicenseServerBAModel.Engine.StringVariables.Contains("WixBundleLog"))
            {
                string wixLog = LicenseServerBootstrapper.LicenseServerBAModel.Engine.StringVariables["WixBundleLog"];
                string temp = System.IO.Path.GetTempPath();
                int sessionNumber = System.Diagnostics.Process.GetCurrentProcess().SessionId;
                // The temp path can end in a per-session subfolder named by the session number;
                // cutting that last folder off makes the default folder the same for every
                // session. Example: session 2 with temp "C:\Temp\2\" becomes "C:\Temp\".
                int index = temp.EndsWith("\\" + sessionNumber + "\\") ? temp.LastIndexOf(sessionNumber.ToString()) : -1;
                if (index != -1)
                {
                    temp = temp.Remove(index);
                }
                // Example: temp "C:\Temp\" gives "C:\Temp\Obrotro\Licensing". The check below is
                // an exact string comparison with the Burn log's directory.
                string defaultFolderPath = Path.Combine(temp, "Obrotro\\Licensing");
                Log.TraceInfo("Wix bundle log file location {0} and Default Log Location {1} and wixlogfile's parend directory {2}", wixLog, defaultFolderPath, Path.GetDirectoryName(wixLog));
                // The Burn log is adopted as this program's log file only when it lies outside the
                // default Obrotro\Licensing folder under temp; in the default location the user
                // preferences keep their own log path and file.
                if (Path.GetDirectoryName(wixLog) != defaultFolderPath)
                {
                    Log.TraceInfo("Not the default location");
                    // A rooted Burn log is used directly. A relative one is resolved against the
                    // assembly folder, which also becomes LogPath, e.g. "setup.log" with the
                    // assembly in "C:\Setup" gives LogFile "C:\Setup\setup.log".
                    if (Path.IsPathRooted(wixLog))
                    {
                        InstallationEnvironment.UserPrefs.LogFile = wixLog;
                        InstallationEnvironment.UserPrefs.LogPath = Path.GetDirectoryName(wixLog);
                    }
                    else
                    {
                        Assembly asm = Assembly.GetExecutingAssembly();
                        if (asm != null)
                        {
                            string installerLocation = Path.GetDirectoryName(asm.Location);
                            InstallationEnvironment.UserPrefs.LogPath = installerLocation;
                            InstallationEnvironment.UserPrefs.LogFile = Path.Combine(installerLocation, wixLog);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies optional command-line values into the user preferences before the wizard opens.
        /// An absent, empty or unparsable value leaves the current preference as it is, and some
        /// values are read only in particular launch modes.
        /// </summary>
        private void ReadUserInputsForUI(CommandLineArgumentParser cmdLineInput)
        {
            Log.TraceInfo("Start");
            long portValue;
            if (InstallationEnvironment.LaunchMode == LaunchMode.Install ||
                (InstallationEnvironment.LaunchMode == LaunchMode.Upgrade && InstallationEnvironment.UpgradeFrom == UpgradeFrom.LMC))
            {
                // The license server and vendor daemon ports are read only for a new install or an
                // upgrade from LMC. A port is taken only if it parses as a long other than 0, e.g.
                // "27000" sets LSPort to 27000, while "0" or "abc" leaves it unchanged.
                if (string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.LicenseServerPort]) == false
                    && long.TryParse(cmdLineInput[InputArgumentProperty.LicenseServerPort], out portValue) && portValue != 0)
                {
                    InstallationEnvironment.UserPrefs.LSPort = portValue;
                }
                if (string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.VendorDaemonPort]) == false
                    && long.TryParse(cmdLineInput[InputArgumentProperty.VendorDaemonPort], out portValue) && portValue != 0)
                {
                    InstallationEnvironment.UserPrefs.VDPort = portValue;
                }
            }

            // The web services port is accepted for one more upgrade source, LAC_WITHOUT_SLS,
            // besides those allowed for the two ports above.
            if (InstallationEnvironment.LaunchMode == LaunchMode.Install ||
                (InstallationEnvironment.LaunchMode == LaunchMode.Upgrade && (InstallationEnvironment.UpgradeFrom == UpgradeFrom.LMC || InstallationEnvironment.UpgradeFrom == UpgradeFrom.LAC_WITHOUT_SLS)))
            {
                if (string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.WebServicesForLicensingPort]) == false
                    && long.TryParse(cmdLineInput[InputArgumentProperty.WebServicesForLicensingPort], out portValue) && portValue != 0)
                {
                    InstallationEnvironment.UserPrefs.WSLPort = portValue;
                }
            }

            int intValue = 0;

            if (string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.NoFirewallException]) == false
               && int.TryParse(cmdLineInput[InputArgumentProperty.NoFirewallException], out intValue))
            {
                // NoFirewallException 0 turns firewall configuration on; any other integer, such
                // as 1, turns it off.
                InstallationEnvironment.UserPrefs.ConfigureFirewall = intValue == 0 ? true : false;
            }

            if (string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.ConfigureLater]) == false
                            && int.TryParse(cmdLineInput[InputArgumentProperty.ConfigureLater], out intValue))
            {
                // Only 1 sets ConfigureLater; any other integer, such as 0 or 2, clears it.
                InstallationEnvironment.UserPrefs.ConfigureLater = intValue == 1 ? true : false;
            }

            // A relative install location is ignored rather than resolved.
            if (string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.InstallLocation]) == false
                && Path.IsPathRooted(cmdLineInput[InputArgumentProperty.InstallLocation]))
            {
                InstallationEnvironment.UserPrefs.InstallLocation = cmdLineInput[InputArgumentProperty.InstallLocation];
            }

            if (InstallationEnvironment.LaunchMode == LaunchMode.Install)
            {
                intValue = 0;
                if (string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.IsCluster]) == false
                    && int.TryParse(cmdLineInput[InputArgumentProperty.IsCluster], out intValue))
                {
                    // IsCluster=1 yields a cluster installation only when FailoverCluster reports
                    // that this machine is in a cluster; on a machine outside a cluster the flag
                    // becomes false.
                    InstallationEnvironment.UserPrefs.IsClusterInstallation = (intValue == 1 && InstallationEnvironment.FailoverCluster.IsCluster) ? true : false;
                }

                var clusterGroupName = cmdLineInput[InputArgumentProperty.ClusterGroupName];
                // Example: IsCluster=1 on a machine outside a cluster with group name "G" leaves
                // IsClusterInstallation false, so this block sets IsClusterLastNode true and
                // ClusterGroupName "G". A group name of "true" in any letter case is ignored.
                if (!string.IsNullOrEmpty(clusterGroupName) && string.Compare(clusterGroupName, "true", true) != 0 && !(InstallationEnvironment.UserPrefs.IsClusterInstallation))
                {
                    // intValue holds the IsCluster value parsed above, or 0 when no IsCluster
                    // argument parsed, so this flag follows that value, not the group name.
                    InstallationEnvironment.UserPrefs.IsClusterLastNode = intValue == 1 ? true : false;
                    InstallationEnvironment.UserPrefs.ClusterGroupName = clusterGroupName;
                }
            }

            Log.TraceInfo("Setting Default Value - DisplayMode: {0}", InstallationEnvironment.UserPrefs.DisplayMode);

            // Full display starts the analytics opt-in as Unidentified; any other display mode
            // defaults it to Diagnostic.
            if (InstallationEnvironment.UserPrefs.DisplayMode == DisplayMode.Full)
            {
                InstallationEnvironment.UserPrefs.AnalyticsOptInPreference = AnalyticsOptIn.Unidentified;
            }

            else
            {
                InstallationEnvironment.UserPrefs.AnalyticsOptInPreference = AnalyticsOptIn.Diagnostic;
            }
        }
        #endregion
    }
}
