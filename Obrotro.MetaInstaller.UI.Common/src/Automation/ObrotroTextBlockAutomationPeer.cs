using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.MetaInstaller.UI.Common.Controls;

namespace Obrotro.MetaInstaller.UI.Common.Automation
{
    /// <summary>
    /// Custom Automation Peer to expose TextBlock to narator.
    /// </summary>
    public sealed class ObrotroTextBlockAutomationPeer : TextBlockAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObrotroTextBlockAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner"><see cref="ObrotroTextBlock2"/>owner of the UI object.</param>
        public ObrotroTextBlockAutomationPeer(ObrotroTextBlock2 owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Expose TextBlock as a text block automation peer for screen reader to consume (instead of TextStatic).
        /// </summary>
        /// <returns>A value indicating whether the specified element is an element that contains UI meaningful to the user.</returns>
        protected override bool IsControlElementCore()
        {
            // This returns true unconditionally, so the text block appears in the control view
            // that screen readers navigate, rather than being treated as static text.
            return true;
        }

        /// <summary>
        /// Name of the peer is text.
        /// </summary>
        /// <returns>Automation name for the <see cref="ObrotroTextBlock2"/>.</returns>
        protected override string GetNameCore()
        {
            var textBlock = this.Owner as ObrotroTextBlock2;
            if (textBlock == null)
            {
                return string.Empty;
            }

            // The name is only the owner's Text run through GetCleanText. Other automation name
            // sources set on the element are not consulted here.
            return textBlock.Text.GetCleanText();
        }
    }
}
