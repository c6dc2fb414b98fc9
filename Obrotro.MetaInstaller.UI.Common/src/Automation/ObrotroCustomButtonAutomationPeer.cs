using System.Windows.Automation.Peers;
using Obrotro.MetaInstaller.UI.Common.Controls;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.MetaInstaller.UI.Common.Resources;

namespace Obrotro.MetaInstaller.UI.Common.Automation
{
    /// <summary>
    /// Customized Button Automation Peer.
    /// </summary>
    public sealed class ObrotroCustomButtonAutomationPeer : ButtonAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObrotroCustomButtonAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">Button.</param>
        public ObrotroCustomButtonAutomationPeer(System.Windows.Controls.Button owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the <see cref="ObrotroCustomButtonAutomationPeer"/> owner.
        /// </summary>
        /// <returns>Automation text of the control.</returns>
        protected override string GetNameCore()
        {
            // Other buttons keep the standard button name unchanged.
            if (!(this.Owner is LargeSlabButton3))
            {
                return base.GetNameCore();
            }

            // If the button has additional content, add an automation-suffix to the button text
            var additionalDescription = ((LargeSlabButton3)this.Owner).AdditionalContent != null
                ? Resources.Resources.LargeSlabButton3_AutomationText_MoreInfoHelp
                : string.Empty;

            // The order is the base name, then child names, then the more-information suffix last,
            // all joined with no separators. For example, "Repair" plus child "Fix problems" gives
            // "RepairFix problems" followed by the suffix.
            var automationText = base.GetNameCore();

            var children = GetChildrenCore();
            if (children != null)
            {
                children.ForEach(x => automationText += x.GetName());
            }
            automationText += additionalDescription;
            // Cleaning runs once on the whole joined string, not on each piece.
            return automationText.GetCleanText();
        }
    }
}
