/*
 * Pairs a view resolved by name from Unity with its view model and shows it. Unity calls
 * Initialize after building a subclass. Initialize resolves the view and the view model, and gives
 * the view the view model as its data context when the view has none. Invoke then lets a view with
 * its own Invoke show itself. Otherwise it shows the view as a modal window with an owner, or
 * returns null for any other view.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Obrotro.Agent.Tools.PresentationModel.View;
using Obrotro.Agent.Tools.PresentationModel.ViewModel;
using Unity;

namespace Obrotro.Agent.Tools.PresentationModel
{
    public abstract class PresentationProvider<TViewModel> : ISyncInvoker, IHaveContainer
        where TViewModel : class
    {
        protected PresentationProvider(string viewWindowName)
        {
            ViewWindowName = viewWindowName;
        }

        protected PresentationProvider(string viewModelName, string viewWindowName)
            : this(viewWindowName)
        {
            ViewModelName = viewModelName;
        }

        // ReSharper disable UnusedMember.Global
        [InjectionMethod]
        public void Initialize(IUnityContainer container)
        {
            Container = container;
            // Resolve reads Container, so Container must be assigned first.
            Resolve();
            
            // A data context the view set for itself during its own injection is kept.
            if (View.DataContext == null && ViewModel != null)
            {
                View.DataContext = ViewModel;
            }
        }
        // ReSharper restore UnusedMember.Global

        public IUnityContainer Container { get; private set; }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public IView View { get; private set; }

        public TViewModel ViewModel { get; private set; }

        public virtual bool? Invoke()
        {
            var syncWindow = View as ISyncInvoker;
            if (syncWindow != null)
            {
                return syncWindow.Invoke();
            }

            var window = View as Window;
            if (window != null)
            {
                Window owner = null;
                // The main window is shown without an owner. Every other window is owned by the
                // currently active window.
                if (View != Application.Current.MainWindow)
                {
                    owner = Container.Resolve<IDialogOwnerProvider>().Owner;
                }

                return ShowWindow(window, owner);
            }

            return null;
        }

        protected virtual bool? ShowWindow(Window window, Window owner)
        {
            // An owner the window already has is kept.
            if (window.Owner == null && owner != null)
            {
                window.Owner = owner;
            }

            return window.ShowDialog();
        }

        protected virtual void Resolve()
        {
            View = Container.TryResolve<IViewWindow>(ViewWindowName);
            
            // A view that resolved its own view model from ViewModelType already holds it as
            // DataContext. That instance is reused instead of resolving a second one.
            TViewModel viewModel = View.DataContext as TViewModel;
            if (viewModel == null)
            {
                // With the one-argument constructor, ViewModelName is null, which resolves the
                // unnamed registration.
                viewModel = Container.Resolve<TViewModel>(ViewModelName);
            }

            ViewModel = viewModel;
        }

        protected string ViewModelName { get; private set; }

        protected string ViewWindowName { get; set; }
    }
}
