/*
 * Backs the install location page by exposing the data model's install path and cluster choice,
 * running the install location check through Validator, and raising cluster warnings. Errors and
 * warnings share the same three properties: ErrorInPage, InstallLocationError and
 * ErrorOrWarningText. Each activation clears them, validates, then runs CheckWarning, so on a
 * cluster the warning check's outcome overwrites what validation wrote. CheckWarning also reruns
 * whenever the install path or ClusterInstallation changes, and only forward navigation is held
 * back by a failed validation.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.Common.Resources;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Resources;
using Licensing.UI.Common.Utilities;

namespace Licensing.UI.Common.ViewModels
{
    public class InstallDetailPageViewModel : BasePageViewModel
    {
        #region Constructor and Member Variables

        private bool _installLocationError;
        private bool _errorInPage;
        private string _errorOrWarningText = string.Empty;
        /// <summary>
        /// The folder two levels above the roaming application data folder; for
        /// C:\Users\X\AppData\Roaming this is C:\Users\X.
        /// </summary>
        private readonly string _usersDirectory = Directory.GetParent(Directory.GetParent(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)).FullName).FullName;

        public InstallDetailPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            PageTitle = UIPageStrings.InstallDetailPage_PageTitle;
            NavigationTitle = UIPageStrings.InstallDetailPage_NavigationTitle;

            RegisterOnPropertyChangedHandler(() => BaseDataModel.InstallPath, CheckWarning);
            // Together these keep the cluster warning current as the user edits the path or
            // changes the cluster installation choice.
            RegisterOnPropertyChangedHandler(() => ClusterInstallation, CheckWarning);

            InstallLocationError = false;
            ErrorOrWarningText = string.Empty;
            ErrorInPage = false;
        }

        #endregion

        #region Binded Members

        public string InstallPath
        {
            get
            {
                return BaseDataModel.InstallPath;
            }
            set
            {
                // A path that contains the user profile folder anywhere is ignored, and the model
                // keeps its previous path. The test is a case-sensitive substring match, and value
                // must not be null.
                if (!value.Contains(_usersDirectory))
                {
                    OnPropertyChanged(() => BaseDataModel.InstallPath, value, () => InstallPath);
                }
            }
        }

        public bool IsCluster
        {
            get
            {
                return InstallationEnvironment.FailoverCluster.IsCluster;
            }
        }

        public bool ClusterInstallation
        {
            get
            {
                return BaseDataModel.ClusterInstallation;
            }

            set
            {
                OnPropertyChanged(() => BaseDataModel.ClusterInstallation, value, () => ClusterInstallation);
            }
        }


        public bool InstallLocationError
        {
            get { return _installLocationError; }
            set
            {
                OnPropertyChanged(ref _installLocationError, value, () => InstallLocationError);
            }
        }

        public string ErrorOrWarningText
        {
            get { return _errorOrWarningText; }
            set
            {
                OnPropertyChanged(ref _errorOrWarningText, value, () => ErrorOrWarningText);
            }
        }

        #endregion

        #region Private Methods

        private bool ValidatePageInputs()
        {


                // On failure, the ResultHandler's current message becomes the page text.
                if (Validator.ValidateInstallLocation() != OperationResult.Success)
                {
                    ErrorInPage = true;
                    InstallLocationError = true;
                    ErrorOrWarningText = InstallationEnvironment.ResultHandler.Message;
                    return false;
                }


            return true;
        }

        #endregion

        #region Private Members
        public bool ErrorInPage
        {
            get
            {
                return _errorInPage;
            }
            set
            {
                OnPropertyChanged(ref _errorInPage, value, () => ErrorInPage);
            }
        }
        #endregion

        #region Overriden Methods

        public override Result PageActivate(WizardOperation action)
        {
            InstallLocationError = false;
            ErrorInPage = false;
            ErrorOrWarningText = string.Empty;
            // The result is ignored here; activation only displays the error, and PageValidate
            // checks again.
            ValidatePageInputs();
            CheckWarning();
            return base.PageActivate(action);
        }

        public override Result PageValidate(WizardOperation action)
        {
            // Going back is never held back; RetryOperation keeps the user on the page until the
            // location validates.
            if (action == WizardOperation.NavigatingForwards && !ValidatePageInputs())
            {
                return Result.RetryOperation;
            }

            // Returns Success directly rather than through the base implementation.
            return Result.Success;
        }

        #endregion

        public void CheckWarning()
        {
            // Passes the stored path through the InstallPath setter, which drops it if it lies
            // under the user profile folder.
            InstallPath = BaseDataModel.InstallPath;
            // Off a cluster nothing below runs, so any earlier error or warning text is left as it
            // is.
            if (IsCluster)
            {
                // Each mismatch gives a warning: a shared drive without cluster installation, or a
                // cluster installation on a drive that is not shared. Both are judged by
                // UserPrefs.InstallationDrive, not by the path text.
                if (!ClusterInstallation && InstallationEnvironment.FailoverCluster.IsSharedDrive(InstallationEnvironment.UserPrefs.InstallationDrive))
                {
                    //Warning since the installer cannot determine the if the user trying to install on the cluster
                    ErrorOrWarningText = ErrorStrings.Warning_SharedDriveNonCluster;
                    ErrorInPage = true;
                    InstallLocationError = true;
                }
                else if (ClusterInstallation && !InstallationEnvironment.FailoverCluster.IsSharedDrive(InstallationEnvironment.UserPrefs.InstallationDrive))
                {
                    ErrorOrWarningText = ErrorStrings.Warning_NonSharedDrive;
                    ErrorInPage = true;
                    InstallLocationError = true;
                }
                else
                {
                    ErrorOrWarningText = string.Empty;
                    ErrorInPage = false;
                    InstallLocationError = false;
                }
            }
        }
    }
}
