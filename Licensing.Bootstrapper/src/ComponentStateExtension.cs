/*
 * Converts a Burn PackageState into the shared ComponentState. It is a one-to-one mapping of the
 * five named states. The inverse conversion in PackageStateExtension uses the same five names.
 */
using System;
using Licensing.Common;

namespace Licensing.Bootstrapper
{
    public static class ComponentStateExtension
    {
        public static ComponentState ToComponentState(this Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState value)
        {
            switch (value)
            {
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Absent:
                    return ComponentState.Absent;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Cached:
                    return ComponentState.Cached;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Obsolete:
                    return ComponentState.Obsolete;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present:
                    return ComponentState.Present;
                case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Superseded:
                    return ComponentState.Superseded;
                // PackageState.Unknown and any other unlisted value become ComponentState.Unknown.
                default:
                    return ComponentState.Unknown;
            }
        }
    }
}
