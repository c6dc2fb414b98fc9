namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{   
    public static class AccountUtil
    {
        public static string GetUserName(string userAccount)
        {
            // With no backslash, LastIndexOf gives -1, so the start becomes 0; for "CORP\bob" it
            // is 5, yielding "bob".
            var userNameStart = userAccount.LastIndexOf('\\') + 1;

            if (userNameStart <= 0)
            {
                return userAccount;
            }

            return userAccount.Substring(userNameStart, userAccount.Length - userNameStart);
        }

        public static string GetDomainName(string userAccount)
        {
            var userNameStart = userAccount.LastIndexOf('\\');

            if (userNameStart < 0)
            {
                return string.Empty;
            }

            return userAccount.Substring(0, userNameStart);
        }

        public static string CreateAccount(string userName, string domainName)
        {
            // CreateAccount("OLD\bob", "NEW") gives "NEW\bob"; a null or empty domain gives just
            // "bob".
            var name = GetUserName(userName);
                        
            if (string.IsNullOrEmpty(domainName))
            {
                return name;
            }

            return domainName + "\\" + name;
        }
    }
}
