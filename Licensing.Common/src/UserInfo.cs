using System.Security.Principal;

namespace Licensing.Common
{
    /// <summary>
    /// The account the process runs as.
    /// </summary>
    public class UserInfo
    {
        internal UserInfo(WindowsIdentity identity)
        {
            // Windows names the account "DOMAIN\name"; a name without a domain keeps an empty one.
            string fullName = identity.Name ?? string.Empty;
            int separator = fullName.IndexOf('\\');
            Domain = separator >= 0 ? fullName.Substring(0, separator) : string.Empty;
            Name = fullName.Substring(separator + 1);
            IsSystem = identity.IsSystem;
            IsAdmin = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public string Name { get; private set; }

        public string Domain { get; private set; }

        public bool IsSystem { get; private set; }

        public bool IsAdmin { get; private set; }
    }
}
