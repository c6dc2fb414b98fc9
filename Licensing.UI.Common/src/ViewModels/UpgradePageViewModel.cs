/*
 * Sets up the page shown before the upgrade starts, setting its titles and labelling Next with the
 * upgrade text; other button states are left to BasePageViewModel.
 */
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Resources;
using Licensing.Common;

namespace Licensing.UI.Common.ViewModels
{
    public class UpgradePageViewModel : BasePageViewModel
    {
        #region Construction

        public UpgradePageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel, null)
        {
            NavigationTitle = UIPageStrings.UpgradePage_NavigationTitle;
            PageTitle = UIPageStrings.UpgradePage_PageTitle;
            NextText = UIPageStrings.UpgradeText;
        }
        #endregion
    }
}
