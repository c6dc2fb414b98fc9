using System.Windows.Automation.Peers;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.MetaInstaller.UI.Common.Controls;

namespace Obrotro.MetaInstaller.UI.Common.Automation
{
    /// <summary>
    /// Automation Peer for ObrotroGroup.
    /// </summary>
    public sealed class ObrotroGroupBoxAutomationPeer : GroupBoxAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObrotroGroupBoxAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner"><see cref="ObrotroGroupBox"/>owner of the UI.</param>
        public ObrotroGroupBoxAutomationPeer(ObrotroGroupBox owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Name of the Group box.
        /// </summary>
        /// <returns>Automation name of the ObrotroGroupBox.</returns>
        protected override string GetNameCore()
        {
            // The Header is ignored. An unset GroupAutomationName, or one explicitly set to null,
            // produces an empty string before cleaning.
            return ((this.Owner as ObrotroGroupBox)?.GroupAutomationName ?? string.Empty).GetCleanText();
        }
    }
}
