/*
 * Drives the wizard's last page by turning the data model's Result and the launch mode into the
 * completion headline, the user information text, the licensing telemetry text and the states of
 * the Close button and analytics opt-in controls. The constructor computes everything once. It
 * then reruns SetUserInfoMessage whenever ConfigureLater, IsLastNode or ClusterInstallation
 * change, and reruns it together with the telemetry text when Result changes.
 * GetOperationCompleteMessage returns the headline but also sets CloseButtonEnabled, and for a
 * successful upgrade it may run a Configure operation to read existing analytics settings.
 * PageValidate saves the analytics choice, applies it when it was asked for, and can open the web
 * console.
 */
using System.Windows;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Resources;
using Licensing.UI.Common.Utilities;

namespace Licensing.UI.Common.ViewModels
{
    public class FinishPageViewModel : BasePageViewModel
    {
        #region Private Member Varibles

        private bool _launchSLS;
        private bool _bSuccess = true;
        private bool _bFailure;
        /// <summary>
        /// Stays false until Result first changes, so the constructor's own refresh never runs the
        /// upgrade analytics read; once set, nothing in this class clears it again.
        /// </summary>
        private bool _checkCeipInFile;
        private string _operationCompletion = "";
        private string _userInfoMessage = "";
        private string _licensingTelemetryMessage = "";
        private bool _showTelemetryMessage = true;
        private bool _isShown = true;
        private bool _showAnalyicsOption = true;
        /// <summary>
        /// Empty means no choice has been made yet, so the opt-in controls start unselected.
        /// </summary>
        private AnalyticsOptIn _analycticsOptIn = AnalyticsOptIn.Empty;
        private HorizontalAlignment _userInfoAllignment;

        #endregion

        public FinishPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            this.PageTitle = UIPageStrings.FinishPage_PageTitle;
            this.NavigationTitle = UIPageStrings.FinishPage_NavigationTitle;

            this.BackButtonEnabled = false;
            this.BackVisible = false;
            this.CancelVisible = false;
            this.CancelButtonEnabled = false;
            // This writes the field directly, so no change notification is raised, but the call
            // still sets CloseButtonEnabled as a side effect. SetUserInfoMessage right after
            // replaces the headline with the one for the actual Result.
            _operationCompletion = GetOperationCompleteMessage(OperationResult.Success); //set default value to success
            // These first refreshes run before the handlers below are registered, so they use the
            // data model as it is at construction.
            SetUserInfoMessage();
            SetLicensingTelemetryMessage();
            RegisterOnPropertyChangedHandler(() => BaseDataModel.ConfigureLater, SetUserInfoMessage);
            RegisterOnPropertyChangedHandler(() => BaseDataModel.IsLastNode, SetUserInfoMessage);
            RegisterOnPropertyChangedHandler(() => BaseDataModel.ClusterInstallation, SetUserInfoMessage);
            // A new Result also rebuilds the telemetry text and allows the upgrade analytics read,
            // through OnResultChanged.
            RegisterOnPropertyChangedHandler(() => BaseDataModel.Result, OnResultChanged);

            // This is assigned after the initial refresh, so a Center alignment chosen by that
            // first SetUserInfoMessage call is reset to Left here; later refreshes can still
            // switch it to Center.
            UserInfoAllignment = HorizontalAlignment.Left;
        }

        private void OnResultChanged()
        {
            // Set before the refresh so that a successful upgrade reads the existing analytics
            // settings inside GetOperationCompleteMessage.
            _checkCeipInFile = true;
            SetUserInfoMessage();
            SetLicensingTelemetryMessage();
        }

        /// <summary>
        /// Called only from PageValidate, and only when LaunchSLS is ticked and IsShown is true.
        /// </summary>
        private void ExecuteLaunchSLS()
        {
            Utilities.Utilities.LaunchBrowser(WebConsole.SLS);
        }

        #region Binded Public Members

        public bool LaunchSLS
        {
            get
            {
                return _launchSLS;
            }
            set
            {
                OnPropertyChanged(ref _launchSLS, value, () => LaunchSLS);
            }
        }

        public bool Success
        {
            get { return _bSuccess; }
            set
            {
                OnPropertyChanged(ref _bSuccess, value, () => Success);
            }
        }

        public bool Failure
        {
            get { return _bFailure; }
            set
            {
                OnPropertyChanged(ref _bFailure, value, () => Failure);
            }
        }

        public HorizontalAlignment UserInfoAllignment
        {
            get { return _userInfoAllignment; }
            set
            {
                OnPropertyChanged(ref _userInfoAllignment, value, () => UserInfoAllignment);
            }
        }

        /// <summary>
        /// Picks the headline by launch mode and result, and as a side effect decides whether Close
        /// is enabled. For Install and Configure, success enables Close only when configuration is
        /// deferred, and for Install also on a cluster node that is not the last; otherwise Close
        /// stays disabled. Cancel and other results enable Close for Install and Upgrade, while
        /// Remove and Configure leave it unchanged. Any result other than Success and Cancel, such
        /// as NewerVersionInstalled, gets the failure text.
        /// </summary>
        private string GetOperationCompleteMessage(OperationResult result)
        {
            Log.TraceInfo("FinishPage: LaunchMode : {0}, {1}", InstallationEnvironment.LaunchMode.ToString(), result.ToString());
            switch (InstallationEnvironment.LaunchMode)
            {
                case LaunchMode.Install:
                    if (result == OperationResult.Success)
                    {
                        // For example, a successful install with ClusterInstallation true and
                        // IsLastNode false enables Close even though ConfigureLater is false.
                        if (BaseDataModel.ConfigureLater || (BaseDataModel.ClusterInstallation && !BaseDataModel.IsLastNode))
                        {
                            CloseButtonEnabled = true;
                        }
                        else
                        {
                            CloseButtonEnabled = false;
                        }
                        return UIPageStrings.FinishPage_InstallSuccess;
                    }

                    if (result == OperationResult.Cancel)
                    {
                        CloseButtonEnabled = true;
                        return UIPageStrings.FinishPage_InstallCancel;
                    }

                    CloseButtonEnabled = true;
                    return UIPageStrings.FinishPage_InstallFailure;

                case LaunchMode.Upgrade:
                    if (result == OperationResult.Success)
                    {
                        // Only after Result has changed; until then this read is skipped and
                        // ShowAnalyticsOptions keeps its default of true.
                        if (_checkCeipInFile)
                        {
                            // The ReadAnalyticsOnly flag is raised only around this one call, so
                            // the Configure operation only reads existing settings. It is cleared
                            // straight after so later Configure runs behave normally.
                            InstallationEnvironment.UserPrefs.ReadAnalyticsOnly = true;
                            OperationResult ceipReadStatus = InstallationEnvironment.Manager.PerformOperation(LaunchMode.Configure);
                            Log.TraceError("PerformOperation result: {0}", ceipReadStatus);
                            InstallationEnvironment.UserPrefs.ReadAnalyticsOnly = false;
                            // When existing settings are found, Close is enabled and no opt-in
                            // question is shown. Otherwise Close stays disabled until
                            // AnalyticsOptInSelection gets a non-Empty value.
                            if (ceipReadStatus == OperationResult.Success)
                            {
                                CloseButtonEnabled = true;
                                ShowAnalyticsOptions = false; //if we get analytics settings from registry, we need not prompt the user with opt in/out option
                            }
                            else
                            {
                                CloseButtonEnabled = false;
                                ShowAnalyticsOptions = true;
                                //set Empty as default value
                                AnalyticsOptInSelection = AnalyticsOptIn.Empty;
                            }
                        }
                        return UIPageStrings.FinishPage_UpgradeSuccess;
                    }

                    if (result == OperationResult.Cancel)
                    {
                        CloseButtonEnabled = true;
                        return UIPageStrings.FinishPage_UpgradeCancel;
                    }

                    CloseButtonEnabled = true;
                    return UIPageStrings.FinishPage_UpgradeFailure;

                case LaunchMode.Remove:
                    // Removal never shows the telemetry text, and nothing in this class sets
                    // ShowTelemetryMessage back to true.
                    ShowTelemetryMessage = false;
                    if (result == OperationResult.Success)
                    {
                        return UIPageStrings.FinishPage_RemoveSuccess;
                    }

                    if (result == OperationResult.Cancel)
                    {
                        return UIPageStrings.FinishPage_RemoveCancel;
                    }

                    return UIPageStrings.FinishPage_RemoveFailure;

                case LaunchMode.Configure:
                    if (result == OperationResult.Success)
                    {
                        if (BaseDataModel.ConfigureLater)
                        {
                            CloseButtonEnabled = true;
                        }
                        else
                        {
                            CloseButtonEnabled = false;
                        }
                        return UIPageStrings.FinishPage_ConfigureSuccess;
                    }

                    if (result == OperationResult.Cancel)
                    {
                        return UIPageStrings.FinishPage_ConfigureCancel;
                    }

                    return UIPageStrings.FinishPage_ConfigureFailure;

                // Other launch modes fall back to the install texts and leave CloseButtonEnabled
                // untouched.
                default:
                    if (result == OperationResult.Success)
                    {
                        return UIPageStrings.FinishPage_InstallSuccess;
                    }

                    if (result == OperationResult.Cancel)
                    {
                        return UIPageStrings.FinishPage_InstallCancel;
                    }

                    return UIPageStrings.FinishPage_InstallFailure;
            }
        }

        public string OperationCompletion
        {
            get
            {
                return _operationCompletion;
            }

            set
            {
                OnPropertyChanged(ref _operationCompletion, value, () => OperationCompletion);
            }
        }

        public string UserInfoMessage
        {
            get
            {
                return _userInfoMessage;
            }

            set
            {
                OnPropertyChanged(ref _userInfoMessage, value, () => UserInfoMessage);
            }
        }

        public string LicensingTelemetryMessage
        {
            get
            {
                return _licensingTelemetryMessage;
            }

            set
            {
                OnPropertyChanged(ref _licensingTelemetryMessage, value, () => LicensingTelemetryMessage);
            }
        }

        public bool ShowTelemetryMessage
        {
            get
            {
                return _showTelemetryMessage;
            }

            set
            {
                OnPropertyChanged(ref _showTelemetryMessage, value, () => ShowTelemetryMessage);
            }
        }
        
        /// <summary>
        /// Derived from ShowTelemetryMessage on each read; it has no backing field of its own.
        /// </summary>
        public Visibility TelemetryMessageVisibility
        {
            get
            {
                if(ShowTelemetryMessage)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public bool IsShown
        {
            get
            {
                return _isShown;
            }

            set
            {
                OnPropertyChanged(ref _isShown, value, () => IsShown);
            }
        }

        public bool ShowAnalyticsOptions
        {
            get
            {
                return _showAnalyicsOption;
            }

            set
            {
                OnPropertyChanged(ref _showAnalyicsOption, value, () => ShowAnalyticsOptions);
            }
        }

        /// <summary>
        /// Visible only when the user information block is shown and no stored analytics setting
        /// was found. SetUserInfoMessage sets IsShown true only after a successful, non-removal run
        /// that is neither deferred nor on a cluster node that is not the last.
        /// </summary>
        public Visibility AnalyticsVisibility
        {
            get
            {
                if(ShowAnalyticsOptions && IsShown)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        // if CEIP is not present in registry, we will prompt the user to select their choice
        public AnalyticsOptIn AnalyticsOptInSelection
        {
            get
            {
                return _analycticsOptIn;
            }

            set
            {
                OnPropertyChanged(ref _analycticsOptIn, value, () => AnalyticsOptInSelection);
                // A choice enables Close; setting Empty leaves Close as it is.
                if (value != AnalyticsOptIn.Empty)
                    CloseButtonEnabled = true;
            }
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// Validates the selected users decision and launches the SLS url
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public override Result PageValidate(WizardOperation action)
        {
            //if CEIP is not present in Reistry, we have prompted the user. Do Opt-in/out operations
            InstallationEnvironment.UserPrefs.AnalyticsOptInPreference = AnalyticsOptInSelection;
            // The preference above is stored on every validation, Empty included. The Configure
            // call and the browser launch below happen only when the user information block was
            // shown.
            if (IsShown)
            {

                if (ShowAnalyticsOptions)
                {
                    //call opt in/out
                    InstallationEnvironment.UserPrefs.ConfigureAnalyticsOnly = true;
                    // ConfigureAnalyticsOnly is set just before this run so that Configure applies
                    // the analytics choice. The returned status is only logged and does not change
                    // the page result.
                    var status = InstallationEnvironment.Manager.PerformOperation(LaunchMode.Configure);
                    Log.TraceInfo("CEIP Config Update returned {0}", status.ToString());
                }
                if (LaunchSLS)
                {
                        ExecuteLaunchSLS();
                }
            }

            // Navigation goes on through the base validation whatever the Configure status was.
            return base.PageValidate(action);
        }

        #endregion


        /// <summary>
        /// Changes the text only for a successful Result, using install-specific wording in Install
        /// mode. For any other result the previous text, initially empty, stays.
        /// </summary>
        private void SetLicensingTelemetryMessage()
        {
            if (BaseDataModel.Result == OperationResult.Success)
            {
                LicensingTelemetryMessage = UIPageStrings.AnalyticsPage_License_Compliance;
                if (LaunchMode.Install == InstallationEnvironment.LaunchMode)
                {
                    LicensingTelemetryMessage = UIPageStrings.AnalyticsPage_License_Compliance_Install;
                }
            }
        }

        /// <summary>
        /// Recomputes Success, Failure, the headline, IsShown and the user information text from
        /// the data model's Result. Every branch sets IsShown false first. Only a successful
        /// non-removal run that is neither deferred nor on a non-last cluster node turns it back
        /// on, and that is what enables the analytics and web console options.
        /// </summary>
        private void SetUserInfoMessage()
        {
            UserInfo userInfo = InstallationEnvironment.CurrentUser;

            Log.TraceInfo("Updating User info message");

            // Failure is always the opposite of Success, so NewerVersionInstalled and Cancel also
            // count as failures.
            Success = (BaseDataModel.Result == OperationResult.Success);
            Failure = !Success;

            switch (BaseDataModel.Result)
            {
                case OperationResult.Success:
                    Log.TraceInfo("Updating user info message for {0}", OperationResult.Success.ToString());
                    OperationCompletion = GetOperationCompleteMessage(OperationResult.Success);
                    IsShown = false;
                    UserInfoMessage = string.Empty;

                    if (LaunchMode.Remove != InstallationEnvironment.LaunchMode)
                    {
                        // A cluster node that is not the last gets the cluster message even when
                        // ConfigureLater is also set, because this check comes first.
                        if( BaseDataModel.ClusterInstallation && !BaseDataModel.IsLastNode)
                        {
                            UserInfoMessage = UIPageStrings.FinishPage_ClusterConfiguredMessage;

                        }
                        else if (BaseDataModel.ConfigureLater)
                        {
                            UserInfoMessage = UIPageStrings.FinishPage_UnconfiguredMessage;
                        }
                        else
                        {
                            IsShown = true;
                            // In the system account the text names no user. Otherwise
                            // Common_CLMAdminInfo is filled with the current user's name as
                            // argument 0 and domain as argument 1.
                            if (userInfo.IsSystem)
                            {
                                UserInfoMessage = UIPageStrings.Common_CLMAdminInfoInSystemContext;
                            }
                            else
                            {
                                UserInfoMessage = string.Format(UIPageStrings.Common_CLMAdminInfo, userInfo.Name, userInfo.Domain);
                            }
                        }

                    }
                    break;

                case OperationResult.Cancel:
                    Log.TraceInfo("Updating user info message for {0}", OperationResult.Cancel.ToString());
                    OperationCompletion = GetOperationCompleteMessage(OperationResult.Cancel);
                    IsShown = false;
                    UserInfoMessage = string.Empty;
                    break;

                case OperationResult.NewerVersionInstalled:
                    Log.TraceInfo("Updating user info message for {0}", OperationResult.NewerVersionInstalled.ToString());
                    // GetOperationCompleteMessage has no case for this result, so it yields the
                    // launch mode's failure text.
                    OperationCompletion = GetOperationCompleteMessage(OperationResult.NewerVersionInstalled);
                    IsShown = false;
                    UserInfoMessage = string.Empty;
                    break;
                default:
                    IsShown = false;
                    OperationCompletion = GetOperationCompleteMessage(BaseDataModel.Result);
                    // This checks the ResultHandler's result, not the data model's. Only when that
                    // result is neither Success, Cancel nor NewerVersionInstalled is the handler's
                    // message shown, centred; otherwise UserInfoMessage keeps its previous text.
                    if (!((InstallationEnvironment.ResultHandler.Result == OperationResult.Success) || (InstallationEnvironment.ResultHandler.Result == OperationResult.Cancel) || (InstallationEnvironment.ResultHandler.Result == OperationResult.NewerVersionInstalled)))
                    {
                        UserInfoAllignment = HorizontalAlignment.Center;
                        UserInfoMessage = InstallationEnvironment.ResultHandler.Message;
                    }
                    break;
            }
        }
    }
}
