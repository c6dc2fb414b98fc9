/*
 * Converts a shared ComponentState back into a Burn PackageState, the inverse of ToComponentState.
 * A round trip through the two conversions returns the starting value for the five named states
 * and for Unknown.
 */
using System;
using Licensing.Common;

namespace Licensing.Bootstrapper
{
    public static class PackageStateExtension
    {
        public static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState ToPackageState(this ComponentState value)
        {
            switch (value)
            {
                case ComponentState.Absent:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Absent;
                case ComponentState.Cached:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Cached;
                case ComponentState.Obsolete:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Obsolete;
                case ComponentState.Present:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present;
                case ComponentState.Superseded:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Superseded;
                default:
                    // ComponentState.Unknown and any value not listed above become
                    // PackageState.Unknown.
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Unknown;
            }
        }
    }
}
