// Stand-in for System.DirectoryServices.AccountManagement (Active Directory), which Mono lacks. It holds only the
// members 001 UserManagement calls and answers from accounts.txt beside this assembly: a domain is reachable when
// the list names it, and an account is found when its domain, kind and name are listed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain = 1
    }

    /// <summary>
    /// A connection to a domain: the accounts the list holds for it.
    /// </summary>
    public class PrincipalContext
    {
        internal readonly List<string[]> Accounts;

        /// <summary>
        /// The domain is matched by its first label, so "EXAMPLE" and "example.com" are the same
        /// domain. Throws when the list names no account of the domain, as an unreachable domain
        /// controller does.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name, string container)
        {
            string domain = (name ?? string.Empty).Split('.')[0];
            string listFile = Path.Combine(Path.GetDirectoryName(typeof(PrincipalContext).Assembly.Location), "accounts.txt");
            Accounts = File.ReadAllLines(listFile)
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length == 3 && string.Equals(fields[0], domain, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (Accounts.Count == 0)
            {
                throw new InvalidOperationException(string.Format("The server could not be contacted: domain '{0}'.", name));
            }
        }

        internal bool Holds(string kind, string samAccountName)
        {
            return Accounts.Any(fields => fields[1] == kind && string.Equals(fields[2], samAccountName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public abstract class Principal
    {
        protected Principal(PrincipalContext context)
        {
            Context = context;
        }

        public PrincipalContext Context { get; private set; }

        public string SamAccountName { get; set; }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context) : base(context)
        {
        }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context) : base(context)
        {
        }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return context.Holds("group", identityValue) ? new GroupPrincipal(context) { SamAccountName = identityValue } : null;
        }
    }

    /// <summary>
    /// Finds the user whose name is the filter's SamAccountName (UserManagement searches users only).
    /// </summary>
    public class PrincipalSearcher
    {
        private readonly Principal _queryFilter;

        public PrincipalSearcher(Principal queryFilter)
        {
            _queryFilter = queryFilter;
        }

        public Principal FindOne()
        {
            return _queryFilter.Context.Holds("user", _queryFilter.SamAccountName)
                ? new UserPrincipal(_queryFilter.Context) { SamAccountName = _queryFilter.SamAccountName }
                : null;
        }
    }
}
