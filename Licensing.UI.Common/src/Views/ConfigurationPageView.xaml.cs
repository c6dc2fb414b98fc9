/*
 * Filters typed input for the configuration page's port field, so text whose last character is not
 * a digit is rejected.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;
using Obrotro.Console.CommonControls;
using Licensing.UI.Common.ViewModels;

namespace Licensing.UI.Common.Views
{
    [DataTemplated(typeof(ConfigurationPageViewModel))]
    public partial class ConfigurationPageView : UserControl
    {
        public ConfigurationPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Check for the key inputs and filter off the input.
        /// </summary>
        private void CheckPortInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character is tested, so "7" passes and "x" is blocked; empty text
            // passes.
            if (e.Text.Length > 0 && !char.IsDigit(e.Text, e.Text.Length - 1))
            {
                e.Handled = true;
            }
        }
    }
}
