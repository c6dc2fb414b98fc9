using System;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.UI.Common.Resources;

namespace Licensing.UI.Common
{
    /// <summary>
    /// Base of the License Server programs (installer and configuration tool): each runs its own
    /// operation and supplies the wizard that LicenseServerWpfApplication shows.
    /// </summary>
    public abstract class LicenseServerApplication
    {
        /// <summary>
        /// Product name shown as the caption of dialogs and error reports.
        /// </summary>
        public static string ApplicationName
        {
            get { return UIPageStrings.ApplicationName; }
        }

        /// <summary>
        /// Runs the program; the result is its exit code.
        /// </summary>
        public abstract OperationResult Run();

        /// <summary>
        /// Creates the wizard for the current launch mode, or null when the mode has none.
        /// </summary>
        public abstract MainWindowViewModel CreateWizardModel();

        /// <summary>
        /// Receives the handle of the wizard window.
        /// </summary>
        public abstract void SetWindowPtr(IntPtr windowHandle);
    }
}
