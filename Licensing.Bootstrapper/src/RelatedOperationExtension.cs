/*
 * Converts the shared RelatedComponentOperation enum into Burn's RelatedOperation, so a value such
 * as Component.Operation can be handed back to the engine in its own type.
 */
using Licensing.Common;

namespace Licensing.Bootstrapper
{
    /// <summary>
    /// Reverse mapping onto Burn's RelatedOperation. Any value without its own case becomes
    /// RelatedOperation.None.
    /// </summary>
    public static class RelatedOperationExtension
    {
        /// <summary>
        /// Being an extension method, it is called as value.ToRelatedOperation() on any
        /// RelatedComponentOperation.
        /// </summary>
        public static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation ToRelatedOperation(this RelatedComponentOperation value)
        {
            // Each case pairs members by name, not by numeric value, so the two enums may order
            // their members differently.
            switch (value)
            {
                case RelatedComponentOperation.Downgrade:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Downgrade;
                case RelatedComponentOperation.Install:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Install;
                case RelatedComponentOperation.MajorUpgrade:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MajorUpgrade;
                case RelatedComponentOperation.MinorUpdate:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MinorUpdate;
                case RelatedComponentOperation.Remove:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Remove;
                case RelatedComponentOperation.Repair:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Repair;
                // A member later added to RelatedComponentOperation without its own case here
                // quietly becomes None instead of raising an error.
                default:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.None;
            }
        }
    }
}
