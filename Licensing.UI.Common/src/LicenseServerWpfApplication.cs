using System;
using System.Windows;
using System.Windows.Interop;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.UI.Common.Utilities;
using Log = Licensing.Common.Log;

namespace Licensing.UI.Common
{
    /// <summary>
    /// The StartUp class creates the main window
    /// It is required to ensure the wizard steps are loaded before creating the wizard window.
    /// </summary>
    public class LicenseServerWpfApplication : Application
    {
        private LicenseServerApplication _licenseServerApplication;
        private MainWindowViewModel _viewModel;
        private MainWindow _mainWindow;
        private LicensingSplashScreen _lsSplashScreen;

        /// <summary>
        /// Each of the wizards needs a LicenseServerApplication object and a splash screen
        /// </summary>
        public LicenseServerWpfApplication(LicenseServerApplication app, LicensingSplashScreen splashScreen)
        {
            _licenseServerApplication = app;
            _lsSplashScreen = splashScreen;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Hooked before any wizard code runs so a crash anywhere in the AppDomain is still
            // reported to the user.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            _viewModel = _licenseServerApplication.CreateWizardModel();

            try
            {
                if (_viewModel != null)
                {
                    _viewModel.Initialize();
                    // With no pages nothing is shown and the application shuts down.
                    if (_viewModel.Pages.Count > 0)
                    {
                        var pageResourcesUri = new Uri("Licensing.UI.Common;component/Resources/PageResourceDictionary.xaml", UriKind.Relative);
                        var baseResourcesUri = new Uri("CommonControls;Component/ResourceDictionary/BaseResourceDictionary.xaml", UriKind.Relative);
                        // The merged dictionaries must be added before MainWindow is built so its
                        // styles resolve at construction.
                        Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(pageResourcesUri));
                        Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(baseResourcesUri));
                        _mainWindow = new MainWindow { DataContext = _viewModel };
                        // The window has not been shown yet, so its handle is created here; the
                        // server object needs it before the window is shown.
                        IntPtr winhandle = new WindowInteropHelper(_mainWindow).EnsureHandle();
                        _licenseServerApplication.SetWindowPtr(winhandle);
                        // The splash stays up until the window has finished loading, so there is
                        // no blank gap between them.
                        _mainWindow.Loaded += (sender, re) =>
                        {
                            if (_lsSplashScreen != null)
                                _lsSplashScreen.Hide();
                        };
                        _mainWindow.Show();
                    }
                    else
                    {
                        Shutdown();
                    }
                }
                else
                {
                    Shutdown();
                }
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
                Shutdown();
            }
            // Reached even after Shutdown, so base startup still runs on every path.
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The view model may be null when startup failed before creation.
            if (_viewModel != null)
                _viewModel.Dispose();

            base.OnExit(e);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Utilities.Utilities.ReportError(e.ExceptionObject.ToString());
        }

    }
}
