using System;
using System.Collections.Generic;
using System.Security.Principal;
using Unity;

namespace Licensing.Common
{
    /// <summary>
    /// State shared by the installer, the configuration tool and their screens for one run. The
    /// application registers the UserPreferences and FailoverCluster instances in Container
    /// before anything reads them.
    /// </summary>
    public static class InstallationEnvironment
    {
        static InstallationEnvironment()
        {
            ResultHandler = new ResultHandler();
            AvailableInstallableComponents = new List<IInstallableComponent>();
            PreReqComponents = new List<IInstallableComponent>();
            InstallResult = OperationResult.None;
        }

        public static IUnityContainer Container { get; set; }

        public static IManager Manager { get; set; }

        public static UserPreferences UserPrefs
        {
            get { return Container.Resolve<UserPreferences>(); }
        }

        public static FailoverCluster FailoverCluster
        {
            get { return Container.Resolve<FailoverCluster>(); }
        }

        public static ResultHandler ResultHandler { get; private set; }

        public static LaunchMode LaunchMode { get; set; }

        public static UpgradeFrom UpgradeFrom { get; set; }

        /// <summary>
        /// True when the installed server already holds a renewal option.
        /// </summary>
        public static bool SARenewalOptionConfigured { get; set; }

        /// <summary>
        /// Outcome of the run; None until a step sets it.
        /// </summary>
        public static OperationResult InstallResult { get; set; }

        public static UserInfo CurrentUser
        {
            get { return new UserInfo(WindowsIdentity.GetCurrent()); }
        }

        public static IList<IInstallableComponent> AvailableInstallableComponents { get; private set; }

        public static IList<IInstallableComponent> PreReqComponents { get; private set; }

        public static string ProgramFilesX86
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86); }
        }
    }
}
