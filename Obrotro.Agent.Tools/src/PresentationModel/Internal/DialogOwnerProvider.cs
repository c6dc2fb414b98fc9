/*
 * Picks a window to own dialogs by looking for the active window of the application, always on the
 * dispatcher thread. The last active window found is cached and returned again while no window is
 * active.
 */
using System;
using System.Windows;

namespace Obrotro.Agent.Tools.PresentationModel.Internal
{
    internal sealed class DialogOwnerProvider : IDialogOwnerProvider
    {
        private Window _curOwner;

        public Window Owner
        {
            get { return GetActiveWindow();}
        }

        private Window GetActiveWindow()
        {
            var application = Application.Current;

            if (application.Dispatcher.CheckAccess())
            {
                // A cached owner that is still active is returned without scanning the window
                // list.
                if (_curOwner != null && _curOwner.IsActive)
                {
                    return _curOwner;
                }

                Window newOwner = null;

                // The loop walks a snapshot array of the application's windows.
                var windows = new Window[application.Windows.Count];
                application.Windows.CopyTo(windows, 0);

                foreach (var window in windows)
                {
                    if (window.IsActive)
                    {
                        newOwner = window;
                        break;
                    }                    
                }

                if (newOwner != null)
                {
                    _curOwner = newOwner;
                }

                // With no active window this returns the previous owner even if it is inactive
                // now, or null if none was ever found.
                return _curOwner;
            }

            // Off the UI thread, the method runs itself again through the dispatcher and blocks
            // until that call returns.
            return application.Dispatcher.Invoke<Window>(GetActiveWindow);
        }
    }
}
