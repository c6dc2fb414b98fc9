using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Licensing.Common;

namespace Licensing.UI.Common
{
    /// <summary>
    /// Wraps a WPF SplashScreen, picking an image that contrasts with the active high-contrast
    /// theme.
    /// </summary>
    public class LicensingSplashScreen
    {
        private readonly SplashScreen _splashScreen;

        /// <summary>
        /// Constructor to set the splash screen image.
        /// </summary>
        public LicensingSplashScreen()
        {
            try
            {
                _splashScreen = CreateSplashScreen();
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }

        }

        /// <summary>
        /// Creates the WPF splash screen; kept apart from the constructor so that a run without a
        /// user interface can construct this class where WPF is not available.
        /// </summary>
        private static SplashScreen CreateSplashScreen()
        {
            // A white window brush gets the black image and any other high-contrast color gets
            // the white one, so the logo stays visible.
            if (SystemParameters.HighContrast)
            {
                Log.TraceInfo("We are in High Contrast"); 
                if (SystemColors.WindowBrush.Color == Colors.White)
                {
                    Log.TraceInfo("We are in High Contrast white"); 
                    return new SplashScreen(Assembly.GetAssembly(typeof(LicenseServerWpfApplication)), "images/Studio_loader_520X300_black.png");
                }
                else
                {
                    Log.TraceInfo("We are in High Contrast black"); 
                    return new SplashScreen(Assembly.GetAssembly(typeof(LicenseServerWpfApplication)), "images/Studio_loader_520X300_white.png");
                }
            }
            else
            {
                return new SplashScreen(Assembly.GetAssembly(typeof(LicenseServerWpfApplication)), "Images/Studio_loader_520X300_original.png");
            }
        }

        public void Show()
        {
            // False means the splash is not closed automatically; it stays until Hide is called.
            if (_splashScreen != null) _splashScreen.Show(false);
        }

        public void Hide()
        {
            // A zero fade closes at once, so it does not overlap the main window.
            if (_splashScreen != null)_splashScreen.Close(TimeSpan.Zero);
        }
    }
}
