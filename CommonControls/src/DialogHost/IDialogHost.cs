using System.Windows;

namespace Obrotro.Console.CommonControls.DialogHost
{
    /// <summary>
    /// The window that dialogs are shown over.
    /// </summary>
    public interface IDialogHost
    {
        /// <summary>
        /// The owner window of the dialogs, or null to show them on their own. Read on the UI thread.
        /// </summary>
        Window Owner { get; }
    }
}
