using System.Collections.Generic;
using System.IO;

namespace Licensing.Common
{
    /// <summary>
    /// The choices of one run: ports, firewall, analytics and renewal options, install folder,
    /// cluster and logging. The installer keeps some of them in Burn variables by overriding the
    /// virtual members.
    /// </summary>
    public class UserPreferences
    {
        private string _installLocation = Path.Combine(InstallationEnvironment.ProgramFilesX86, "Obrotro");

        /// <summary>
        /// License server port, default 27000.
        /// </summary>
        public long? LSPort { get; set; } = 27000;

        /// <summary>
        /// Vendor daemon port, default 27001.
        /// </summary>
        public long? VDPort { get; set; } = 27001;

        /// <summary>
        /// Web Services for Licensing port, default 8080.
        /// </summary>
        public long? WSLPort { get; set; } = 8080;

        /// <summary>
        /// License Administration Console port; not validated, 0 means the default.
        /// </summary>
        public long? LACPort { get; set; }

        /// <summary>
        /// The ports read from the installed server; on an upgrade its running services hold them.
        /// </summary>
        public HashSet<long> InstalledPorts { get; } = new HashSet<long>();

        public bool ConfigureFirewall { get; set; } = true;

        public bool ConfigureLater { get; set; }

        /// <summary>
        /// Null while no analytics choice has been made; the options file is then left as it is.
        /// </summary>
        public AnalyticsOptIn? AnalyticsOptInPreference { get; set; }

        public SARenewalOptIn SARenewalOptInPreference { get; set; }

        public bool ConfigureAnalyticsOnly { get; set; }

        public bool ReadAnalyticsOnly { get; set; }

        public DisplayMode DisplayMode { get; set; }

        public string LogFile { get; set; }

        public string LogPath { get; set; } = Path.GetTempPath();

        public virtual string InstallLocation
        {
            get { return _installLocation; }
            set { _installLocation = value; }
        }

        /// <summary>
        /// The root of the install folder, such as "C:\", in the form cluster drives are named.
        /// </summary>
        public string InstallationDrive
        {
            get { return Path.GetPathRoot(InstallLocation); }
        }

        public virtual bool IsClusterInstallation { get; set; }

        public virtual string ClusterGroupName { get; set; }

        public virtual bool IsClusterLastNode { get; set; }

        public ClusterGroup CurrentGroup { get; set; }
    }
}
