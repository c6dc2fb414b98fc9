/*
 * Runs the installer wizard window by building the page sequence around one shared data model and
 * swapping the Cancel command to suit the current page. On the progress page, Cancel asks the user
 * to confirm and then marks the run as cancelled in both the data model and the global result
 * handler. On every other page the wizard's own cancel command is used. The swap is driven by
 * changes to CurrentPage.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Common.Controls;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.UI.Common.DataModels;
using Unity;

namespace Licensing.UI.Common.ViewModels
{
    public class InstallerMainViewModel : MainWindowViewModel
    {
        #region Constructor and Member Variables

        private readonly BaseDataModel _dataModel;
        private readonly ICommand _cancelInstallCommnd;
        private readonly ICommand _cancelWizardCommand;
        private bool _cancelInstallCommandCanExecute;

        /// <summary>
        /// Constructs an instance of the License manager application. 
        /// </summary>
        /// <param name="container">The container to use for dependency injection</param>
        /// <param name="dataModel">data model object to be used in the Pages</param>
        /// <param name="shortApplicationNameWithVersion">The version dependent application name used to create
        /// the mutex</param>
        public InstallerMainViewModel(IUnityContainer container, BaseDataModel dataModel, string shortApplicationNameWithVersion)
            : base(container, shortApplicationNameWithVersion)
        {
            _dataModel = dataModel;
            // Keeps the base class's cancel command so it can be restored after leaving the
            // progress page.
            _cancelWizardCommand = CancelCommand;
            // A configuration run (Configure) can never be cancelled from the progress page.
            _cancelInstallCommandCanExecute = (LaunchMode.Configure != InstallationEnvironment.LaunchMode);
            _cancelInstallCommnd = new SimpleParameterCommand(CancelInstallCommandExecute, CancelInstallCommandCanExecute);
            // Until CurrentPage first changes, the base cancel command stays in place.
            RegisterOnPropertyChangedHandler(() => CurrentPage, ChangeCancelCommand);
        }

        #endregion

        private void ChangeCancelCommand()
        {
            if (CurrentPage is ProgressPageViewModel)
            {
                CancelCommand = _cancelInstallCommnd;
            }
            else
            {
                CancelCommand = _cancelWizardCommand;
            }
        }

        private bool CancelInstallCommandCanExecute(object obj)
        {
            return _cancelInstallCommandCanExecute;
        }

        private void CancelInstallCommandExecute(object obj)
        {
            var owner = Container.Resolve<IDialogHost>();
            var messageDialog = Container.Resolve<IMessageDialog>();
            if (messageDialog.ShowQuestion(owner, new SimpleMessage(new SimpleMessageViewModel(Resources.UIPageStrings.Warning_InstallInProgress))))
            {
                // Setting Result triggers the finish page's OnResultChanged handler, which
                // rebuilds its messages for a cancelled run.
                _dataModel.Result = OperationResult.Cancel;
                //set this to cancelled, especially in the case of crashes, the progress page
                //apears to be successful even when there is a cancelation.
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.Cancel);
                // After one confirmed cancel the command reports that it can no longer run; if the
                // user declines, nothing changes.
                _cancelInstallCommandCanExecute = false;
            }
        }

        protected override IEnumerable<WizardPage> CreatePages()
        {
            Log.TraceInfo("Creating pages");
            // The list order is the page order: agreement, install details, configuration step
            // with its two child pages, progress, then finish. Every page gets the same data
            // model, so choices made early are seen by later pages.
            var pages = new List<WizardPage>
            {
                new EulaPageViewModel(this,_dataModel),
                new InstallDetailPageViewModel(this, _dataModel)
            };

            WizardPage configStepPage = new ConfigurationStepPageViewModel(this, _dataModel);
            WizardPage configurationPage = new ConfigurationPageViewModel(this, _dataModel, configStepPage);
            WizardPage configSAPage = new ConfigSARenewalsPageViewModel(this, _dataModel, configStepPage);

            pages.Add(configStepPage);
            pages.Add(configurationPage);
            pages.Add(configSAPage);
            // The configuration and renewals pages are in the main list and are also registered as
            // children of the step page, which is passed to their constructors as well.
            configStepPage.AddChildPage(configurationPage);
            configStepPage.AddChildPage(configSAPage);

            pages.Add(new ProgressPageViewModel(this, _dataModel));
            pages.Add(new FinishPageViewModel(this, _dataModel));
            return pages;
        }

        public override void Initialize()
        {
            base.Initialize();
            // RefreshPage follows base.Initialize so it works on the state the base has just set
            // up.
            RefreshPage();
        }
    }
}
