using System;
using Obrotro.Console.CommonControls.DialogHost;

namespace Obrotro.Console.CommonControls.Services
{
    /// <summary>
    /// Modal messages and questions over a dialog host. Every member may be called from any thread.
    /// </summary>
    public interface IMessageDialog
    {
        /// <summary>
        /// Shows the content (a view or a text) with Yes and No; true when the user answers Yes.
        /// </summary>
        bool ShowQuestion(IDialogHost host, object content);

        void ShowSuccessMessage(IDialogHost host, string message);

        void ShowSuccessMessage(IDialogHost host, Exception exception);

        void ShowWarning(IDialogHost host, string message);

        void ShowWarning(IDialogHost host, Exception exception);

        void ShowError(IDialogHost host, string message);

        void ShowError(IDialogHost host, Exception exception);
    }
}
