/*
 * Holds the agent configuration tool's state and runs its commit. The chosen ExecutionMode selects
 * an ordered list of CommitAction objects, each wrapping one of the Do methods, and Commit starts
 * them one after another while tracking progress, cancellation and outcome. Bound properties live
 * in a ConcurrentPropertyBag whose change events are re-raised as this model's PropertyChanged.
 * The constructor resolves services from the Unity container, detects installed VDA versions
 * through MSI upgrade codes and seeds ConfigurationData defaults. Settings move between
 * ConfigurationData, the IConfigurationProvider that applies or reads them, and an XML file under
 * the Windows Temp folder that DumpConfiguration writes and Upgrade reads back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Threading;

using Obrotro.Agent.Tools.AgentConfiguration.Exceptions;
using Obrotro.Agent.Tools.AgentConfiguration.Logging;
using Obrotro.Agent.Tools.AgentConfiguration.PInvoke;
using Obrotro.Agent.Tools.AgentConfiguration.Utils;
using Obrotro.Agent.Tools.PresentationModel.Collections;

using Unity;

namespace Obrotro.Agent.Tools.AgentConfiguration {
    public sealed class MainDataModel : INotifyPropertyChanged {
        /// <summary>
        /// Run-once guard for CheckInstalledVdaVersion: it is null until the first call sets it to
        /// true, and later calls then return without querying MSI again.
        /// </summary>
        private bool? _checkInstalledVdaVersion = null;
        public const int DefaultWcfPortNumber = 80;
        public const int NumberOfAnonAccountsAddedByInstall = 15;
        public const int BrokerAgentInstallVersion = 8;
        private const string BrokerAgentUpgradeCode = @"{BAF5CDCA-ED04-4FD6-B1CC-33BFEFAE3B5E}";
        private const string XdsAgentUpgradeCode = @"{C5CA087F-BA72-41A1-A469-E137ECB54D2E}";

        /// <summary>
        /// Built once per instance from the machine-level windir variable and the executable name,
        /// so Tool.exe gives windir\Temp\Tool.InstalledConfig.log. DumpConfiguration writes this
        /// file and Upgrade reads it, so both modes find the same file only when run from an
        /// executable with the same name.
        /// </summary>
        private readonly string _configurationFilePath = Path.Combine(
                                                           Environment.GetEnvironmentVariable("windir", EnvironmentVariableTarget.Machine) + "\\Temp",
                                                           Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]) + ".InstalledConfig.log");

        /// <summary>
        /// Known releases matched by CheckInstalledVdaVersion: these are compared exactly by their
        /// packed ToUInt32 value, while _excalibur is matched on its major number alone.
        /// </summary>
        private readonly MsiVersion _bordeauxVersion = MsiVersion.FromString("4.0.4094");
        private readonly MsiVersion _corkVersion = MsiVersion.FromString("5.0.0");
        private readonly MsiVersion _rhoneVersion = MsiVersion.FromString("5.0.79");
        private readonly MsiVersion _alsaceVersion = MsiVersion.FromString("5.5.0");
        private readonly MsiVersion _ibizaVersion = MsiVersion.FromString("5.5.100");
        private readonly MsiVersion _excalibur = MsiVersion.FromString("7.0.0.0");
        private MsiVersion _installedVdaVersion = MsiVersion.FromString("0.0.0.0");
        private VdaVersion _installedVda = VdaVersion.NotInstalled;
        private readonly ConcurrentPropertyBag _propertyBag;
        private readonly ObservableCollection<CommitAction> _actions;
        private readonly UnsafeNativeWindowsMethods _nativeWindows;
        private readonly ILogger _logger;
        private readonly Msi _msi;

        /// <summary>
        /// Throws MustBeAnAdmin when there is no current identity or it is not in the built-in
        /// Administrators role; being static, it can run before any model exists.
        /// </summary>
        public static void VerifyCurrentUserIsAnAdministrator() {
            var windowsIdentity = WindowsIdentity.GetCurrent();
            var verified = false;
            if (windowsIdentity != null) {
                var principal = new WindowsPrincipal(windowsIdentity);
                verified = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            if (!verified) {
                throw new AgentConfigurationException(AgentConfigurationErrorCode.MustBeAnAdmin, ExceptionStrings.MustBeAnAdministrator);
            }
        }

        /// <summary>
        /// Relies on the ConfigurationProvider resolved in the constructor, so it can only be used
        /// on a constructed model.
        /// </summary>
        public void VerifyBrokerAgentInstalled() {
            if (!ConfigurationProvider.IsBrokerAgentInstalled) {
                throw new AgentConfigurationException(AgentConfigurationErrorCode.BrokerAgentNotInstalled, ExceptionStrings.BrokerAgentNotInstalled);
            }
        }

        public MainDataModel(IUnityContainer container) {
            Container = container;
            // The logger is resolved first because the LogFunction scope below and
            // CheckInstalledVdaVersion both use it.
            _logger = Container.Resolve<ILogger>();
            _msi = new Msi(container);

            using (_logger.LogFunction(GetType().Name, GetType().Name)) {
                ConfigurationProvider = Container.Resolve<IConfigurationProvider>();
                _nativeWindows = Container.Resolve<UnsafeNativeWindowsMethods>();

                ConfigurationData = Container.Resolve<ConfigurationData>();
                // The bag must exist before any bound property is set, since every bound getter
                // and setter goes through it; its change events are forwarded as this model's
                // PropertyChanged.
                _propertyBag = new ConcurrentPropertyBag();
                _propertyBag.PropertyChanged += (sender, args) => OnPropertyChanged(args.PropertyName);
                _actions = new ObservableCollection<CommitAction>();

                IsCommandLineExecution = false;
                IsCommitFailedErrorUnrecoverable = false;
                CommitFailedError = Strings.CommitFailedError;

                // Runs after _msi and the logger exist and fills only the private version fields,
                // so the InstalledVdaVersion text set below stays "VDA Not Installed" until
                // DoPrintConfiguration replaces it for a detected VDA.
                CheckInstalledVdaVersion();
                ConfigurationData.EnableBrokerFirewallPorts = true;
                ConfigurationData.WcfPort = DefaultWcfPortNumber;
                ConfigurationData.InstalledVdaVersion = "VDA Not Installed";
            }
        }

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        public IUnityContainer Container { get; private set; }

        public IConfigurationProvider ConfigurationProvider { get; private set; }

        public ConfigurationData ConfigurationData { get; private set; }

        #endregion
        #region Bound Properties

        /// <summary>
        /// Chooses which actions InitializeActions builds, so it must be set before Commit is
        /// called.
        /// </summary>
        public ExecutionMode ExecutionMode {
            get { return Get<ExecutionMode>("ExecutionMode"); }
            set { Set("ExecutionMode", value); }
        }

        public bool IsCommandLineExecution {
            get { return Get<bool>("IsCommandLineExecution"); }
            set { Set("IsCommandLineExecution", value); }
        }

        public bool IsCommitFailedErrorUnrecoverable {
            get { return Get<bool>("IsCommitFailedErrorUnrecoverable"); }
            set { Set("IsCommitFailedErrorUnrecoverable", value); }
        }

        public string CommitFailedError {
            get { return Get<string>("CommitFailedError"); }
            set { Set("CommitFailedError", value); }
        }

        /// <summary>
        /// Run state of the commit action.
        /// </summary>
        public bool IsCommitting {
            get { return Get<bool>("IsCommitting"); }
            set { Set("IsCommitting", value); }
        }

        /// <summary>
        /// Stop the commit action.
        /// </summary>
        public bool CancelCommitRequested {
            get { return Get<bool>("CancelCommitRequested"); }
            // Stores the flag. When the bag's Set returns true and the new value is true, it also
            // flags CurrentAction so an action already running can stop; Commit itself checks the
            // flag only between actions.
            set {
                if (Set("CancelCommitRequested", value)) {
                    var action = CurrentAction;
                    if (action != null && value) {
                        action.CancelRequested = true;
                    }
                }
            }
        }

        /// <summary>
        /// Successfully completed the Commit action.
        /// </summary>
        public bool CommitSuccessful {
            get { return Get<bool>("CommitSuccessful"); }
            private set { Set("CommitSuccessful", value); }
        }

        /// <summary>
        /// Failed to complete the Commit action.
        /// </summary>
        public bool CommitFailed {
            get { return Get<bool>("CommitFailed"); }
            set { Set("CommitFailed", value); }
        }

        /// <summary>
        /// The collection of Commit actions.
        /// </summary>
        public ObservableCollection<CommitAction> Actions {
            get { return _actions; }
        }

        /// <summary>
        /// Commit sets this to each action just before starting it; after a cancel it holds the
        /// action that was skipped.
        /// </summary>
        public CommitAction CurrentAction {
            get { return Get<CommitAction>("CurrentAction"); }
            set { Set("CurrentAction", value); }
        }

        /// <summary>
        /// The sum of the Tasks counts over all actions, computed by InitializeActions; Commit sets
        /// it to 1 until then.
        /// </summary>
        public int TotalTasks {
            get { return Get<int>("TotalTasks"); }
            set { Set("TotalTasks", value); }
        }

        /// <summary>
        /// Incremented from each action's TaskCompleted event while Commit runs.
        /// </summary>
        public int TotalTasksCompleted {
            get { return Get<int>("TotalTasksCompleted"); }
            set { Set("TotalTasksCompleted", value); }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Runs all the Commit actions.
        /// </summary>
        public void Commit() {
            // Results are held locally and published in finally, so CommitSuccessful and
            // CommitFailed are updated in the same step that clears IsCommitting.
            var successful = false;
            var failed = false;

            using (_logger.LogFunction(GetType().Name, "Commit")) {
                try {
                    // The lock makes the IsCommitting check and set a single step, so a second
                    // concurrent Commit throws instead of running the actions twice.
                    lock (_propertyBag) {
                        if (IsCommitting) {
                            var exception = new InvalidOperationException("Already committing.");
                            _logger.LogException(exception);
                            throw exception;
                        }

                        TotalTasksCompleted = 0;
                        // Placeholder until InitializeActions computes the real count, which can
                        // be 0 for a mode that adds no actions.
                        TotalTasks = 1;
                        CancelCommitRequested = false;
                        CommitSuccessful = false;
                        CommitFailed = false;
                        CurrentAction = null;
                        IsCommitting = true;
                    }

                    // Rebuilds Actions for the current ExecutionMode on the bag's dispatcher
                    // thread.
                    InitializeActions();

                    foreach (var action in Actions) {
                        CurrentAction = action;
                        // Cancellation is checked only between actions; the running action learns
                        // of it through its CancelRequested flag.
                        if (CancelCommitRequested) { break; }
                        action.TaskCompleted += (sender, args) => TotalTasksCompleted++;
                        action.Start();
                    }

                    // A cancel counts as a failure, not a success; an exception from an action
                    // sets failed in the catch and is rethrown.
                    successful = !CancelCommitRequested;
                    failed = CancelCommitRequested;
                }
                catch {
                    failed = true;
                    throw;
                }
                finally {
                    IsCommitting = false;
                    CommitSuccessful = successful;
                    CommitFailed = failed;
                }
            }
        }

        #endregion
        #region Private Methods

        private void InitializeActions() {
            // Actions is an ObservableCollection, so it is cleared and filled on the bag's
            // dispatcher thread; called from any other thread, the method re-invokes itself there
            // and returns.
            if (_propertyBag.Dispatcher != Dispatcher.CurrentDispatcher) {
                _propertyBag.Dispatcher.Invoke(InitializeActions);
                return;
            }

            Actions.Clear();

            // Configure and Reconfigure build the same actions; any other mode leaves Actions
            // empty and TotalTasks at 0.
            switch (ExecutionMode) {
                case ExecutionMode.Configure:
                    InitializeConfigActions();
                    break;
                case ExecutionMode.Reconfigure:
                    InitializeConfigActions();
                    break;
                case ExecutionMode.DumpConfiguration:
                    InitializeWriteConfigActions();
                    break;
                case ExecutionMode.Upgrade:
                    InitializeUpgradeConfigActions();
                    break;

                case ExecutionMode.Unconfigure:
                    InitializeUnconfigureConfigActions();
                    break;
            }

            // Example: five actions with two tasks each give TotalTasks 10.
            var totalTasks = 0;

            foreach (var action in Actions) {
                totalTasks += action.Tasks.Count();
            }

            TotalTasks = totalTasks;
        }

        /// <summary>
        /// DumpConfiguration reads the current settings and writes them to _configurationFilePath.
        /// </summary>
        private void InitializeWriteConfigActions() {
            Actions.Add(new CommitAction(Strings.Action_WriteBrokerConfiguration, DoPrintConfiguration));
        }

        /// <summary>
        /// Upgrade first replaces ConfigurationData from the dump file, so the later actions apply
        /// the values saved by an earlier DumpConfiguration run, not those set in this session.
        /// </summary>
        private void InitializeUpgradeConfigActions() {
            Actions.Add(new CommitAction(Strings.Action_ReadBrokerConfiguration, DoReadConfiguration));
            Actions.Add(new CommitAction(Strings.Action_SaveWcfPorts, DoSetWorkstationAgentPortNumber));
            Actions.Add(new CommitAction(Strings.Action_UpdateAgentConfig, DoUpdateAgentConfigFile));
            Actions.Add(new CommitAction(Strings.Action_SetSiteConfiguration, DoSetSiteConfiguration));
            Actions.Add(new CommitAction(Strings.Action_SetProxyConfiguration, DoSetProxyConfiguration));
        }

        /// <summary>
        /// Opens firewall ports, then writes the port, the agent config, the site and the proxy
        /// settings from ConfigurationData.
        /// </summary>
        private void InitializeConfigActions() {
            Actions.Add(new CommitAction(Strings.Action_OpenFirewallPorts, DoOpenFirewallPorts));
            Actions.Add(new CommitAction(Strings.Action_SaveWcfPorts, DoSetWorkstationAgentPortNumber));
            Actions.Add(new CommitAction(Strings.Action_UpdateAgentConfig, DoUpdateAgentConfigFile));
            Actions.Add(new CommitAction(Strings.Action_SetSiteConfiguration, DoSetSiteConfiguration));
            Actions.Add(new CommitAction(Strings.Action_SetProxyConfiguration, DoSetProxyConfiguration));
        }

        private void InitializeUnconfigureConfigActions() {
            Actions.Add(new CommitAction(Strings.Action_UnconfigureAgentConfig, DoUnconfigure));
        }

        /// <summary>
        /// Opens broker ports for WcfPort only when EnableBrokerFirewallPorts is set; the
        /// constructor defaults it to true.
        /// </summary>
        public void DoOpenFirewallPorts() {
            using (_logger.LogFunction(GetType().Name, "DoOpenFirewallPorts", () => ConfigurationData.EnableBrokerFirewallPorts)) {
                if (ConfigurationData.EnableBrokerFirewallPorts) {
                    ConfigurationProvider.EnableBrokerPorts(ConfigurationData.WcfPort);
                }
            }
        }

        public void DoSetWorkstationAgentPortNumber() {
            using (_logger.LogFunction(GetType().Name, "DoSetWorkstationAgentPortNumber", () => ConfigurationData.WcfPort)) {
                ConfigurationProvider.SetWorkstationAgentPortNumber(ConfigurationData.WcfPort);
            }
        }

        /// <summary>
        /// Skips the update when WcfPort is 0 or -1, leaving the agent config file unchanged.
        /// </summary>
        public void DoUpdateAgentConfigFile() {
            using (_logger.LogFunction(GetType().Name, "UpdateAgentConfigFile")) {
                if (ConfigurationData.WcfPort != 0 && ConfigurationData.WcfPort != -1) {
                    ConfigurationProvider.UpdateAgentConfigFile(ConfigurationData.WcfPort);
                }
            }
        }

        /// <summary>
        /// Controller names take precedence over the farm GUID. The GUID is applied only when no
        /// names are set, and nothing is written when both are empty.
        /// </summary>
        public void DoSetSiteConfiguration() {
            using (_logger.LogFunction(GetType().Name, "DoSetSiteConfiguration", () => ConfigurationData.ControllerNames, () => ConfigurationData.FarmGuid)) {
                if (!string.IsNullOrEmpty(ConfigurationData.ControllerNames)) {
                    ConfigurationProvider.SetListOfControllerNames(ConfigurationData.ControllerNames);
                }
                else if (!string.IsNullOrEmpty(ConfigurationData.FarmGuid)) {
                    ConfigurationProvider.SetFarmGuid(ConfigurationData.FarmGuid);
                }
            }
        }

        /// <summary>
        /// A null or empty proxy setting leaves the existing proxy configuration untouched.
        /// </summary>
        public void DoSetProxyConfiguration() {
            using (_logger.LogFunction(GetType().Name, "DoSetProxyConfiguration", () => ConfigurationData.ProxyConfig)) {
                if (!string.IsNullOrEmpty(ConfigurationData.ProxyConfig)) {
                    ConfigurationProvider.SetProxyConfig(ConfigurationData.ProxyConfig);
                }
            }
        }

        public void DoPrintConfiguration() {
            using (_logger.LogFunction(GetType().Name, "DoPrintConfiguration")) {
                var registryView = RegistryView.Default;
                if (_installedVdaVersion.Major < 6) {
                    registryView = RegistryView.Registry32;
                }

                // Values are read back only for a detected VDA; otherwise the file records
                // whatever ConfigurationData currently holds, such as the constructor defaults.
                if (_installedVda != VdaVersion.NotInstalled) {
                    ConfigurationData.WcfPort = ConfigurationProvider.GetExistingWorkstationAgentPortNumber(registryView);
                    ConfigurationData.ControllerNames = ConfigurationProvider.TheListOfControllerNames(registryView);
                    ConfigurationData.FarmGuid = ConfigurationProvider.TheFarmGuid(registryView);
                    ConfigurationData.InstalledVdaVersion = _installedVda.ToString();
                }

                ConfigurationProvider.PrintConfiguration(registryView);
                ConfigurationData.WriteToXmlFile(ConfigurationData, _configurationFilePath);
            }
        }

        public void DoReadConfiguration() {
            using (_logger.LogFunction(GetType().Name, "DoReadConfiguration")) {
                // Replaces the whole ConfigurationData instance without raising PropertyChanged;
                // the actions that follow read the new instance.
                ConfigurationData = ConfigurationData.ReadFromXmlFile(_configurationFilePath);
            }
        }

        private void DoUnconfigure() {
            using (_logger.LogFunction(GetType().Name, "DoUnconfigure")) {
                // Clears the controller list with an empty string, then sets the auto-update and
                // registration registry overrides through the provider.
                ConfigurationProvider.SetListOfControllerNames("");
                ConfigurationProvider.SetRegistryOverridesAutoUpdate();
                ConfigurationProvider.SetRegistrySuppressRegistration();
            }
        }

        public void CheckInstalledVdaVersion() {
            if (!_checkInstalledVdaVersion.HasValue) {
                _checkInstalledVdaVersion = true;
                _installedVda = VdaVersion.NotInstalled;
                IList<MsiVersion> installedVersions = ListOfInstalledVdaVersions();
                using (_logger.LogFunction(GetType().Name, "CheckInstalledVdaVersion")) {
                    if (installedVersions.Count == 0) {
                        _logger.LogInfo("No VDA Installation detected.");
                    }
                    else if (installedVersions.Count > 1) {
                        _logger.LogInfo(installedVersions.Count.ToString() + " VDA Installations detected.");
                    }

                    // Each version overwrites the result, so with several installations the last
                    // one in the list wins. Example: 7.15 matches Excalibur by major 7, 5.5.0
                    // matches Alsace exactly, and 6.0 falls through to Unknown and logs an error.
                    foreach (MsiVersion vdaVersion in installedVersions) {
                        if (vdaVersion.Major == _excalibur.Major) {
                            _installedVda = VdaVersion.Excalibur;
                            _installedVdaVersion = vdaVersion;
                        }
                        else if (vdaVersion.ToUInt32() == _bordeauxVersion.ToUInt32()) {
                            _installedVda = VdaVersion.Bordeaux;
                            _installedVdaVersion = vdaVersion;
                        }
                        else if (vdaVersion.ToUInt32() == _corkVersion.ToUInt32()) {
                            _installedVda = VdaVersion.Cork;
                            _installedVdaVersion = vdaVersion;
                        }
                        else if (vdaVersion.ToUInt32() == _rhoneVersion.ToUInt32()) {
                            _installedVda = VdaVersion.Rhone;
                            _installedVdaVersion = vdaVersion;
                        }
                        else if (vdaVersion.ToUInt32() == _alsaceVersion.ToUInt32()) {
                            _installedVda = VdaVersion.Alsace;
                            _installedVdaVersion = vdaVersion;
                        }
                        else if (vdaVersion.ToUInt32() == _ibizaVersion.ToUInt32()) {
                            _installedVda = VdaVersion.Ibiza;
                            _installedVdaVersion = vdaVersion;
                        }
                        else {
                            _installedVda = VdaVersion.Unknown;
                            _installedVdaVersion = vdaVersion;
                            _logger.LogError("Unknown Vda version " + vdaVersion);
                        }
                        _logger.LogInfo("Vda version {0} {1} is installed.", _installedVda.ToString(), vdaVersion);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the versions installed under both upgrade codes into one list, broker agent
        /// first; an empty list means none were found.
        /// </summary>
        private List<MsiVersion> ListOfInstalledVdaVersions() {
            var installedVersions = new List<MsiVersion>();
            _msi.GetInstalledVersions(BrokerAgentUpgradeCode, installedVersions);
            _msi.GetInstalledVersions(XdsAgentUpgradeCode, installedVersions);
            return installedVersions;
        }

        /// <summary>
        /// Queries and logs the MSI versions again, but reports the VDA that
        /// CheckInstalledVdaVersion detected earlier.
        /// </summary>
        public void PrintConfiguration() {
            IList<MsiVersion> installedVersions = ListOfInstalledVdaVersions();
            _logger.LogInfo("installedVersions count is " + installedVersions.Count);
            foreach (var vdaVersion in installedVersions) {
                _logger.LogInfo("Vda version {0} is installed.", vdaVersion);
            }

            _logger.LogInfo("Vda " + _installedVda.ToString() + " is installed.");
        }

        public void ViewLogFile() {
            using (_logger.LogFunction(GetType().Name, "ViewLogFile", () => LoggerFiles.Instance.LogFilename)) {
                // Does nothing when no log file name is set.
                if (string.IsNullOrEmpty(LoggerFiles.Instance.LogFilename)) { return; }
                try {
                    ShellUtil.LaunchLogFile(LoggerFiles.Instance.LogFilename, Environment.CurrentDirectory);
                }
                catch (Win32Exception ex) {
                    // A Win32Exception with this one error code is dropped silently; any other
                    // failure is logged and rethrown.
                    if (ex.ErrorCode != unchecked((int) 0x80004005)) {
                        _logger.LogException(ex);
                        throw;
                    }
                }
                catch (Exception ex) {
                    _logger.LogException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the bag's Set result, which CancelCommitRequested uses to decide whether to
        /// forward a cancel.
        /// </summary>
        private bool Set<T>(string name, T value) {
            return _propertyBag.Set(name, value);
        }

        private T Get<T>(string name) {
            return _propertyBag.Get<T>(name);
        }

        private void OnPropertyChanged(string propertyName) {
            // The null-conditional call reads the handler once, so a handler removed on another
            // thread cannot cause a call through null.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Create a symbolic link to the current log file if a link name is set.
        /// </summary>
        private void CreateSymbolicLinksToLogs() {
            using (_logger.LogFunction(GetType().Name, "CreateSymbolicLinksToLogs")) {
                try {
                    // Returns early when no link name is configured; any failure while creating
                    // the link is logged and swallowed.
                    if (string.IsNullOrEmpty(LoggerFiles.Instance.SymLinkLogFilename)) { return; }
                    _nativeWindows.CreateSymbolicLinkFile(LoggerFiles.Instance.SymLinkLogFilename, LoggerFiles.Instance.LogFilename);
                }
                catch (Exception ex) {
                    _logger.LogException(ex);
                }
            }
        }
        #endregion
    }
}
