using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Obrotro.Console.CommonControls;
using Licensing.Common;
using Licensing.Common.Resources;
using Licensing.UI.Common.Resources;
using Licensing.UI.Common.Utilities;
using Licensing.UI.Common.ViewModels;

namespace Licensing.UI.Common.Views
{
    /// <summary>
    /// Interaction logic for Specify Installation Location view.
    /// </summary>
    [DataTemplated(typeof(InstallDetailPageViewModel))]
    public partial class InstallDetailPageView : UserControl
    {
        /// <summary>
        /// Create object of SpecifyInstallationLocation view
        /// </summary>
        public InstallDetailPageView()
        {
            Licensing.Common.Log.TraceInfo("Creating FinishPageView");
            InitializeComponent();
        }
        
        /// <summary>
        /// Null when the DataContext is not an InstallDetailPageViewModel; ChangeClick then fails
        /// with a null reference.
        /// </summary>
        public InstallDetailPageViewModel ViewModel
        {
            get { 
                return DataContext as InstallDetailPageViewModel; 
            } 
        }

        /// <summary>
        /// Client Side event that handles the Change Click event and displays the FileDialog Window 
        /// that allows the user to change the installation path.
        /// </summary>
        protected void ChangeClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the current install path so the user starts from the existing
            // choice.
            var folderDialog = new OpenFolderDialog
                                  {
                                      SelectedPath = ViewModel.InstallPath,
                                      Title = LicenseServerApplication.ApplicationName
                                  };

            if (folderDialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                // A path with invalid characters is reported and the previous path kept; a
                // cancelled dialog changes nothing.
                if (!Validator.ValidatePathForInvalidChars(folderDialog.SelectedPath))
                {
                    Utilities.Utilities.ReportError(ErrorStrings.Error_InvalidPath);
                }
                else
                {
                    ViewModel.InstallPath = folderDialog.SelectedPath;
                }
            }
        }
        
    }
}
