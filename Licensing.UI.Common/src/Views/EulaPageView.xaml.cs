/*
 * Shows the license agreement page. Once the rich text box loads, it reads the RTF file named by
 * the bound EulaPageViewModel, or shows a fallback message when that file is absent.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Obrotro.Console.CommonControls;
using Licensing.UI.Common.ViewModels;

namespace Licensing.UI.Common.Views
{
    [DataTemplated(typeof(EulaPageViewModel))]
    public partial class EulaPageView : UserControl
    {
        /// <summary>
        /// Create object of EULA view
        /// </summary>
        public EulaPageView()
        {
            InitializeComponent();
        }

        private void EulaTextLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (EulaPageViewModel)DataContext;
            if (File.Exists(viewModel.EulaFileName))
            {
                using (var fs = new FileStream(viewModel.EulaFileName, FileMode.Open, FileAccess.Read)) 
                {
                    // The range spans the whole document, so loading the RTF replaces any existing
                    // content rather than adding to it.
                    var tr = new TextRange(EulaText.Document.ContentStart, EulaText.Document.ContentEnd);
                    tr.Load(fs, DataFormats.Rtf);
                }
            }
            else
            {
                // The fallback text is appended to whatever the document already holds.
                EulaText.AppendText("EULA not Found");
            }
        }

        private void EulaTextPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void EulaTextPreviewKeyUp(object sender, KeyEventArgs e)
        {
        }
    }
}
