/*
 * Window for PleaseWaitViewModel, chosen through the DataTemplated attribute. Pressing the left
 * mouse button anywhere on it starts a drag move.
 */
using System.Windows.Input;
using Obrotro.Console.CommonControls;

namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// Interaction logic for PleaseWaitView.xaml
    /// </summary>
    [DataTemplated(typeof(PleaseWaitViewModel))]
    public partial class PleaseWaitView
    {
        public PleaseWaitView()
        {
            InitializeComponent();

            MouseLeftButtonDown += (object sender, MouseButtonEventArgs args) => DragMove();
        }
    }
}
