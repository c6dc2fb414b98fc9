using System.Windows.Automation.Peers;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.UI.Common.Automation;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// A large slab button, enhanced from 'LargeSlabButton2Modern' to add automation name to the button.
    /// </summary>
    public class LargeSlabButton3 : LargeSlabButton2Modern
    {
        /// <inheritdoc/>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The peer appends child names and, when AdditionalContent is set, a more-information
            // suffix.
            return new ObrotroCustomButtonAutomationPeer(this);
        }
    }
}
