using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Obrotro.MetaInstaller.UI.Common.Utilities;
using Obrotro.MetaInstaller.UI.Common.Automation;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Customized GroupBox to add some properties.
    /// </summary>
    public class ObrotroGroupBox : GroupBox
    {
        /// <summary>
        /// Identifies the <see cref="GroupAutomationName"/> dependency property
        /// </summary>
        public static readonly DependencyProperty GroupAutomationNameProperty =
            DependencyProperty.Register("GroupAutomationName", typeof(string), typeof(ObrotroGroupBox),
            new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Static Constructor
        /// </summary>
        static ObrotroGroupBox()
        {
            // The template comes from a style keyed to this type, not GroupBox's style. Without a
            // matching theme style, the control has no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ObrotroGroupBox), new FrameworkPropertyMetadata(typeof(ObrotroGroupBox)));
        }

        /// <summary>
        /// Gets or sets the automationName.
        /// </summary>
        public string GroupAutomationName
        {
            // XAML and bindings call GetValue and SetValue directly, bypassing this wrapper, so
            // logic added here would not run for them.
            get { return (string)GetValue(GroupAutomationNameProperty); }
            set { SetValue(GroupAutomationNameProperty, value); }
        }

        #region Automation
        /// <summary>
        /// Creates the AutomationPeer for <see cref="ObrotroGroupBox"/>.
        /// </summary>
        /// <returns>Returns AutomationPeer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The spoken name comes from GroupAutomationName, which defaults to empty, rather than
            // from the Header.
            return new ObrotroGroupBoxAutomationPeer(this);
        }
        #endregion
    }
}
