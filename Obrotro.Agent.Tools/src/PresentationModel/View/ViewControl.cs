/*
 * A UserControl that can create its own view model. Unity injects the container and then calls
 * InitializeView. InitializeView resolves ViewModelType under ViewModelUnityName into DataContext
 * when no data context is set, and then tells the data context it was initialized. The container
 * and the binding adapters live in a ViewViewModelConnector, which the constructor creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obrotro.Agent.Tools.PresentationModel.ViewModel;
using Unity;

namespace Obrotro.Agent.Tools.PresentationModel.View
{
    // ReSharper disable RedundantExtendsListEntry
    public class ViewControl : UserControl, IViewModelTypeInfo, IView, IHaveContainer
    // ReSharper restore RedundantExtendsListEntry
    {
        /* DependencyProperties */
        public static readonly DependencyProperty ViewModelTypeProperty = DependencyProperty.Register(
            "ViewModelType", typeof (Type), typeof (ViewControl), new UIPropertyMetadata(default(Type)));

        /// <summary>
        /// The empty default name resolves the unnamed registration, because the connector turns an
        /// empty name into null.
        /// </summary>
        public static readonly DependencyProperty ViewModelUnityNameProperty = DependencyProperty.Register(
            "ViewModelUnityName", typeof(string), typeof (ViewControl),
            new UIPropertyMetadata(string.Empty));

        public ViewControl()
        {
            // The connector subscribes to DataContextChanged here, so a data context set in XAML
            // or by a caller also gets its adapters.
            ViewViewModelConnector = new ViewViewModelConnector(this);
        }

        /// <summary>
        /// Unity injects properties before it calls injection methods, so the container is already
        /// set when InitializeView runs.
        /// </summary>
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

        /// <summary>
        /// Forwards to the DataContext of the FrameworkElement, so setting it raises
        /// DataContextChanged and the connector reattaches adapters.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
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

        /// <summary>
        /// An override has to call the base method, or the data context misses its Initialized
        /// notification.
        /// </summary>
        protected virtual void OnViewInitialized()
        {
            ViewViewModelConnector.OnViewInitialized();
        }

        private ViewViewModelConnector ViewViewModelConnector { get; set; }
    }
}
