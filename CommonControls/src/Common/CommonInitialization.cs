using Unity;

namespace Obrotro.Console.Common
{
    /// <summary>
    /// Sets up the common framework for an application. It names no WPF type, so it also runs on the silent paths.
    /// </summary>
    public static class CommonInitialization
    {
        /// <summary>
        /// Registers the application's log in the container. The names (e.g. "License Server Installer", "10.0",
        /// "LSI") are not kept: nothing in these programs reads them back.
        /// </summary>
        public static void Initialize(IUnityContainer container, string applicationName, string version,
                                      string shortApplicationName, ICommonLog log)
        {
            container.RegisterInstance(log);
        }
    }
}
