using System.Windows;

namespace Obrotro.Console.CommonControls.DialogHost
{
    /// <summary>
    /// Shows dialogs over the given window or, when none is given, over the application's main window.
    /// </summary>
    public class DefaultDialogHost : IDialogHost
    {
        private readonly Window _owner;

        public DefaultDialogHost(Window owner)
        {
            _owner = owner;
        }

        /// <inheritdoc/>
        public Window Owner
        {
            get
            {
                Window owner = _owner ?? (Application.Current != null ? Application.Current.MainWindow : null);
                // A window that is not shown yet (or any more) cannot own a dialog.
                return owner != null && owner.IsVisible ? owner : null;
            }
        }
    }
}
