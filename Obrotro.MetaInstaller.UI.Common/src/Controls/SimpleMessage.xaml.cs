using System.Windows.Controls;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Dialog content showing a plain message.
    /// </summary>
    public partial class SimpleMessage : UserControl
    {
        public SimpleMessage(SimpleMessageViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
