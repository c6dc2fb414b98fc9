using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Navigation;
using Obrotro.Console.CommonControls;
using Licensing.Common;
using Licensing.UI.Common.Resources;
using Licensing.UI.Common.ViewModels;
using Trace = System.Diagnostics.Trace;

namespace Licensing.UI.Common.Views
{
    [DataTemplated(typeof(ConfigSARenewalsPageViewModel))]
    public partial class ConfigSARenewalsView : UserControl
    {
        /// <summary>
        /// Create object of ConfigSARenewals view
        /// </summary>
        public ConfigSARenewalsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Client side event to handle the launch of Learn more URL in default browser.
        /// </summary>
        private void RenewalConfigOnClickLearnMore(object sender, RequestNavigateEventArgs e)
        {
            // Opens the resource string itself, not the clicked hyperlink's NavigateUri; both must
            // be kept the same.
            LaunchURLInBrowser(new Uri(UIPageStrings.SARenewalConfigPage_LearnMoreURL));
        }

        /// <summary>
        /// Launch the given URI in the default browser
        /// </summary>
        private void LaunchURLInBrowser(Uri page)
        {
            try
            {
                // The URL goes through "cmd /c start", which hands it to the default browser; the
                // empty quoted argument is the window title, so the quoted URL is not taken as
                // one.
                ApplicationLaunchHelper.LaunchApplication(page.AbsoluteUri, "cmd.exe", Environment.SpecialFolder.System,
                                                          "\"{0}\" /c start \"\" \"{1}\"", null);
            }
            catch (Exception ex)
            {

                Trace.WriteLine(ex.ToString());
                Trace.WriteLine(ex.StackTrace);
            }

        }
    }
}
