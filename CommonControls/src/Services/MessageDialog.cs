/*
 * Implements IMessageDialog by sending each call to one dispatcher. The public methods wrap the
 * work in a closure, and Invoke runs it synchronously through that dispatcher. The closure shows
 * either a QuestionDialog or a standard message box. The exception overloads fall back to their
 * string forms, so the user sees only the exception's Message text.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Obrotro.Console.CommonControls.DialogHost;

namespace Obrotro.Console.CommonControls.Services
{
    /// <summary>
    /// Shows the messages on the UI dispatcher, titled with the application name. A call from another thread
    /// waits until the user has closed the dialog.
    /// </summary>
    internal sealed class MessageDialog : IMessageDialog
    {
        /// <summary>
        /// All dialogs run on this dispatcher's thread, which is also where host.Owner is read, as
        /// IDialogHost requires.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly string _applicationName;

        public MessageDialog(Dispatcher dispatcher, string applicationName)
        {
            _dispatcher = dispatcher;
            _applicationName = applicationName;
        }

        public bool ShowQuestion(IDialogHost host, object content)
        {
            return Invoke(() => QuestionDialog.Show(host.Owner, _applicationName, content));
        }

        public void ShowSuccessMessage(IDialogHost host, string message)
        {
            Invoke(() => Show(host, message, MessageBoxImage.Information));
        }

        public void ShowSuccessMessage(IDialogHost host, Exception exception)
        {
            // A null exception throws here, before anything is dispatched.
            ShowSuccessMessage(host, exception.Message);
        }

        public void ShowWarning(IDialogHost host, string message)
        {
            Invoke(() => Show(host, message, MessageBoxImage.Warning));
        }

        public void ShowWarning(IDialogHost host, Exception exception)
        {
            ShowWarning(host, exception.Message);
        }

        public void ShowError(IDialogHost host, string message)
        {
            Invoke(() => Show(host, message, MessageBoxImage.Error));
        }

        public void ShowError(IDialogHost host, Exception exception)
        {
            ShowError(host, exception.Message);
        }

        private T Invoke<T>(Func<T> show)
        {
            // On the dispatcher's own thread Invoke runs the call at once.
            return _dispatcher.Invoke(show);
        }

        /// <summary>
        /// The owner is picked at call time on the UI thread. With no visible owner the box stands
        /// alone; otherwise it is modal to that window. The box has only OK, and callers discard
        /// the result.
        /// </summary>
        private MessageBoxResult Show(IDialogHost host, string message, MessageBoxImage image)
        {
            Window owner = host.Owner;
            return owner == null
                ? MessageBox.Show(message, _applicationName, MessageBoxButton.OK, image)
                : MessageBox.Show(owner, message, _applicationName, MessageBoxButton.OK, image);
        }
    }
}
