/*
 * Defines a heading page that groups the configuration subpages in the wizard's navigation but is
 * never shown itself. On activation it passes control to the next page when moving forward or
 * starting up, or back to the previous page when moving backward, and it clears its current and
 * completed marks.
 */
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Resources;
using Obrotro.MetaInstaller.WizardFramework;

namespace Licensing.UI.Common.ViewModels
{
    public class ConfigurationStepPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Kept so that backward activation can ask the window view model to step back past this
        /// page.
        /// </summary>
        MainWindowViewModel WizardWindowViewModel;
        public ConfigurationStepPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            WizardWindowViewModel = mainWindowViewModel;
            NavigationTitle = UIPageStrings.ConfigurationStepPage_NavigationTitle;
        }

        public override Result PageActivate(Obrotro.MetaInstaller.WizardFramework.WizardOperation action)
        {
            // Moving forward and starting the wizard both skip on to the first child page.
            if (action == Obrotro.MetaInstaller.WizardFramework.WizardOperation.NavigatingForwards || action == Obrotro.MetaInstaller.WizardFramework.WizardOperation.InitializingWizard)
            {
                JumpToNextPage();
                IsCurrentPage = false;
            }
            else if (action == Obrotro.MetaInstaller.WizardFramework.WizardOperation.NavigatingBackwards)
            {
                WizardWindowViewModel.PageBackward();
                IsCurrentPage = false;
            }
            // Completion is cleared on every activation and every validation, whatever the
            // direction, so this page is never marked completed.
            IsCompletedPage = false;
            return Result.Success;
        }

        public override Result PageValidate(Obrotro.MetaInstaller.WizardFramework.WizardOperation action)
        {
            IsCompletedPage = false;
            return base.PageValidate(action);
        }
    }


}
