using Unity;

namespace Obrotro.Console.Common
{
    /// <summary>
    /// Sets up the common framework for an application. It names no WPF type, so it also runs on the silent paths.
    /// </summary>
    public static class CommonInitialization
    {
        /// <summary>
        /// The application's display name, e.g. "License Server Installer".
        /// </summary>
        public static string ApplicationName { get; private set; }

        /// <summary>
        /// The application's version, e.g. "10.0".
        /// </summary>
        public static string ApplicationVersion { get; private set; }

        /// <summary>
        /// The application's short name, e.g. "LSI".
        /// </summary>
        public static string ShortApplicationName { get; private set; }

        /// <summary>
        /// Records the application's names and registers its log in the container.
        /// </summary>
        public static void Initialize(IUnityContainer container, string applicationName, string version,
                                      string shortApplicationName, ICommonLog log)
        {
            ApplicationName = applicationName;
            ApplicationVersion = version;
            ShortApplicationName = shortApplicationName;
            container.RegisterInstance(log);
        }
    }
}
