// Burn's managed host creates the application named by this attribute.
[assembly: Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication(typeof(Licensing.Bootstrapper.LicenseServerBootstrapper))]

namespace Licensing.Bootstrapper
{
    using System.Windows.Threading;
    using Licensing.Common;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public class LicenseServerBootstrapper : BootstrapperApplication
    {
        public static LicenseServerBAModel LicenseServerBAModel
        {
            get;
            set;
        }

        /// <summary>
        /// This is static so that code without a reference to the running bootstrapper can reach
        /// the handler, for example to register package logs before CopyLogs. Only this class or a
        /// subclass can replace it.
        /// </summary>
        public static BundleLogsHandler BundleLogsHandler
        {
            get;
            protected set;
        }

        public static Dispatcher Dispatcher
        {
            get;
            set;
        }

        /// <summary>
        /// The order matters. The log handler and the engine sink are set up before the installer
        /// application runs, so its messages reach Burn's log. The logs are copied only after the
        /// installer application returns.
        /// </summary>
        protected override void Run()
        {
            int result = (int)OperationResult.Success;
            BundleLogsHandler = new BundleLogsHandler(this);
            
            Log.AddLogSink(new EngineLogSink());

            LicenseServerInstallerApplication installerApp = new LicenseServerInstallerApplication(this);
            result = (int)installerApp.Run();

            BundleLogsHandler.CopyLogs();
            // The installer application's result, cast to int, becomes the exit code handed to the
            // engine.
            Engine.Quit(result);
        }
    }
}
