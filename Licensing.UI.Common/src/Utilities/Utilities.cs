using System;
using System.Text.RegularExpressions;
using System.Windows;
using Unity;
using Licensing.Common;
using Microsoft.Win32;
using Obrotro.Console.CommonControls.Services;
using Obrotro.Console.CommonControls.DialogHost;

namespace Licensing.UI.Common.Utilities
{
    /// <summary>
    ///Summary description for Utilities.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// This enum stores message type
        /// </summary>
        enum messageType      
        {
            /// <summary>
            /// The member name is printed verbatim as the message prefix, e.g. "Warning", so
            /// renaming one changes the logged and console text.
            /// </summary>
            Information,
            Warning,
            Error
        };

        /// <summary>
        /// Report error in console mode or message box.
        /// </summary>
        public static void ReportError(string errorText)
        {
            ReportText(errorText, messageType.Error);
        }

        /// <summary>
        /// Report warning in console mode or message box.
        /// </summary> 
        public static void ReportWarning(string text)
        {
            ReportText(text, messageType.Warning);
        }

        /// <summary>
        /// Report info in console mode or message box.
        /// </summary> 
        public static void ReportInfo(string text)
        {
            ReportText(text, messageType.Information);
        }

        /// <summary>
        /// Report message in console mode or message box.
        /// </summary> 
        private static void ReportText(string text, messageType type)
        {
            string applicationName = LicenseServerApplication.ApplicationName;

            string messageTypeString = type.ToString();
            // Information and Warning go to the info trace; only Error goes to the error trace.
            switch (type)
            {
                case messageType.Information:
                case messageType.Warning:
                    Log.TraceInfo("{0}: {1}: {2}", messageTypeString, applicationName, text);
                    break;
                case messageType.Error:
                    Log.TraceError("{0}: {1}: {2}", messageTypeString, applicationName, text);
                    break;
            }

            // Check for UI mode and Console mode, in Console mode, report error to Console
            if (InstallationEnvironment.UserPrefs.DisplayMode == DisplayMode.Quiet)
            {
                // Written to standard error with no trailing newline, e.g. "Error: License
                // Server: Port in use".
                Console.Error.Write(messageTypeString + ": " + applicationName + ": " + text);
            }

                // Else write to GUI
            else
            {
                // Any failure resolving the services or showing the dialog is logged as non-fatal
                // and falls back to a plain MessageBox, so the text is still shown.
                try
                {
                    IDialogHost dialogHostWindow = InstallationEnvironment.Container.Resolve<IDialogHost>();
                    IMessageDialog messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();

                    switch (type)
                    {
                        case messageType.Information:
                            // Information is shown with the success-style dialog.
                            messageDialog.ShowSuccessMessage(dialogHostWindow, text);
                            break;
                        case messageType.Warning:
                            messageDialog.ShowWarning(dialogHostWindow, text);
                            break;
                        case messageType.Error:
                            messageDialog.ShowError(dialogHostWindow, text);
                            break;
                    }
                }
                catch (Exception applicationDialogException)
                {
                    Log.TraceInfo("Beginning non-Fatal exception, while reporting an error");
                    Log.TraceException(applicationDialogException);
                    Log.TraceInfo("End non-Fatal exception, while reporting an error");
                    // safely fall back and use an windows dialog
                    ShowMessageBox(text, applicationName);
                }
            }
        }

        /// <summary>
        /// Shows a plain message box; kept apart from ReportText so that console runs need no WPF.
        /// </summary>
        private static void ShowMessageBox(string text, string caption)
        {
            MessageBox.Show(text, caption);
        }

        /// <summary>
        /// Report error in console mode or message box.
        /// </summary>
        public static void ReportError(Exception exception)
        {
            ReportException(exception, messageType.Error);
        }

        /// <summary>
        /// Report warning in console mode or message box.
        /// </summary> 
        public static void ReportWarning(Exception exception)
        {
            ReportException(exception, messageType.Warning);
        }

        /// <summary>
        /// Report exception in console mode or in a dialog.
        /// </summary> 
        static void ReportException(Exception exception, messageType type)
        {

            // Like ReportText, this uses the product name; unlike it, the console line has no spaces
            // around the colons.
            string applicationName = LicenseServerApplication.ApplicationName;
            string messageTypeString = type.ToString();

            Log.TraceException(exception);

            // Concatenating the exception writes its ToString, so the console gets type, message
            // and stack trace, e.g. "Error:<name>:System.IO.IOException: ...".
            if (InstallationEnvironment.UserPrefs.DisplayMode == DisplayMode.Quiet)
            {
                // Check for UI mode and Console mode, in Console mode, report error to Console
                Console.Error.Write(messageTypeString + ":" + applicationName + ":" + exception);
            }
            else
            {
                // Else write to GUI
                IDialogHost dialogHostWindow = new DefaultDialogHost(null);
                // There is no try/catch here, so a failure to resolve or show the dialog
                // propagates to the caller.
                IMessageDialog messageDialog = InstallationEnvironment.Container.Resolve<IMessageDialog>();

                switch (type)
                {
                    case messageType.Information:
                        messageDialog.ShowSuccessMessage(dialogHostWindow, exception);
                        break;
                    case messageType.Warning:
                        messageDialog.ShowWarning(dialogHostWindow, exception);
                        break;
                    case messageType.Error:
                        messageDialog.ShowError(dialogHostWindow, exception);
                        break;
                }
            }
        }

        public static void DumpData()
        {
            // Nothing to dump for application wizard
        }

        /// <summary> 
		/// Get PostConfigTool install loaction from the registry.
		/// </summary>
        /// <param name="postInstallConfigLocation">Install location of the post configuration tool</param>
		/// <returns>True if found</returns>
        static private bool GetPostConfigToolInstallLocation(out string postInstallConfigLocation)
        {
            postInstallConfigLocation = null;
            using (RegistryHelper regHelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (!regHelper.OpenSubKey("SOFTWARE\\Obrotro\\LicenseServer\\Install", "SOFTWARE\\Wow6432Node\\Obrotro\\LicenseServer\\Install", false))
                {
                    Log.TraceError("Unable to read registry {0}", "SOFTWARE\\Obrotro\\LicenseServer\\Install");
                    return false;
                }

                if (!regHelper.GetValue("PostConfigToolDir", out postInstallConfigLocation))
                {
                    Log.TraceError("Unable to read registry {0}\\{1}", regHelper.Name, "PostConfigToolDir");
                    return false;
                }
            }
            return true;
        }

        /// <summary> 
		/// Get WSL install loaction from the registry.
		/// </summary>
		/// <returns>True if found</returns>
        static private bool GetWSLInstallLocation(out string wslInstallLocation)
        {
            wslInstallLocation = null;
            using (RegistryHelper regHelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (!regHelper.OpenSubKey("SOFTWARE\\Obrotro\\LicenseServer\\Install", "SOFTWARE\\Wow6432Node\\Obrotro\\LicenseServer\\Install", false))
                {
                    Log.TraceError("Unable to read registry {0}", "SOFTWARE\\Obrotro\\LicenseServer\\Install");
                    return false;
                }

                if (!regHelper.GetValue("wsl_install_dir", out wslInstallLocation))
                {
                    Log.TraceError("Unable to read registry {0}\\{1}", regHelper.Name, "wsl_install_dir");
                    return false;
                }
            }
            return true;
        }

        /// <summary> 
        /// Launch License Administration Console
        /// </summary>
        public static void LaunchBrowser(WebConsole webConsole)
        {
            // The browser path is read from the http protocol's open command under
            // HKEY_CLASSES_ROOT.
            using (RegistryHelper regHelper = new RegistryHelper(Registry.ClassesRoot))
            {
                string defaultBrowserPath = null;
                if (regHelper.OpenSubKey(@"\http\shell\open\command", null, false))
                {
                    string defaultValue;
                    if (regHelper.GetValue(null, out defaultValue))
                    {
                        // Takes the text inside the first quote pair: "C:\B\b.exe" -- "%1" splits
                        // on quotes into "", C:\B\b.exe, " -- ", %1, "", so index 1 is the
                        // executable path. A command without quotes is taken whole.
                        string[] parts = Regex.Split(defaultValue, "\"");
                        defaultBrowserPath = parts.Length > 1 ? parts[1] : defaultValue;
                    }
                    else
                    {
                        Log.TraceError("Unable to get default value for registry key \"HKCR\\http\\shell\\open\\command\"");
                    }
                }
                else
                {
                    Log.TraceError("Unable to open registry key \"HKCR\\http\\shell\\open\\command\"");
                }
                // The path found only decides whether to launch; it is not passed on, and the URL
                // opens through cmd's start, which uses the registered http handler.
                if (!String.IsNullOrEmpty(defaultBrowserPath))
                {
                    // Url to open in browser
                    string url = null;
                    switch (webConsole)
                    {
                        // WSL URL   
                        case WebConsole.SLS:
                            url = String.Format("https://localhost:{0}/#InstallLicense",
                                InstallationEnvironment.UserPrefs.WSLPort);
                            break;
                    }

                    // Launch failures are logged and not rethrown, so the caller continues.
                    try
                    {
                            // The empty quoted pair is start's window title; without it start
                            // would take the quoted URL as the title.
                            ApplicationLaunchHelper.LaunchApplication(url, "cmd.exe", System.Environment.SpecialFolder.System, "\"{0}\" /c start \"\" \"{1}\"", null);
                    }
                    catch (Exception ex)
                    {
                        Log.TraceError("LaunchApplication has thrown an exception: {0}", ex.ToString());
                    }
                }
                else
                {
                    // Unexpected error: Default browser is not set on the machine
                    Log.TraceError("There is no default browser");
                }
            }
        }
    }

}
