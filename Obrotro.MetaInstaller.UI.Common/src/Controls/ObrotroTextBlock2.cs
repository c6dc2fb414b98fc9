using System.Windows;
using System.Windows.Automation.Peers;
using Obrotro.MetaInstaller.UI.Common.Automation;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// Customized TextBlock to add some properties.
    /// </summary>
    public class ObrotroTextBlock2 : Console.CommonControls.Text.ObrotroTextBlock
    {
        /// <summary>
        /// Initializes static members of the <see cref="ObrotroTextBlock2"/> class.
        /// </summary>
        static ObrotroTextBlock2()
        {
            // The default style lookup uses this type's key, so a theme style keyed to
            // ObrotroTextBlock2 must exist.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ObrotroTextBlock2), new FrameworkPropertyMetadata(typeof(ObrotroTextBlock2)));
        }

        /// <summary>
        /// Creates <see cref="ObrotroTextBlockAutomationPeer"/>.
        /// </summary>
        /// <returns>peer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The peer makes the element a control element whose name is its cleaned Text.
            return new ObrotroTextBlockAutomationPeer(this);
        }
    }
}
