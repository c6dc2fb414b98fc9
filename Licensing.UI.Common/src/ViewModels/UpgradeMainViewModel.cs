using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Common.Controls;
using Obrotro.MetaInstaller.WizardFramework;
using Unity;
using Licensing.Common;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Resources;

namespace Licensing.UI.Common.ViewModels
{
    /// <summary>
    /// Main View Model for the Wizard.
    /// This represents the run-time configuration for this application
    /// </summary>
    public class UpgradeMainViewModel : MainWindowViewModel
    {
        private readonly BaseDataModel _dataModel;
        private readonly ICommand _cancelUpgradeCommnd;
        /// <summary>
        /// The framework's default Cancel command is kept so it can be put back on every page
        /// except the progress page.
        /// </summary>
        private readonly ICommand _cancelWizardCommand;
        private bool _cancelUpgradeCommandCanExecute;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpgradeMainViewModel(IUnityContainer container, BaseDataModel dataModel, string shortApplicationNameWithVersion)
            : base(container, shortApplicationNameWithVersion)
        {
            _dataModel = dataModel;
            _cancelWizardCommand = CancelCommand;
            // In Configure mode the cancel-upgrade command can never run, so Cancel on the
            // progress page stays unavailable.
            _cancelUpgradeCommandCanExecute = (InstallationEnvironment.LaunchMode == LaunchMode.Configure ? false : true);
            _cancelUpgradeCommnd = new SimpleParameterCommand(CancelUpgradeCommandExecute, CancelUpgradeCommandCanExecute);

            // Cancel is chosen again on every page change, so only the progress page asks before
            // cancelling.
            RegisterOnPropertyChangedHandler(()=> CurrentPage, ChangeCancelCommand);
        }

        /// <summary>
        /// creates the chain of pages to be shown 
        /// </summary>
        protected override IEnumerable<WizardPage> CreatePages()
        {
            List<WizardPage> pages = new List<WizardPage>();

            // The configuration and renewal pages are all skipped only when upgrading from LAC_WITH_SLS
            // with the renewal option already configured on a non-cluster install.
            if (InstallationEnvironment.UpgradeFrom != UpgradeFrom.LAC_WITH_SLS || !InstallationEnvironment.SARenewalOptionConfigured || (InstallationEnvironment.UserPrefs.IsClusterInstallation == true))
            {
                WizardPage configurationStepPage = null;

                // The configuration pages are shown for upgrades not from LAC_WITH_SLS, and for any cluster
                // installation.
                if(InstallationEnvironment.UpgradeFrom != UpgradeFrom.LAC_WITH_SLS || InstallationEnvironment.UserPrefs.IsClusterInstallation == true)
                {
                    //configuration of license server
                    configurationStepPage = new ConfigurationStepPageViewModel(this, _dataModel);
                    pages.Add(configurationStepPage);

                    WizardPage configurationPage = new ConfigurationPageViewModel(this, _dataModel, configurationStepPage);
                    pages.Add(configurationPage);
                    // The configuration page is attached as a child of the step page that comes
                    // before it.
                    configurationStepPage.AddChildPage(configurationPage);
                }

                // The renewal page is shown unless this is a LAC_WITH_SLS upgrade with renewal already
                // configured. On a LAC_WITH_SLS non-cluster upgrade configurationStepPage is null, so the renewal
                // page has no parent.
                if (InstallationEnvironment.UpgradeFrom != UpgradeFrom.LAC_WITH_SLS || !InstallationEnvironment.SARenewalOptionConfigured)
                {
                    WizardPage sarenewalsPage = new ConfigSARenewalsPageViewModel(this, _dataModel, configurationStepPage);
                    pages.Add(sarenewalsPage);
                    if (configurationStepPage != null)
                    {
                        configurationStepPage.AddChildPage(sarenewalsPage);
                    }
                }
            }

            // These three pages always come last. The operation starts when the progress page is
            // activated.
            pages.Add(new UpgradePageViewModel(this, _dataModel));
            pages.Add(new ProgressPageViewModel(this, _dataModel));
            pages.Add(new FinishPageViewModel(this, _dataModel));

            return pages;
        }
        private void ChangeCancelCommand()
        {
            if (CurrentPage is ProgressPageViewModel)
            {
                CancelCommand = _cancelUpgradeCommnd;
                return;
            }
            CancelCommand = _cancelWizardCommand;
        }
        private bool CancelUpgradeCommandCanExecute(object obj)
        {
            return _cancelUpgradeCommandCanExecute;
        }

        private void CancelUpgradeCommandExecute(object obj)
        {
            IDialogHost HostWindow = Container.Resolve<IDialogHost>();
            IMessageDialog dialog = Container.Resolve<IMessageDialog>();

            if (dialog.ShowQuestion(HostWindow,
                new SimpleMessage(new SimpleMessageViewModel(UIPageStrings.Warning_InstallInProgress))))
            {
                // Setting Result makes the progress page raise the manager's cancel flag. The
                // result handler is told as well.
                _dataModel.Result = OperationResult.Cancel;
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.Cancel);
                // After a confirmed cancel the command reports that it cannot run, so the user
                // cannot cancel a second time.
                _cancelUpgradeCommandCanExecute = false;
            }
        }

        /// <summary>
        /// Perform any more initialization prior to starting the UI
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // bring up the first page
            RefreshPage();
        }

    }
}
