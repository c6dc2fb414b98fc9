using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using Obrotro.Console.CommonControls;
using Licensing.Common;
using Licensing.UI.Common.Resources;
using Licensing.UI.Common.ViewModels;
using Trace = System.Diagnostics.Trace;

namespace Licensing.UI.Common.Views
{
    /// <summary>
    /// Interaction logic for FinishPageView.xaml
    /// </summary>
    [DataTemplated(typeof(FinishPageViewModel))]
    public partial class FinishPageView : UserControl
    {
        /// <summary>
        /// Create object of Finish view
        /// </summary>
        public FinishPageView()
        {
            Log.TraceInfo("Creating FinishPageView");
            InitializeComponent();
        }

        /// <summary>
        /// client side event to handle the launch of LearnMore URL in default browser.
        /// Underling scenario is to learn more about CEIP program.
        /// </summary>
        public void AnalyticsOnClickLearnMoreCEIP(object sender, RequestNavigateEventArgs arg)
        {
            LaunchURLInBrowser(new Uri(UIPageStrings.AnalyticsPage_LearnMoreCEIPURI));
        }

        /// <summary>
        /// client side event to handle the launch of LearnMore URL in default browser.
        /// Underling scenario is to learn more about call home.
        /// </summary>
        public void AnalyticsOnClickLearnMoreCallHome(object sender, RequestNavigateEventArgs arg)
        {
            LaunchURLInBrowser(new Uri(UIPageStrings.AnalyticsPage_LearnMoreCallHomeURI));
        }

        /// <summary>
        /// client side event to handle the launch of LearnMore URI in default browser.
        /// Underling scenario is to learn more about Telemetry program.
        /// </summary>
        public void AnalyticsOnClickLearnMoreTelemetry(object sender, RequestNavigateEventArgs arg)
        {
            LaunchURLInBrowser(new Uri(UIPageStrings.AnalyticsPage_LearnMoreTelemetryURI));
        }

        public void AnalyticsOnClickLearnMoreAboutDataCollection(object sender, RequestNavigateEventArgs arg)
        {
            LaunchURLInBrowser(new Uri(UIPageStrings.AnalyticsPage_LearnMoreAboutDataCollectionURI));
        }

        public void AnalyticsOnClickLearnMoreLicenseManagement(object sender, RequestNavigateEventArgs arg)
        {
            LaunchURLInBrowser(new Uri(UIPageStrings.AnalyticsPage_LearnMoreLicenseManagementURI));
        }
        

        public void AnalyticsOnClickReadMore(object sender, RequestNavigateEventArgs arg)
        {
            LaunchURLInBrowser(new Uri(UIPageStrings.AnalyticsPage_ReadMoreURI));
        }
        /// <summary>
        /// Launch the given URI in the default browser
        /// </summary>
        private void LaunchURLInBrowser(Uri page)
        {
            // Same launch path as the other views: cmd "start" with an empty title argument so the
            // quoted URL opens in the default browser.
            try
            {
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
