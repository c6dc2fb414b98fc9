/*
 * Backs the wizard page for service ports, the firewall and failover-cluster group settings. Most
 * properties pass straight through to the shared BaseDataModel with change notification, while the
 * error flags and messages live on the page itself. init, called from the constructor, sets the
 * titles and admin text, and on a cluster install wires handlers that re-verify the cluster group
 * when the install path, the last-node flag or the chosen group changes. Forward validation clears
 * the error flags, then runs CheckAndUpdateError. That method validates the ports through
 * Validator and, on the last cluster node, verifies the group through UpdateClusterData.
 */
using System.Collections.ObjectModel;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Resources;
using Result = Obrotro.MetaInstaller.WizardFramework.Result;

namespace Licensing.UI.Common.ViewModels
{
    public class ConfigurationPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Mirrors BaseDataModel.ClusterInstallation. It is set in init and by the change handler
        /// registered there; the view cannot write it because the property setter is private.
        /// </summary>
        private bool _clusterInstallation;
        private bool _clusterError = false;
        private string _errorOrWarningText;
        /// <summary>
        /// Set by a port validation failure or a failed cluster verification. It is cleared at the
        /// start of every PageValidate and of every UpdateClusterData call.
        /// </summary>
        private bool _errorInPage;
        private bool _lsPortError;
        private bool _wslPortError;
        private bool _vdPortError;
        /// <summary>
        /// Both upgrade flags are computed once in init and do not change afterwards.
        /// </summary>
        private bool _upgradeFromLMCOrFresh = false;
        private bool _upgradeFromWithoutSLSOrFresh = false;


        /// <summary>
        /// Runs once from the constructor. It sets the titles and the admin message, seeds the
        /// cluster flags, registers the change handlers and computes the upgrade flags.
        /// </summary>
        private void init()
        {
            PageTitle = UIPageStrings.ConfigurationPage_PageTitle;
            NavigationTitle = UIPageStrings.ConfigurationPage_NavigationTitle;

            var runMode = InstallationEnvironment.LaunchMode;

            // Under the system account a fixed message is used; otherwise the current user's name
            // and domain fill the format string.
            if (InstallationEnvironment.CurrentUser.IsSystem)
            {
                clmAdminInfoMessage = UIPageStrings.Common_CLMAdminInfoInSystemContext;
            }
            else
            {
                clmAdminInfoMessage = string.Format(UIPageStrings.Common_CLMAdminInfo, InstallationEnvironment.CurrentUser.Name, InstallationEnvironment.CurrentUser.Domain);
            }

            // Defaults to the non-cluster layout; only the cluster branch below can change it.
            NonClusterInstallation = true;

            // Cluster handling applies only in the Install or None launch modes and only when the
            // machine is a failover cluster.
            if ((runMode == LaunchMode.Install || runMode == LaunchMode.None) && InstallationEnvironment.FailoverCluster.IsCluster)
            {
                // The property setter runs first and notifies; the field is then assigned the same
                // value again.
                _clusterInstallation = ClusterInstallation = BaseDataModel.ClusterInstallation;
                _nonClusterInstallation = NonClusterInstallation = !BaseDataModel.ClusterInstallation;

                RegisterOnPropertyChangedHandler(() => BaseDataModel.ClusterInstallation, () =>
                {
                    ClusterInstallation = BaseDataModel.ClusterInstallation;
                    NonClusterInstallation = !BaseDataModel.ClusterInstallation;
                });
                // A change of install path re-resolves the group from the installation drive in
                // user preferences, then re-verifies it.
                RegisterOnPropertyChangedHandler(() => BaseDataModel.InstallPath, () =>
                {
                    ClusterGroup = InstallationEnvironment.FailoverCluster.GetAssociatedGroup(InstallationEnvironment.UserPrefs.InstallationDrive);
                    UpdateClusterData();
                });

                // A change to the last-node flag or to the selected group also re-runs
                // verification.
                RegisterOnPropertyChangedHandler(() => IsLastClusterNode, UpdateClusterData);
                RegisterOnPropertyChangedHandler(() => ClusterGroup, UpdateClusterData);
            }
            
            // Registered in every mode. In Configure mode, unticking ConfigureNow disables Next.
            // Otherwise Next shows the default caption when configuring now, or the mode's
            // finishing caption when deferring, and None leaves the caption unchanged.
            RegisterOnPropertyChangedHandler(() => ConfigureNow, () =>
            {
                if (runMode == LaunchMode.Configure && !ConfigureNow)
                {
                    NextButtonEnabled = false;
                    return;
                }

                NextButtonEnabled = true;

                if (ConfigureNow)
                {
                    NextText = Obrotro.MetaInstaller.WizardFramework.Properties.Resources.DefaultNextButton;
                }
                else
                {
                    switch (runMode)
                    {
                        case LaunchMode.Install:
                            NextText = UIPageStrings.InstallText;
                            break;
                        case LaunchMode.Remove:
                            NextText = UIPageStrings.RemoveText;
                            break;
                        case LaunchMode.Configure:
                            NextText = UIPageStrings.ConfigureText;
                            break;
                        case LaunchMode.None:
                            break;
                        default:
                            NextText = UIPageStrings.InstallText;
                            break;
                    }
                }
            });

            // True for a fresh install (UpgradeFrom NONE) or for an upgrade from LMC.
            UpgradeFromLMCOrFresh = (InstallationEnvironment.UpgradeFrom == UpgradeFrom.NONE) || (InstallationEnvironment.UpgradeFrom == UpgradeFrom.LMC);


            // Same as above but also true for an upgrade from LAC_WITHOUT_SLS.
            UpgradeFromWithoutSLSOrFresh = (InstallationEnvironment.UpgradeFrom == UpgradeFrom.NONE) || (InstallationEnvironment.UpgradeFrom == UpgradeFrom.LMC) || (InstallationEnvironment.UpgradeFrom == UpgradeFrom.LAC_WITHOUT_SLS);
        }

        /// <summary>
        /// Field initializers run before the constructor body calls init, so these defaults are
        /// already in place when init overwrites them.
        /// </summary>
        private string clmAdminInfoMessage = string.Empty;
        private bool _nonClusterInstallation = true;
        private string _clusterWarningMessage = string.Empty;
        public ConfigurationPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel, WizardPage parent = null)
            : base(mainWindowViewModel, dataModel, parent)
        {
            init();
        }

        /// <summary>
        /// An inverted view of BaseDataModel.ConfigureLater. Setting it also sets ConfigureFirewall
        /// to the same value, so choosing to configure now turns the firewall option on and
        /// deferring turns it off.
        /// </summary>
        public bool ConfigureNow
        {
            get
            {
                return !BaseDataModel.ConfigureLater;
            }
            set
            {
                ConfigureFirewall = value;
                // Stores the negated value in the data model but raises the notification under
                // ConfigureNow, which is the name the handler in init listens on.
                OnPropertyChanged(() => BaseDataModel.ConfigureLater, !value, () => ConfigureNow);
            }
        }

        public bool ConfigureFirewall
        {
            get { return BaseDataModel.ConfigureFirewall; }
            set
            {
                OnPropertyChanged(() => BaseDataModel.ConfigureFirewall, value, () => ConfigureFirewall);
            }
        }

        /// <summary>
        /// The port properties are nullable pass-throughs with no checks of their own; ranges,
        /// conflicts and ports in use are checked only by the validator in CheckAndUpdateError.
        /// LACPort has no error flag.
        /// </summary>
        public long? LSPort
        {
            get
            {
                return BaseDataModel.LSPort;
            }
            set
            {
                OnPropertyChanged(() => BaseDataModel.LSPort, value, () => LSPort);
            }
        }

        public long? VDPort
        {
            get
            {
                return BaseDataModel.VDPort;
            }
            set
            {
                OnPropertyChanged(() => BaseDataModel.VDPort, value, () => VDPort);
            }
        }

        public long? LACPort
        {
            get
            {
                return BaseDataModel.LACPort;
            }
            set
            {
                OnPropertyChanged(() => BaseDataModel.LACPort, value, () => LACPort);
            }
        }

        public long? WSLPort
        {
            get
            {
                return BaseDataModel.WSLPort;
            }
            set
            {
                OnPropertyChanged(() => BaseDataModel.WSLPort, value, () => WSLPort);
            }
        }

        public string CLMAdminInfoMessage
        {
            get
            {
                return clmAdminInfoMessage;
            }
            set
            {
                OnPropertyChanged(ref clmAdminInfoMessage, value, () => CLMAdminInfoMessage);
            }
        }


        public string ErrorOrWarningText
        {
            get
            {
                return _errorOrWarningText;
            }
            set
            {
                OnPropertyChanged(ref _errorOrWarningText, value, () => ErrorOrWarningText);
            }
        }

        public bool ErrorInPage
        {
            get
            {
                return _errorInPage;
            }
            set
            {
                OnPropertyChanged(ref _errorInPage, value, () => ErrorInPage);
            }
        }

        /// <summary>
        /// Each port flag marks its matching input. CheckAndUpdateError only ever sets these flags,
        /// and PageValidate clears them before each check.
        /// </summary>
        public bool LSPortError
        {
            get
            {
                return _lsPortError;
            }
            set
            {
                OnPropertyChanged(ref _lsPortError, value, () => LSPortError);
            }
        }

        public bool WSLPortError
        {
            get
            {
                return _wslPortError;
            }
            set
            {
                OnPropertyChanged(ref _wslPortError, value, () => WSLPortError);
            }
        }

        public bool VDPortError
        {
            get
            {
                return _vdPortError;
            }
            set
            {
                OnPropertyChanged(ref _vdPortError, value, () => VDPortError);
            }
        }

        public bool UpgradeFromLMCOrFresh
        {
            get
            {
                return _upgradeFromLMCOrFresh;
            }
            set
            {
                OnPropertyChanged(ref _upgradeFromLMCOrFresh, value, () => UpgradeFromLMCOrFresh);
            }
        }

        public bool UpgradeFromWithoutSLSOrFresh
        {
            get
            {
                return _upgradeFromWithoutSLSOrFresh;
            }
            set
            {
                OnPropertyChanged(ref _upgradeFromWithoutSLSOrFresh, value, () => UpgradeFromWithoutSLSOrFresh);
            }
        }

        /// <summary>
        /// Returns Success without validating on a cluster node that is not the last one, or when
        /// configuration is deferred. A validator failure sets ErrorInPage, flags the port or ports
        /// involved, shows the result handler's message and returns Error. Once the ports pass, the
        /// last cluster node also runs the group verification, and its ErrorInPage decides the
        /// result.
        /// </summary>
        Result CheckAndUpdateError()
        {
            if (IsCluster && !IsLastClusterNode)
            {
                return Result.Success;
            }
            if (ConfigureNow == false)
            {
                return Result.Success;
            }

            OperationResult validateResult = Validator.ValidateUserInputs();
            if (validateResult != OperationResult.Success)
            {
                ErrorInPage = true;

                // A failure code not listed below still marks the page in error and shows the
                // message, but flags no port.
                switch (validateResult)
                {
                    case OperationResult.LSPortInvalid:
                    case OperationResult.LSPortInUse:
                        LSPortError = true;
                        break;
                    case OperationResult.VDPortInvalid:
                        VDPortError = true;
                        break;
                    case OperationResult.VDPortInUse:
                        VDPortError = true;
                        break;
                    case OperationResult.WSLPortInvalid:
                        WSLPortError = true;
                        break;
                    case OperationResult.WSLPortInUse:
                        WSLPortError = true;
                        break;
                    // The ports that share a value are flagged, compared through user preferences.
                    // Example: LS 8080, VD 8080 and WSL 9090 match only the second test, so LS and
                    // VD are flagged; three equal values flag all three.
                    case OperationResult.SamePortsValue:
                        if (InstallationEnvironment.UserPrefs.LSPort == InstallationEnvironment.UserPrefs.VDPort && InstallationEnvironment.UserPrefs.LSPort == InstallationEnvironment.UserPrefs.WSLPort)
                        {
                            LSPortError = VDPortError = WSLPortError = true;
                        }
                        else if (InstallationEnvironment.UserPrefs.LSPort == InstallationEnvironment.UserPrefs.VDPort)
                        {
                            LSPortError = VDPortError = true;
                        }
                        else if (InstallationEnvironment.UserPrefs.LSPort == InstallationEnvironment.UserPrefs.WSLPort)
                        {
                            LSPortError = WSLPortError = true;
                        }
                        else if (InstallationEnvironment.UserPrefs.VDPort == InstallationEnvironment.UserPrefs.WSLPort)
                        {
                            VDPortError = WSLPortError = true;
                        }
                        break;
                }
                // The text is taken from the shared result handler, not built from validateResult.
                ErrorOrWarningText = InstallationEnvironment.ResultHandler.Message;
                return Result.Error;
            }

            // The group is verified only after the ports pass. UpdateClusterData resets
            // ErrorInPage first, so the check that follows reflects the verification alone.
            if (IsCluster && IsLastClusterNode)
            {
                UpdateClusterData();
                if (ErrorInPage)
                {
                    return Result.Error;
                }
            }

            return Result.Success;
        }

        public bool IsLastClusterNode
        {
            get
            {
                return BaseDataModel.IsLastNode;
            }
            set
            {
                OnPropertyChanged(() => BaseDataModel.IsLastNode, value, () => IsLastClusterNode);
            }
        }

        /// <summary>
        /// Read live from the environment on each access; the page stores no copy.
        /// </summary>
        public bool IsCluster
        {
            get
            {
                return InstallationEnvironment.FailoverCluster.IsCluster;
            }
        }

        public bool ClusterInstallation
        {
            get
            {
                return _clusterInstallation;
            }
            private set
            {
                OnPropertyChanged(ref _clusterInstallation, value, () => ClusterInstallation);
            }
        }

        public bool NonClusterInstallation
        {
            get
            {
                return _nonClusterInstallation;
            }
            private set
            {
                OnPropertyChanged(ref _nonClusterInstallation, value, () => NonClusterInstallation);
            }
        }

        public ReadOnlyCollection<ClusterGroup> ClusterGroups
        {
            get { return InstallationEnvironment.FailoverCluster.ClusterGroups; }
        }

        public ClusterGroup ClusterGroup
        {
            get
            {
                // Every read logs the current group name when one is set.
                if (BaseDataModel.CurrentGroup != null) Log.TraceInfo("Current group {0}", BaseDataModel.CurrentGroup.Name);

                return BaseDataModel.CurrentGroup;
            }
            set
            {
                OnPropertyChanged(() => BaseDataModel.CurrentGroup, value, () => ClusterGroup);
            }
        }

        public bool ClusterError
        {
            get { return _clusterError; }
            set
            {
                OnPropertyChanged(ref _clusterError, value, () => ClusterError);
            }
        }

        /// <summary>
        /// Resets the cluster error state and re-enables Next. On the last node in the Install or
        /// None modes it then verifies the installation drive against the selected group. On
        /// success the group name is saved to user preferences. On failure the handler's message is
        /// shown, the page is marked in error, and Next is disabled unless the previously saved
        /// group name is "Cluster Group", because a failed check does not update that name.
        /// </summary>
        void UpdateClusterData()
        {
            Log.TraceEntryExit("Entry");

            ClusterError = false;
            ErrorOrWarningText = string.Empty;
            ErrorInPage = false;
            NextButtonEnabled = true;

            if (IsLastClusterNode && (InstallationEnvironment.LaunchMode == LaunchMode.Install || InstallationEnvironment.LaunchMode == LaunchMode.None))
            {
                if (InstallationEnvironment.FailoverCluster.Verify(InstallationEnvironment.UserPrefs.InstallationDrive, ClusterGroup) != OperationResult.Success)
                {
                    Log.TraceInfo("Verification failed");
                    _clusterWarningMessage = InstallationEnvironment.ResultHandler.Message;
                }
                else
                {
                    _clusterWarningMessage = string.Empty;
                    ErrorInPage = false;
                    // IsLastClusterNode is already true in this branch, so the stored name is
                    // always ClusterGroup.Name.
                    InstallationEnvironment.UserPrefs.ClusterGroupName = IsLastClusterNode ? ClusterGroup.Name : string.Empty;
                }

                // The warning field is reassigned on both branches above, so a stale warning from
                // an earlier call cannot carry over.
                if (!string.IsNullOrEmpty(_clusterWarningMessage))
                {
                    ErrorOrWarningText = _clusterWarningMessage;
                    ClusterError = true;
                    ErrorInPage = true;
                    
                    if (InstallationEnvironment.UserPrefs.ClusterGroupName != "Cluster Group")
                    {
                        NextButtonEnabled = false;
                    }
                }
            }
        }

        #region Override methods

        public override Result PageActivate(WizardOperation action)
        {
            // Index 1 is taken as the first page shown, where Back is hidden.
            if (PageIndex == 1)
            {
                BackVisible = false;
            }

            // The returned Result is not used: the call only refreshes the error display, and
            // activation then proceeds through the base class.
            CheckAndUpdateError();
            return base.PageActivate(action);
        }

        public override Result PageValidate(WizardOperation action)
        {
            Result result = Result.Success;
            // Every validation starts with the flags cleared, so stale ones from an earlier
            // attempt do not linger. ErrorOrWarningText is not cleared here.
            ErrorInPage = LSPortError = WSLPortError = VDPortError = false;
            if(action==WizardOperation.NavigatingForwards)
            {
                result = CheckAndUpdateError();
                
                if (IsCluster && !IsLastClusterNode)
                {
                    // A cluster node that is not the last one stores no group name.
                    InstallationEnvironment.UserPrefs.ClusterGroupName = string.Empty;
                }                
                
                // In the None launch mode, a saved group named "Cluster Group" lets forward
                // navigation succeed even when the checks failed.
                if (InstallationEnvironment.LaunchMode == LaunchMode.None && InstallationEnvironment.UserPrefs.ClusterGroupName == "Cluster Group")
                {
                    result = Result.Success;
                }
                return result;
            }
            else if (action == WizardOperation.NavigatingBackwards)
            {
                // Going back clears all of the error display, including the message and the
                // cluster flag. Any other action simply succeeds.
                ErrorInPage = LSPortError = WSLPortError = VDPortError = false;
                ErrorOrWarningText = string.Empty;
                ClusterError = false;
            }
            return Result.Success;
        }
        #endregion
    }
}
