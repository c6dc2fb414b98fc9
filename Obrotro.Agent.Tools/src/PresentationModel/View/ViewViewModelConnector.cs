/*
 * Links a control to its view model. The view model is resolved into the control's DataContext
 * from the type and name the control exposes. Each time DataContext changes, the adapters for the
 * old view model are detached and those the new one supports are attached. The adapters cover
 * command bindings, input bindings and resource requests.
 */
using System.Windows;
using System.Windows.Controls;
using Obrotro.Agent.Tools.PresentationModel.ViewModel;
using Unity;

namespace Obrotro.Agent.Tools.PresentationModel.View
{
    internal sealed class ViewViewModelConnector
    {
        private readonly Control _owner;
        private readonly IViewModelTypeInfo _viewModelTypeInfo;

        public ViewViewModelConnector(Control owner)
        {
            _owner = owner;
            // The owner must implement IViewModelTypeInfo, or this cast throws
            // InvalidCastException.
            _viewModelTypeInfo = (IViewModelTypeInfo) _owner;

            _owner.DataContextChanged += OnDataContextChanged;
        }

        public IUnityContainer Container { get; set; }

        public void InitializeView()
        {
            ResolveDataContext();
        }

        public void OnViewInitialized()
        {
            ISupportInitializedNotification notificationReceiver = _owner.DataContext as ISupportInitializedNotification;
            if (notificationReceiver != null)
            {
                notificationReceiver.Initialized(_owner);
            }            
        }

        private void ResolveDataContext()
        {
            // Nothing is resolved without a container or a view model type, or when a data context
            // is already set, for example by XAML or a PresentationProvider.
            if (Container != null && _viewModelTypeInfo.ViewModelType != null && _owner.DataContext == null)
            {                
                // Unity takes an empty name as a name of its own, so the empty default becomes null,
                // the unnamed registration.
                string name = _viewModelTypeInfo.ViewModelUnityName;
                _owner.DataContext = Container.Resolve(_viewModelTypeInfo.ViewModelType, string.IsNullOrEmpty(name) ? null : name);
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The old view model's bindings and resource handler are removed first, so the control
            // never serves two view models.
            UnregisterAdapters();

            // NewValue is null when the data context is cleared, and then no adapter is attached.
            RegisterAdapters(args.NewValue);
        }

        public void UnregisterAdapters()
        {
            if (CommandBindingAdapter != null)
            {
                CommandBindingAdapter.Unregister();
                CommandBindingAdapter = null;
            }

            if (InputBindingAdapter != null)
            {
                InputBindingAdapter.Unregister();
                InputBindingAdapter = null;
            }

            // ResourcesProvider keeps its value here. The next RegisterAdapters overwrites it.
            if (ResourcesProvider != null)
            {
                ResourcesProvider.RequestResource -= ResourceProviderOnRequestResource;
            }
        }

        private void RegisterAdapters(object viewModel)
        {
            // A view model may implement any mix of the three interfaces. Each adapter is attached
            // on its own.
            var commandBindingsSource = viewModel as IHaveCommandBindings;
            if (commandBindingsSource != null)
            {
                CommandBindingAdapter = new CommandBindingAdapter(_owner, commandBindingsSource);
            }

            var inputBindingsProvider = viewModel as IHaveInputBindings;
            if (inputBindingsProvider != null)
            {
                InputBindingAdapter = new InputBindingAdapter(_owner, inputBindingsProvider);
            }

            ResourcesProvider = viewModel as IRequestResources;
            if (ResourcesProvider != null)
            {
                ResourcesProvider.RequestResource += ResourceProviderOnRequestResource;
            }
        }

        private void ResourceProviderOnRequestResource(object sender, ResourceRequestEventArgs args)
        {
            // TryFindResource searches the control, its ancestors and the application's resources,
            // and gives null when the key is found nowhere.
            args.Resource = _owner.TryFindResource(args.ResourceKey);
        }

        private CommandBindingAdapter CommandBindingAdapter { get; set; }

        private InputBindingAdapter InputBindingAdapter { get; set; }

        private IRequestResources ResourcesProvider { get; set; }
    }
}
