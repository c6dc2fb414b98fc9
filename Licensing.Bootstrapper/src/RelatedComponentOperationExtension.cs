/*
 * Converts Burn's RelatedOperation, which describes how a related bundle found on the machine
 * relates to this one, into the shared RelatedComponentOperation. Each named operation maps to the
 * member of the same name.
 */
using Licensing.Common;

namespace Licensing.Bootstrapper
{
    public static class RelatedComponentOperationExtension
    {
        public static RelatedComponentOperation ToRelatedComponentOperation(this Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation value)
        {
            switch (value)
            {
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Downgrade:
                    return RelatedComponentOperation.Downgrade;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Install:
                    return RelatedComponentOperation.Install;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MajorUpgrade:
                    return RelatedComponentOperation.MajorUpgrade;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MinorUpdate:
                    return RelatedComponentOperation.MinorUpdate;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Remove:
                    return RelatedComponentOperation.Remove;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Repair:
                    return RelatedComponentOperation.Repair;
                default:
                    // RelatedOperation.None has no case of its own and reaches None through this
                    // default, as does any undefined value.
                    return RelatedComponentOperation.None;
            }
        }
    }
}
