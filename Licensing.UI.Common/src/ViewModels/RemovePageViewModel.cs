/*
 * Sets up the first page of the uninstall wizard: it sets the titles, labels Next with the remove
 * text, and hides and disables Back so the page offers no way backward.
 */
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Resources;
using Licensing.Common;

namespace Licensing.UI.Common.ViewModels
{
    public class RemovePageViewModel : BasePageViewModel
    {
        #region Construction

        public RemovePageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel, null)
        {
            NavigationTitle = UIPageStrings.RemovePage_NavigationTitle;
            PageTitle = UIPageStrings.RemovePage_PageTitle;
            NextText = UIPageStrings.RemoveText;
            BackVisible = false;
            BackButtonEnabled = false;
        }
        #endregion
    }
}
