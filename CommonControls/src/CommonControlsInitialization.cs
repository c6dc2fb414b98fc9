using System.Windows.Threading;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Unity;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Registers the common controls' services in an application's container.
    /// </summary>
    public static class CommonControlsInitialization
    {
        /// <summary>
        /// Registers the message dialog, which shows its messages on the given dispatcher titled with the
        /// application name, and the default dialog host (the application's main window). The host is only
        /// made when resolved, so this also runs where WPF windows cannot be loaded (the silent paths).
        /// </summary>
        public static void Initialize(IUnityContainer container, Dispatcher dispatcher, string applicationName)
        {
            container.RegisterInstance<IMessageDialog>(new MessageDialog(dispatcher, applicationName));
            container.RegisterFactory<IDialogHost>(c => new DefaultDialogHost(null));
        }
    }
}
