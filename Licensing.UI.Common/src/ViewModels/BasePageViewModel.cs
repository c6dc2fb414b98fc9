/*
 * Gives every wizard page typed access to the shared data model by casting the framework's
 * DataModel to BaseDataModel. The cast yields null for any other type.
 */
namespace Licensing.UI.Common.ViewModels {
    using Licensing.UI.Common.DataModels;

    using Obrotro.MetaInstaller.WizardFramework;

    public class BasePageViewModel: WizardPage
    {
        public  BasePageViewModel( MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel, WizardPage parent = null) : base(mainWindowViewModel, dataModel, parent)
        {

        }

        public BaseDataModel BaseDataModel
        {
            get
            {
                return DataModel as BaseDataModel;
            }
       }
    }
}
