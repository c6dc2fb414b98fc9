/*
 * Builds the spoken name for an ObrotroCheckBox from its Title followed by the names of its child
 * automation peers, then passes the result through GetCleanText.
 */
using System.Windows.Automation.Peers;
using Obrotro.MetaInstaller.UI.Common.Converters;
using Obrotro.MetaInstaller.UI.Common.Controls;

namespace Obrotro.MetaInstaller.UI.Common.Automation
{
    public sealed class ObrotroCheckBoxAutomationPeer : UIElementAutomationPeer
    {
        public ObrotroCheckBoxAutomationPeer(ObrotroCheckBox owner)
            : base(owner)
        { }

        protected override string GetNameCore()
        {
            var checkBoxUC = this.Owner as ObrotroCheckBox;
            string automationName = string.Empty;
            // Owner comes from the constructor's ObrotroCheckBox, so this only guards a failed
            // cast and returns the cleaned empty string.
            if (checkBoxUC == null)
            {
                return automationName.GetCleanText();
            }

            automationName = checkBoxUC?.Title ?? string.Empty;

            var children = GetChildrenCore();
            if (children != null)
            {
                // Child names are appended with no separator; for example, Title "Install" and one
                // child named "Tools" give "InstallTools" before cleaning.
                children.ForEach(x => automationName += x.GetName());
            }
            return automationName.GetCleanText();
        }
    }
}
