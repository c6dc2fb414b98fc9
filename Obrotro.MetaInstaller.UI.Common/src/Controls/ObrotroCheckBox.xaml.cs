/*
 * Code-behind for a XAML-defined check box that exposes its state, label and layout as dependency
 * properties so markup can bind and style them. The constructor loads the markup, and
 * OnCreateAutomationPeer hands screen readers an ObrotroCheckBoxAutomationPeer, which reads Title
 * to build the spoken name.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Interaction logic for ObrotroCheckBox.xaml
    /// </summary>
    public partial class ObrotroCheckBox : UserControl
    {
        /// <summary>
        /// Defaults to true; this class only stores the value, so what it gates is decided by the
        /// bindings in the markup.
        /// </summary>
        public static readonly DependencyProperty CanCheckChangeProperty =
            DependencyProperty.Register("CanCheckChange", typeof(bool), typeof(ObrotroCheckBox), new UIPropertyMetadata(true));

        /// <summary>
        /// Defaults to false and has no change callback, so reacting to a toggle is left to
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ObrotroCheckBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty AddDeprecatedLabelProperty =
            DependencyProperty.Register("AddDeprecatedLabel", typeof(bool), typeof(ObrotroCheckBox), new UIPropertyMetadata(false));

        /// <summary>
        /// Defaults to 15.0, in WPF device-independent units.
        /// </summary>
        public static readonly DependencyProperty CheckmarkColumnWidthProperty =
            DependencyProperty.Register("CheckmarkColumnWidth", typeof(double), typeof(ObrotroCheckBox), new UIPropertyMetadata(15.0));

        /// <summary>
        /// Defaults to an empty string rather than null, so the automation peer normally gets a
        /// string; it still falls back to empty if Title is set to null.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ObrotroCheckBox), new UIPropertyMetadata(string.Empty));

        public ObrotroCheckBox()
        {
            // Builds the child elements declared in the XAML; nothing from the markup exists
            // before this runs.
            InitializeComponent();
        }

        public bool CanCheckChange
        {
            get { return (bool)GetValue(CanCheckChangeProperty); }
            set { SetValue(CanCheckChangeProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool AddDeprecatedLabel
        {
            get { return (bool)GetValue(AddDeprecatedLabelProperty); }
            set { SetValue(AddDeprecatedLabelProperty, value); }
        }

        public double CheckmarkColumnWidth
        {
            get { return (double)GetValue(CheckmarkColumnWidthProperty); }
            set { SetValue(CheckmarkColumnWidthProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// WPF calls this when automation first asks for this element's peer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Automation.ObrotroCheckBoxAutomationPeer(this);
        }
    }
}
