/*
 * Prints the usage text of UserManagement: the three command forms, the four values of -Role and
 * which account names are accepted.
 */
using System;

namespace SyleVel
{
    public static partial class UserManagement
    {
        /// <summary>
        /// Prints the options Main accepts.
        /// </summary>
        private static void ShowHelp()
        {
            Console.WriteLine("Adds, modifies and deletes the License Server users and groups held in conf\\server.xml.");
            Console.WriteLine();
            // Only -useradd takes the optional first and last name; -usermod changes just the
            // role, and -userdel takes the account alone.
            Console.WriteLine("UserManagement.exe -useradd DOMAIN\\name -Role admin|user|adminGroup|userGroup [-firstName F -lastName L]");
            Console.WriteLine("UserManagement.exe -usermod DOMAIN\\name -Role admin|user|adminGroup|userGroup");
            Console.WriteLine("UserManagement.exe -userdel DOMAIN\\name");
            Console.WriteLine();
            Console.WriteLine("  -Role admin       administrator (domain-admin)");
            Console.WriteLine("  -Role user        read-only user (domain-user)");
            Console.WriteLine("  -Role adminGroup  group of administrators (domain-admin-group)");
            Console.WriteLine("  -Role userGroup   group of read-only users (domain-user-group)");
            // The domain part of the account says where it is looked up, and the last line states
            // that an account that does not exist is not added.
            Console.WriteLine("DOMAIN is an Active Directory domain, this computer's name for a local account, or BUILTIN for");
            Console.WriteLine("BUILTIN\\Administrators. An account is added only if it exists.");
        }
    }
}
