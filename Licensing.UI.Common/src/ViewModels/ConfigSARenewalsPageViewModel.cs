/*
 * Backs the wizard sub-page where the user picks the renewal opt-in choice. The constructor sets
 * the titles and the Next caption from the launch mode. The bound SARenewalCheckOption reaches the
 * shared user preferences only when the page is validated. On activation the page hides Back when
 * it sits at index 1. When the shared data model marks configuration as deferred, the page passes
 * itself by, forward or back depending on the direction of travel.
 */
using Licensing.UI.Common.Resources;
using Licensing.UI.Common.DataModels;
using Licensing.Common;
using Obrotro.MetaInstaller.WizardFramework;

namespace Licensing.UI.Common.ViewModels
{
    internal class ConfigSARenewalsPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Kept so that activation can ask the window view model to step back when the page is
        /// skipped.
        /// </summary>
        MainWindowViewModel WizardWindowViewModel;

        SARenewalOptIn _renewalCheckOption;
        public ConfigSARenewalsPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel, WizardPage parent = null)
            : base(mainWindowViewModel, dataModel, parent)
        {
            WizardWindowViewModel = mainWindowViewModel;
            
            NavigationTitle = UIPageStrings.SARenewalConfig_NavigationTitle;
            PageTitle = UIPageStrings.SARenewalConfig_PageTitle;
            // None leaves NextText at whatever the framework set; any unlisted mode falls back to
            // the install caption.
            switch (InstallationEnvironment.LaunchMode)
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

        public SARenewalOptIn SARenewalCheckOption
        {
            get { return _renewalCheckOption; }
            set
            {
                // The choice stays on the page until PageValidate copies it into user preferences.
                OnPropertyChanged(ref _renewalCheckOption, value, () => _renewalCheckOption);
            }
        }

        public override Result PageValidate(Obrotro.MetaInstaller.WizardFramework.WizardOperation action)
        {
            // Copies the current choice before base validation runs, so the preference holds
            // whatever was selected when the page was validated.
            InstallationEnvironment.UserPrefs.SARenewalOptInPreference = SARenewalCheckOption;
            return base.PageValidate(action);
        }

        public override Result PageActivate(Obrotro.MetaInstaller.WizardFramework.WizardOperation action)
        {
            // Index 1 is treated as the first page shown, so Back is hidden there.
            if (PageIndex == 1)
            {
                BackVisible = false;
            }

            // With configuration deferred the page is never shown. Going forward skips to the next
            // page, and every other action, including initialization, steps back.
            if (BaseDataModel.ConfigureLater == true)
            {
                if (action == WizardOperation.NavigatingForwards)
                {
                    JumpToNextPage();
                }
                else
                {
                    WizardWindowViewModel.PageBackward();
                }
            }

            // Success is returned even when the page has just been skipped.
            return Result.Success;
        }
    }
}
