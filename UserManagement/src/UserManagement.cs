/*
 * Command-line tool that adds, modifies or deletes user and group entries under
 * configuration/accessControl in an XML file. The file's location comes from an install-directory
 * registry value. Main parses dash-prefixed key/value pairs and dispatches to addUser, modifyUser
 * or deleteUser. addUser first confirms the account exists, either locally through the WinNT
 * provider or in Active Directory, and only then lets WriteToServerXML append the entry. Results
 * are written to the console as codes from UserManagementErrors, with Environment.ExitCode set to
 * 1 on failure, so callers read stdout and the exit code rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.Net.NetworkInformation;
using System.Xml;
using System.Security.Principal;
using Microsoft.Win32;
using Licensing.Common;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.Threading;

namespace SyleVel
{
    public static partial class UserManagement
    {
        /// <summary>
        /// getUserPrivilegeandType maps role names to these privilege/type pairs, and the chosen
        /// pair is stored in the entry's privileges and type attributes.
        /// </summary>
        private const string PRIVILEGE_ADMIN = "admin";
        private const string PRIVILEGE_ADMIN_READONLY = "admin.readonly";
        private const string TYPE_DOMAIN_USER = "domain-user";
        private const string TYPE_DOMAIN_ADMIN = "domain-admin";
        private const string TYPE_DOMAIN_GROUP_ADMIN = "domain-admin-group";
        private const string TYPE_DOMAIN_USER_GROUP = "domain-user-group";
        /// <summary>
        /// getServerXmlPath tries these two key paths, the second being the Wow6432Node view.
        /// LS_INSTALL_DIRECTORY names the value that holds the install folder.
        /// </summary>
        private const string LS_REG_IDENTIFIER = "SOFTWARE\\Obrotro\\LicenseServer\\Install";
        private const string LS_REG_IDENTIFIER_WOW64 = "SOFTWARE\\Wow6432Node\\Obrotro\\LicenseServer\\Install";
        private const string LS_INSTALL_DIRECTORY = "LS_Install_Dir";

        #region public api
        /// <exception>Not Expected to Throw any exception from this method</exception>
        public static int FindIndexOfWord(string text, string word)
        {
            // Finds word as a whole dot-separated label followed by a dot, case-insensitively. It
            // returns 0 when word is the first label, otherwise the index just past the preceding
            // dot, else -1. Example: text "corp.pk.com" with word "pk" finds ".pk." at 4 and
            // returns 5. Word "com" returns -1 because the last label has no trailing dot.
            if (text.ToLower().IndexOf((word.ToLower())+".") == 0)
            {
                return 0;
            }
            if (text.ToLower().IndexOf("."+(word.ToLower())+".") > 0)
            {
                return (text.ToLower().IndexOf("." + (word.ToLower())+".") + 1);
            }
            return -1;
        }

        public static string FriendlyDomainToLdapDomain(string friendlyDomainName)
        {
            string ldapDomainName = null;

            // A name containing a dot is taken as already in DNS form and returned without
            // contacting the directory.
            if (friendlyDomainName.Contains("."))
            {
                return friendlyDomainName;
            }
            
            try
            {
                // Resolves a short domain name such as "PK" to the domain's DNS name such as
                // "pk.com". Any failure is logged and the input is handed back unchanged, so
                // callers still get a string to work with.
                ldapDomainName = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, friendlyDomainName))
                    .Name;
            }
            catch (Exception  ex)
            {
                // Log the error
                Log.TraceException(ex);
                // return the original domain name itself
                ldapDomainName = friendlyDomainName;
            }

            return ldapDomainName;
        }

        /// <param name="domain">can be in friendly or LDAP format.</param>
        public static string GetFQDN(string domain)
        {
            //IP Dns DomainName give us the local machine domain name in LDAP format.
            if (domain.Trim() == "")
            {
                return "";
            }
            // This is the machine's own DNS domain suffix, used below to qualify short names.
            string dnsDomainName = (IPGlobalProperties.GetIPGlobalProperties()).DomainName;
            if (domain.Contains("."))
            {
                return domain;
            }
            else
            {
                // A short name that matches a label of the machine's suffix keeps that label
                // onward, so "pk" with suffix "corp.pk.com" gives "pk.com". Otherwise the suffix
                // is appended, so "hr" gives "hr.corp.pk.com".
                if (FindIndexOfWord(dnsDomainName, domain) >= 0)
                {
                    return dnsDomainName.Substring(FindIndexOfWord(dnsDomainName, domain));
                }
                else
                {
                    return domain + "." + dnsDomainName;
                }
            }
        }

        /// <summary>
        /// Other apis of using active directory do not 
        /// check the nested groups. So had to use this api.
        /// </summary>
        public static bool IsDomainUser(string user, string domain, ref bool exceptionInContactingAD)
        {
            try
            {
                string defaultNamingContext= ""; //DC=PK,DC=COM Obtained from above.
                char[] splitCharacter = new char[] { '.' };
                string dnsDomainName ="";
                dnsDomainName = FriendlyDomainToLdapDomain(domain);//pk.com in LDAP format.
                // Builds the LDAP base from the DNS name. "pk.com" becomes "DC=pk,DC=com," and the
                // trailing comma is cut off just after the loop.
                foreach (string dnsPart in dnsDomainName.Split(splitCharacter))
                {
                    defaultNamingContext += "DC=" + dnsPart + ",";
                }
                defaultNamingContext = defaultNamingContext.Substring(0, defaultNamingContext.Length - 1);
                PrincipalContext domainContext = new PrincipalContext(ContextType.Domain, dnsDomainName, defaultNamingContext);
                UserPrincipal userPrincipal = new UserPrincipal(domainContext);
                // Only SamAccountName is set on the query-by-example principal, so the searcher
                // matches the account by its logon name alone.
                userPrincipal.SamAccountName = user;
                PrincipalSearcher search = new PrincipalSearcher(userPrincipal);
                // FindOne gives null when nothing matches, and the type test is false for null.
                if (search.FindOne() is UserPrincipal)
                {
                    return true;
                }

                // When no user matches, the same name is tried as a group, so domain groups also
                // count as valid principals.
                if (GroupPrincipal.FindByIdentity(domainContext, user) != null)
                {
                    return true;
                }
                return false;
            }
            catch(Exception ex) 
            {
                // Log the error.
                Log.TraceException(ex);
                // The error indicates some active directory exception occured.
                exceptionInContactingAD = true;
                // Indicate the error and exit.
                Console.Write(UserManagementErrors.ERROR_ACTIVE_DIRECTORY_ACCOUNT_RESOLUTION_FAILED);
                // The ref flag is set alongside the console message and exit code, so addUser
                // knows the error was already reported and does not print a second message.
                Environment.ExitCode = 1;
                return false;
            }
        }

        public static bool IsLocalUserOrGroup(string userOrGroup)
        {
            if (userOrGroup == null)
            {
                return false;
            }
            // Enumerates the local computer's children through the WinNT provider. Only entries of
            // schema class User or Group are compared, case-insensitively, against the bare name
            // with no machine prefix.
            using (DirectoryEntry localComputerHandle = new DirectoryEntry(string.Format("WinNT://{0},computer", Environment.MachineName)))
            {
                foreach (DirectoryEntry child in localComputerHandle.Children)
                {
                    if (child.SchemaClassName == "User" || child.SchemaClassName == "Group")
                    {
                        if (child.Name.ToUpper() == userOrGroup.ToUpper())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static void WriteToServerXML(string userOrGroup, string role, 
            string firstName, string lastName, string serverXmlFileName)
        {
            Log.TraceEntryExit("Entry");
            // 1. load xml.
            if (string.IsNullOrEmpty(serverXmlFileName))
            {
                // An empty path, which getServerXmlPath returns when the registry value is
                // missing, is reported as a generic error without touching any file.
                Console.Write(UserManagementErrors.ERROR);
                Environment.ExitCode = 1;
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver set, Load does not fetch external resources such as DTDs referenced
            // from the file.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(serverXmlFileName);
            }catch(Exception ex) 
            {
                // Log the error.
                Log.TraceException(ex);
                Console.Write(UserManagementErrors.ERROR_EXCEPTION);
                Environment.ExitCode = 1;
                return;
            }
            XmlNode accessControlNode = xmlDoc.SelectSingleNode("configuration/accessControl");

            // 2. check div and user name.
            bool userNameAlreadyExists = false;
            // Duplicate check: both ids are split at the first backslash, and an id without one
            // gets an empty domain. Names compare case-insensitively and domains compare after
            // FriendlyDomainToLdapDomain, so "PK\bob" and "pk.com\BOB" count as the same account.
            // Short domain names may trigger a directory lookup for each entry.
            foreach (XmlNode entry in accessControlNode.ChildNodes)
            {
                string domain = userOrGroup.IndexOf("\\") >= 0 ? userOrGroup.Substring(0, userOrGroup.IndexOf("\\")) : "";
                string entryDomain = entry.Attributes["id"].Value.IndexOf("\\") >= 0 ? entry.Attributes["id"].Value.Substring(0, entry.Attributes["id"].Value.IndexOf("\\")) : "";

                string userName = userOrGroup.Substring(userOrGroup.IndexOf("\\") + 1);
                string entryUserName = entry.Attributes["id"].Value.Substring(entry.Attributes["id"].Value.IndexOf("\\") + 1);

                if (string.Equals(userName, entryUserName, StringComparison.OrdinalIgnoreCase) && string.Equals(UserManagement.FriendlyDomainToLdapDomain(domain),
                    UserManagement.FriendlyDomainToLdapDomain(entryDomain), StringComparison.OrdinalIgnoreCase))
                {
                    userNameAlreadyExists = true;
                    break;
                }
                userNameAlreadyExists = false;
            }

            try
            {
                if (!userNameAlreadyExists)
                {
                    // 2.2 copy the user entry
                    // The user will be added to the server.xml.
                    XmlNode accessControl = xmlDoc.SelectSingleNode("configuration/accessControl");
                    // The new element stores the id upper-cased, the placeholder password "-N/A-"
                    // and passwordExpired false. It is appended after the existing entries and the
                    // file is saved at once.
                    XmlElement userElement = xmlDoc.CreateElement("user");

                    string privilege;
                    string type;
                    getUserPrivilegeandType(role, out privilege, out type);
                    userElement.SetAttribute("firstName", firstName);
                    userElement.SetAttribute("id", userOrGroup.ToUpper());
                    userElement.SetAttribute("lastName", lastName);
                    userElement.SetAttribute("password", "-N/A-");
                    userElement.SetAttribute("passwordExpired", "false");
                    userElement.SetAttribute("privileges", privilege);
                    userElement.SetAttribute("type", type);
                    accessControl.AppendChild(userElement);
                    xmlDoc.Save(serverXmlFileName);
                    Console.Write(UserManagementErrors.SA_USER_ADDED);
                }
                else
                {
                    // The existing entry is left untouched and the attempt is reported as a
                    // failure.
                    Console.Write(UserManagementErrors.ERROR_USER_ALREADY_EXISTS);
                    Environment.ExitCode = 1;
                }
            }catch(Exception ex)
            {
                // Log the error.
                Log.TraceException(ex);
                Console.Write(UserManagementErrors.ERROR_EXCEPTION);
                Environment.ExitCode = 1;
                return;
            }
            Log.TraceEntryExit("Exit");
        }
        #endregion

        #region private api

        private static void getUserPrivilegeandType(string role, out string privilege, out string type)
        {
            // These defaults apply to any role not listed below, including null and differently
            // cased names such as "Admin", giving read-only domain-user rights.
            privilege = PRIVILEGE_ADMIN_READONLY;
            type = TYPE_DOMAIN_USER;
            switch(role)
            {
                case "admin":
                privilege = PRIVILEGE_ADMIN;
                type = TYPE_DOMAIN_ADMIN;
                break;
                case "user":
                privilege = PRIVILEGE_ADMIN_READONLY;
                type = TYPE_DOMAIN_USER;
                break;
                case "adminGroup":
                privilege = PRIVILEGE_ADMIN;
                type = TYPE_DOMAIN_GROUP_ADMIN;
                break;
                case "userGroup":
                privilege = PRIVILEGE_ADMIN_READONLY;
                type = TYPE_DOMAIN_USER_GROUP;
                break;
            }
        }
        #endregion

        #region Entry Point

        private static void Main(string[] args)
        {
            // Should Always Log Exception as this is entry point of this .NET assembly.
            try
            {
                Dictionary<string, string> options = new Dictionary<string, string>();
                // At least one key/value pair is required. The first argument, minus its leading
                // dash, selects the operation.
                if (args.Count() < 2)
                {
                    Console.Write(UserManagementErrors.ERROR);
                    Environment.ExitCode = 1;
                    return;
                }
                string option = args[0].Substring(1);

                // Arguments are read as "-key value" pairs from the start, so the operation's own
                // argument lands under its name. For example, "-useradd PK\bob -Role admin" gives
                // option "useradd" and options {useradd: "PK\bob", Role: "admin"}. Parsing stops
                // at a key with no value or a token without a dash. A repeated key makes
                // Dictionary.Add throw, which the outer catch reports as ERROR_EXCEPTION.
                for (int j = 0, argsCount = args.Length; j < argsCount; j += 2)
                {
                    if (j + 1 >= args.Length || !args[j].StartsWith("-"))
                    {
                        break;
                    }
                    string key = args[j].Substring(1);
                    options.Add(key, args[j + 1]);
                }
                switch (option)
                {
                    case "useradd":
                        string nameValue;
                        // Names are passed only when both firstName and lastName were given;
                        // otherwise addUser's "-N/A-" defaults fill both. A missing required key
                        // such as Role throws KeyNotFoundException, which ends in the outer catch.
                        if (options.TryGetValue("firstName", out nameValue) && options.TryGetValue("lastName", out nameValue))
                        {
                            addUser(options["useradd"], options["Role"], options["firstName"], options["lastName"]);
                        }
                        else
                        {
                            addUser(options["useradd"], options["Role"]);
                        }
                        break;

                    case "userdel":
                        deleteUser(options["userdel"], getServerXmlPath());
                        break;

                    case "usermod":
                        modifyUser(options["usermod"], options["Role"], getServerXmlPath());
                        break;

                    default:
                        ShowHelp();
                        break;
                }
            }
            catch(Exception ex)
            {
                // Log the error and then return to the calling process.
                // No Exception should move here as only one call is 
                // being made to use this functionality from other process.
                // So trace entry-exit will not log as we are failing 
                // before that.
                Log.TraceException(ex);
                // Indicate the error.
                Console.Write(UserManagementErrors.ERROR_EXCEPTION);
                Environment.ExitCode = 1;
            }
            // Pauses briefly after the result has been written, before the process exits.
            Thread.Sleep(500);
        }

        public static void modifyUser(string userName, string role, string serverXmlFileName)
        {
            if (string.IsNullOrEmpty(serverXmlFileName))
            {
                Console.Write(UserManagementErrors.ERROR);
                Environment.ExitCode = 1;
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(serverXmlFileName);
            }catch(Exception ex) 
            {
                // Log the error.
                Log.TraceException(ex);
                Console.Write(UserManagementErrors.ERROR_EXCEPTION);
                Environment.ExitCode = 1;
                return;
            }
                bool userIsPresent = false;
                XmlNode accessControlNode = xmlDoc.SelectSingleNode("configuration/accessControl");
                foreach (XmlNode child in accessControlNode.ChildNodes)
                {
                    // Matches the whole id, domain part included, case-insensitively, so "PK\bob"
                    // does not match an entry stored as "PK.COM\BOB", unlike the duplicate check
                    // in WriteToServerXML. Only the first match is updated, and the file is saved
                    // straight away.
                    if (string.Equals(userName, child.Attributes["id"].Value, StringComparison.OrdinalIgnoreCase))
                    {
                    string privilege;
                    string type;
                    getUserPrivilegeandType(role, out privilege, out type);
                    child.Attributes["privileges"].Value = privilege;
                    child.Attributes["type"].Value = type;
                    xmlDoc.Save(serverXmlFileName);
                    userIsPresent = true;
                    Console.Write(UserManagementErrors.SA_USER_MODIFIED);
                    break;
                }
                }
            if (!userIsPresent)
            {
                Console.Write(UserManagementErrors.ERROR_NO_SUCH_USER);
                Environment.ExitCode = 1;
            }
        }

        public static void deleteUser(string userName, string serverXmlFileName)
        {
            if (string.IsNullOrEmpty(serverXmlFileName))
            {
                Console.Write(UserManagementErrors.ERROR);
                Environment.ExitCode = 1;
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(serverXmlFileName);
            }catch(Exception ex) 
            {
                // Log the error.
                Log.TraceException(ex);
                Console.Write(UserManagementErrors.ERROR_EXCEPTION);
                Environment.ExitCode = 1;
                return;
            }
                bool userExists = false;
                XmlNode accessControlNode = xmlDoc.SelectSingleNode("configuration/accessControl");
                foreach (XmlNode child in accessControlNode.ChildNodes)
                {
                    // Only the first matching entry is removed and saved. The break is needed
                    // because removing a node changes ChildNodes while the loop is enumerating it.
                    if (string.Equals(userName, child.Attributes["id"].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        child.ParentNode.RemoveChild(child);
                        xmlDoc.Save(serverXmlFileName);
                        Console.Write(UserManagementErrors.SA_USER_DELETED);
                        userExists = true;
                        break;
                    }
                }
            if (!userExists)
            {
                Console.Write(UserManagementErrors.ERROR_NO_SUCH_USER);
                Environment.ExitCode = 1;
            }
        }

        private static void addUser(string userNameOrGroupName, string role, string firstName="-N/A-", string lastName="-N/A-")
        {
            // Splits "DOMAIN\name" at the first backslash, and the domain part decides which
            // account store is checked.
            string userNameWithoutDomain = userNameOrGroupName.Substring(userNameOrGroupName.IndexOf("\\") + 1);
            string domain = userNameOrGroupName.Substring(0, userNameOrGroupName.IndexOf("\\"));

            // The built-in Administrators group is written without any account lookup.
            if (string.Equals(userNameOrGroupName, "BUILTIN\\Administrators", StringComparison.OrdinalIgnoreCase))
            {
                WriteToServerXML(userNameOrGroupName, role, firstName, lastName, getServerXmlPath());
                return;
            }
            // A domain part equal to the machine name (case-insensitive) means a local account,
            // which is checked through the WinNT provider instead of Active Directory.
            if (Environment.MachineName.ToUpper() == domain.ToUpper())
            {
                if (IsLocalUserOrGroup(userNameWithoutDomain))
                {
                    WriteToServerXML(userNameOrGroupName, role, firstName, lastName, getServerXmlPath());
                    return;
                }
                else
                {
                    // The domain is local, yet user account is not available.
                    Console.Write(UserManagementErrors.ERROR_NO_SUCH_USER);
                    Environment.ExitCode = 1;
                    return;
                }
            }
            else
            {
                bool exceptionInContactingAD=false;
                if (IsDomainUser(userNameWithoutDomain, domain, ref exceptionInContactingAD))
                {
                    WriteToServerXML(userNameOrGroupName, role, firstName, lastName, getServerXmlPath());
                    return;
                }
                else
                {
                    // If the directory could not be reached, IsDomainUser has already printed its
                    // error and set the exit code, so nothing more is written.
                    if (!exceptionInContactingAD)
                    {
                        Console.Write(UserManagementErrors.ERROR_NO_SUCH_USER);
                        Environment.ExitCode = 1;
                    }
                    return;
                }
            }
        }

        public static string getServerXmlPath()
        {
            // Reads the install directory from HKLM using the two key paths and appends
            // conf\server.xml. If the key or value is missing the result stays empty, and
            // WriteToServerXML, modifyUser and deleteUser all reject that with ERROR.
            RegistryHelper registryHelper = new RegistryHelper(Registry.LocalMachine);
            string serverXmlPath = string.Empty;
            if (registryHelper.OpenSubKey(LS_REG_IDENTIFIER, LS_REG_IDENTIFIER_WOW64, false))
            {
                string value = string.Empty;
                if (registryHelper.GetValue(LS_INSTALL_DIRECTORY, out value))
                {
                    serverXmlPath = Path.Combine(value, @"conf\server.xml");
                }
            }
            return serverXmlPath;
        }
        #endregion
    }
}
