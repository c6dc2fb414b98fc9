/*
 * The Window counterpart of ViewControl. It can also show itself and forwards window lifetime
 * events to its view model. When ShowAsModalDialog is set, Invoke shows the window modally, owned
 * by the active window from the dialog owner provider. Otherwise Invoke shows it modelessly.
 * ShowingAsModalDialog is true only while the modal loop runs. Closing, closed, activation and
 * deactivation reach any data context that implements the matching notification interface. After
 * the window closes, the binding adapters are detached.
 */
using Obrotro.Agent.Tools.PresentationModel.ViewModel;
using Unity;
using System;
using System.Windows;
using System.ComponentModel;

namespace Obrotro.Agent.Tools.PresentationModel.View
{
    // ReSharper disable RedundantExtendsListEntry
    public class ViewWindow : Window, IViewModelTypeInfo, IViewWindow, IViewDialog, ISyncInvoker, IHaveContainer
    // ReSharper restore RedundantExtendsListEntry
    {
        /* DependencyProperties */
        public static readonly DependencyProperty ViewModelTypeProperty = ViewControl.ViewModelTypeProperty.AddOwner(typeof (ViewWindow));

        /// <summary>
        /// AddOwner shares the property, and its empty default, with ViewControl instead of
        /// registering a new one.
        /// </summary>
        public static readonly DependencyProperty ViewModelUnityNameProperty = ViewControl.ViewModelUnityNameProperty.AddOwner(typeof (ViewWindow));

        /// <summary>
        /// The coerce callback runs on every set and throws while the window is visible, so the
        /// mode can only change before the window is shown.
        /// </summary>
        public static readonly DependencyProperty ShowAsModalDialogProperty = DependencyProperty.Register(
            "ShowAsModalDialog", typeof(bool), typeof (ViewWindow),
            new UIPropertyMetadata(false, null, ShowAsModalDialogCoerceValue));

        public static readonly DependencyPropertyKey ShowingAsModalDialogPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "ShowingAsModalDialog", typeof(bool), typeof(ViewWindow), new UIPropertyMetadata(false));

        /// <summary>
        /// The public read-only property, while the key above allows setting it.
        /// </summary>
        public static readonly DependencyProperty ShowingAsModalDialogProperty =
            ShowingAsModalDialogPropertyKey.DependencyProperty;

        public ViewWindow()
        {
            ViewViewModelConnector = new ViewViewModelConnector(this);
        }

        [Dependency]
        public IUnityContainer Container
        {
            get { return ViewViewModelConnector.Container; }
            set { ViewViewModelConnector.Container = value; }
        }

        [InjectionMethod]
        // ReSharper disable RedundantNameQualifier
        public void InitializeView()
        // ReSharper restore RedundantNameQualifier
        {
            ViewViewModelConnector.InitializeView();
            OnViewInitialized();
        }

        public Type ViewModelType
        {
            get { return (Type) GetValue(ViewModelTypeProperty); }
            set { SetValue(ViewModelTypeProperty, value); }
        }

        public string ViewModelUnityName
        {
            get { return (string) GetValue(ViewModelUnityNameProperty); }
            set { SetValue(ViewModelUnityNameProperty, value); }
        }

        public bool ShowAsModalDialog
        {
            get { return (bool) GetValue(ShowAsModalDialogProperty); }
            set { SetValue(ShowAsModalDialogProperty, value); }
        }

        public bool ShowingAsModalDialog
        {
            get { return (bool) GetValue(ShowingAsModalDialogProperty); }
            private set { SetValue(ShowingAsModalDialogPropertyKey, value); }
        }

        // ReSharper disable RedundantNameQualifier
        public bool? Invoke()
        // ReSharper restore RedundantNameQualifier
        {
            if (ShowAsModalDialog)
            {
                try
                {
                    var dialogOwnerProvider = Container.Resolve<IDialogOwnerProvider>();
                    // An owner set before Invoke is kept. A null owner from the provider leaves
                    // the window without an owner.
                    if (Owner == null && dialogOwnerProvider.Owner != null)
                    {
                        Owner = dialogOwnerProvider.Owner;
                    }

                    // Set before ShowDialog, which blocks until the window closes. The finally
                    // block clears the flag even if ShowDialog throws.
                    ShowingAsModalDialog = true;
                    ShowDialog();
                }
                finally
                {
                    ShowingAsModalDialog = false;
                }

                // Read after the modal loop ends, so it reflects what the view or view model set
                // before closing.
                return DialogResult;
            }
            
            // Show returns at once, so there is no result yet and the method gives null.
            Show();
            return null;
        }

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #region IViewDialog

        /// <summary>
        /// Lets a view model close the dialog through IViewDialog. WPF throws
        /// InvalidOperationException when DialogResult is set on a window not shown with
        /// ShowDialog.
        /// </summary>
        bool? IViewDialog.DialogResult
        {
            get { return DialogResult; }
            set { DialogResult = value; }
        }

        #endregion //IViewDialog

        protected virtual void OnViewInitialized()
        {
            ViewViewModelConnector.OnViewInitialized();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The base call runs Closing handlers first. The view model's answer then overwrites
            // any Cancel they set: CanClose true reopens a close a handler cancelled.
            base.OnClosing(e);

            var receivingCloseRequest = DataContext as ISupportCloseNotification;
            if (receivingCloseRequest != null)
            {
                e.Cancel = !receivingCloseRequest.CanClose(this);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            var receivingClose = DataContext as ISupportCloseNotification;
            if (receivingClose != null)
            {
                receivingClose.Closed(this);
            }

            // After the window is gone it no longer mirrors the view model's bindings or answers
            // its resource requests.
            ViewViewModelConnector.UnregisterAdapters();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            var receivingActivation = DataContext as ISupportActivationNotification;
            if (receivingActivation != null)
            {
                receivingActivation.Activated(this);
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            var receivingActivation = DataContext as ISupportActivationNotification;
            if (receivingActivation != null)
            {
                receivingActivation.Deactivated(this);
            }
        }

        private static object ShowAsModalDialogCoerceValue(DependencyObject o, object value)
        {
            // IsVisible is true from Show or ShowDialog until the window hides or closes.
            if (((ViewWindow) o).IsVisible)
            {
                throw new InvalidOperationException("Cannot set ShowAsModalDialog when window is visible.");
            }

            return value;
        }

        private ViewViewModelConnector ViewViewModelConnector { get; set; }
    }
}
