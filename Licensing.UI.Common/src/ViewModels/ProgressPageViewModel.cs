/*
 * Runs the operation chosen by InstallationEnvironment.LaunchMode and reports its progress.
 * Activating the page starts a BackgroundWorker whose DoWork calls the manager's PerformOperation
 * and stores the returned result in BaseDataModel.Result. Progress events from the manager update
 * OpProgress and CurrentState. When BaseDataModel.Result becomes Cancel, HandleCancel sets the
 * manager's CancelOperation flag. When the worker finishes, the wizard moves to the next page.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Resources;

namespace Licensing.UI.Common.ViewModels
{
    public class ProgressPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Backing field for OpProgress; it holds the last OverallPercentage reported, and is 0
        /// until the first progress event.
        /// </summary>
        private int operationProgress;

        #region Properties
        public int OpProgress
        {
            get { return operationProgress; }
            set { OnPropertyChanged(ref operationProgress, value, () => OpProgress); }
        }

        /// <summary>
        /// Starts empty, so no status text shows before the first progress event picks a string.
        /// </summary>
        private string _currentState = "";
        public string CurrentState
        {
            get { return _currentState; }
            set { OnPropertyChanged(ref _currentState, value, () => CurrentState); }
        }
        #endregion

        #region Construction

        public ProgressPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel, null)
        {
            PageTitle = UIPageStrings.ProgressPage_PageTitle;
            NavigationTitle = UIPageStrings.ProgressPage_NavigationTitle;

            // Both navigation buttons stay off while the operation runs; the page leaves only
            // through JumpToNextPage once the worker completes.
            NextButtonEnabled = false;
            BackButtonEnabled = false;

            // Remove and Configure also disable Cancel from the start; other modes keep Cancel
            // until a Configuring progress event turns it off.
            switch (InstallationEnvironment.LaunchMode)
            {
                case LaunchMode.Install:
                    NextText = UIPageStrings.InstallText;
                    break;
                case LaunchMode.Upgrade:
                    NextText = UIPageStrings.UpgradeText;
                    break;
                case LaunchMode.Remove:
                    NextText = UIPageStrings.RemoveText;
                    CancelButtonEnabled = false;
                    break;
                case LaunchMode.Configure:
                    NextText = UIPageStrings.ConfigureText;
                    CancelButtonEnabled = false;
                    break;
                default:
                    NextText = UIPageStrings.InstallText;
                    break;
            }
            // HandleCancel runs when BaseDataModel.Result changes, so a Cancel written there by
            // another view model reaches the running operation.
            RegisterOnPropertyChangedHandler(() => BaseDataModel.Result, HandleCancel);
        }

        private void HandleCancel()
        {
            // Any other result, including the one PerformOperation writes at the end, is ignored.
            if (BaseDataModel.Result == OperationResult.Cancel)
            {
                Log.TraceInfo("Cancel triggered");
                InstallationEnvironment.Manager.CancelOperation = true;
            }
        }
        #endregion

        #region Base class overrides

        public override Result PageActivate(WizardOperation action)
        {
            if (InstallationEnvironment.LaunchMode == LaunchMode.Remove)
                BackVisible = false;

            // A new worker is created on each activation, so PageActivate returns while the
            // operation is still running.
            BackgroundWorker performOpWorker = new BackgroundWorker();
            performOpWorker.DoWork += PerformOperation;
            performOpWorker.RunWorkerCompleted += OperationComplete;
            
            performOpWorker.RunWorkerAsync();

            return base.PageActivate(action);
        }

        void PerformOperation(object sender, DoWorkEventArgs e)
        {
            // The handler is attached on the worker's thread just before the call, so events
            // raised during PerformOperation reach this page.
            InstallationEnvironment.Manager.OperationProgress += OperationInstallationProgress;
            Log.TraceInfo("Going to perform operation {0}", InstallationEnvironment.LaunchMode.ToString());
            OperationResult opResult = InstallationEnvironment.Manager.PerformOperation(InstallationEnvironment.LaunchMode);

            BaseDataModel.Result = opResult;
        }

        void OperationInstallationProgress(object sender, ProgressEventArgs e)
        {
            if (e.CurrentState == InstallationState.Configuring)
            {
                CancelButtonEnabled = false;
            }

            // Example: an event with Configuring and OverallPercentage 60 disables Cancel, sets
            // OpProgress to 60 and shows Progress_Configuring.
            OpProgress = e.OverallPercentage;
            switch (e.CurrentState)
            {
                case InstallationState.Configuring:
                    CurrentState = UIPageStrings.Progress_Configuring;
                    break;
                case InstallationState.Completed:
                    CurrentState = UIPageStrings.Progress_Completed;
                    break;
                // Any other state is described by launch mode; Configure, for example, falls
                // through to Progress_Applying.
                default:
                    switch (InstallationEnvironment.LaunchMode)
                    {
                        case LaunchMode.Install:
                            CurrentState = UIPageStrings.Progress_Installing;
                            break;
                        case LaunchMode.Remove:
                            CurrentState = UIPageStrings.Progress_Removing;
                            break;
                        case LaunchMode.Upgrade:
                            CurrentState = UIPageStrings.Progress_Upgrading;
                            break;
                        default:
                            CurrentState = UIPageStrings.Progress_Applying;
                            break;
                    }
                    break;
            }
        }

        void OperationComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // An operation that threw set no result, so the failure is recorded here.
            if (e.Error != null)
                BaseDataModel.Result = OperationResult.Exception;
            // Runs after DoWork has ended, whether it returned or threw.
            JumpToNextPage();
        }
        #endregion
    }
}
