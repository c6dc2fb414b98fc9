/*
 * Abstract base for wizard page data; it gets property-change notification from BaseViewModel.
 */
using Obrotro.MetaInstaller.UI.Common.ViewModels;

namespace Obrotro.MetaInstaller.WizardFramework
{
    public abstract class DataModel : BaseViewModel
    {
        protected DataModel()
            : base()
        {
        }
    }
}
