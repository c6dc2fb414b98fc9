/*
 * Builds the uninstall wizard as a fixed sequence of remove, progress and finish pages that share
 * one BaseDataModel. Whenever CurrentPage changes, the Next command is swapped. On the remove
 * page, Next becomes a command that asks for confirmation before moving forward. On every other
 * page, the wizard's own Next command is put back.
 */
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
    public class UninstallerMainViewModel : MainWindowViewModel
    {
        private readonly BaseDataModel _dataModel;
        private readonly ICommand _uninstallCommand;
        private readonly ICommand _nextWizardCommand;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UninstallerMainViewModel(IUnityContainer container, BaseDataModel dataModel, string shortApplicationNameWithVersion)
            : base(container, shortApplicationNameWithVersion)
        {
            _dataModel = dataModel;
            // Captures the base Next command before any swap, so ChangeNextCommand can restore it
            // after the remove page is left.
            _nextWizardCommand = NextCommand; 
            _uninstallCommand = new SimpleParameterCommand(UninstallCommandExecute);

            RegisterOnPropertyChangedHandler(() => CurrentPage, ChangeNextCommand);
        }

        private void ChangeNextCommand()
        {
            if (CurrentPage is RemovePageViewModel)
            {
                NextCommand = _uninstallCommand;
                return;
            }
            NextCommand = _nextWizardCommand;
        }
        private void UninstallCommandExecute(object obj)
        {
            IDialogHost HostWindow = Container.Resolve<IDialogHost>();
            IMessageDialog dialog = Container.Resolve<IMessageDialog>();

            // PageForward runs only when the user answers yes; declining leaves the wizard on the
            // remove page.
            if (dialog.ShowQuestion(HostWindow,
                new SimpleMessage(new SimpleMessageViewModel(UIPageStrings.RemovePage_PromptText))))
            {
                PageForward();
            }
        }

        /// <summary>
        /// creates the chain of pages to be shown 
        /// </summary>
        protected override IEnumerable<WizardPage> CreatePages()
        {

            // Order matters: ProgressPageViewModel starts the operation as soon as it is
            // activated, so it must come after the confirmation on the remove page.
            return new WizardPage[]
            {
                new RemovePageViewModel(this, _dataModel),
                new ProgressPageViewModel(this, _dataModel),
                new FinishPageViewModel(this, _dataModel)
            };
        }

       /// <summary>
        /// Perform any more initialization prior to starting the UI
        /// </summary>
        public override void Initialize()
        {
            // The base setup runs first, so the pages exist before RefreshPage shows the first
            // one.
            base.Initialize();
            // bring up the first page
            RefreshPage();
        }

    }
}
