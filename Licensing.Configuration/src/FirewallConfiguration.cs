/*
 * Builds the argument string for a netsh advfirewall "add rule" command, runs netsh hidden with
 * standard error redirected, waits for it to exit and logs the exit code and error text.
 * AddException drives the work, and createArguments does the formatting. Before formatting,
 * createArguments strips double quotes from the rule name and program path, and strips quotes and
 * whitespace from the ports. Exceptions raised while building or running the command are logged
 * and turned into false, while a non-zero netsh exit code is only logged.
 */
using System;
using System.Diagnostics;
using System.Text;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;

namespace Licensing.Configuration
{    
    // This class adds firewall rules by running netsh.
    class FirewallConfiguration
    {
        public FirewallConfiguration() 
        {
           
        }

    /// <summary>
    /// This method add the firewall rule for given application path
    /// </summary>
    /// <param name="ruleName">Name of the rule</param>
    /// <param name="applicationPath">Exact path of application with file name</param>
    /// <param name="ports">single port or range of ports, if it is empty 
    /// no action is taken as per port</param>
    /// <param name="description">Description of the rule; it is not passed to netsh</param>
    /// <param name="protocol">TCP/UDP</param>
    /// <param name="dir">IN/OUT</param>
    /// <param name="action">Allow/Block</param>
    /// <returns>true if the netsh command was run and false other wise.</returns>
        public bool AddException(string ruleName,
                                string applicationPath,
                                string ports,
                                string description,
                                FirewallProtocol protocol,
                                FirewallRuleDirection dir,
                                Action action)
        {
            // Any exception here, such as netsh failing to start, is logged and gives false. The
            // exit code is never checked, so a rule netsh rejected still returns true.
            try
            {
                string arguments = createArguments(ruleName,
                                                    applicationPath,
                                                    ports,
                                                    description,
                                                    protocol,
                                                    dir,
                                                    action);
                // UseShellExecute must be false for RedirectStandardError to be allowed, and
                // CreateNoWindow keeps the console hidden.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "netsh",
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    Arguments = arguments
                };

                Process netshProc = new Process
                {
                    StartInfo = psi
                };

                Log.TraceInfo("Executing {0} {1}", psi.FileName, psi.Arguments);
                netshProc.Start();
                // There is no timeout, so this call blocks until netsh exits.
                netshProc.WaitForExit();
                // The error stream is read only after exit, and its text goes into the same log
                // line as the exit code.
                Log.TraceInfo("PostInstallConfigHelper: Exit error code for NetShProc is {0}, Error message : {1}", netshProc.ExitCode, netshProc.StandardError.ReadToEnd());
                netshProc.Close();
            }
            catch (Exception e)
            {
                Log.TraceException(e);
                return false;
            }
            return true;
        }
        /// <summary>
        /// This method will create command that 
        /// we need to execute for adding firewall rule
        /// </summary>
        private string createArguments(string ruleName,
                                                string applicationPath,
                                                string ports, 
                                                string description,
                                                FirewallProtocol protocol,
                                                FirewallRuleDirection dir,
                                                Action action)
        {
            StringBuilder args = new StringBuilder();
            // Name and path are later wrapped in double quotes. A quote left inside them would
            // close the quoted value early and split the netsh argument.
            ruleName = removeQuotes(ruleName);
            applicationPath = removeQuotes(applicationPath);
            // The localport value is written without quotes, so whitespace is stripped too. For
            // example, "80, 443" becomes "80,443". A ports value made only of spaces becomes empty
            // and takes the branch without localport.
            ports = removeQuotesAndWhitespace(ports);
            String prot = "tcp";
            // Enum names are lower-cased: UDP gives "udp" and ANY gives "any". Every other value,
            // TCP included, gives "tcp".
            switch (protocol)
            {
                case FirewallProtocol.UDP:
                    prot = FirewallProtocol.UDP.ToString().ToLower();
                    break;
                case FirewallProtocol.ANY:
                    prot = FirewallProtocol.ANY.ToString().ToLower();
                    break;
                default:
                    prot = FirewallProtocol.TCP.ToString().ToLower();
                    break;
               
            }
            
            String direction = "in";
            // Only OUT changes the direction, and any other value stays "in".
            if (dir == FirewallRuleDirection.OUT)
            {
                direction = FirewallRuleDirection.OUT.ToString().ToLower();
            }
            
            String act = "allow";
            // Only Action.Block yields "block", and every other value means "allow".
            if (action == Action.Block)
            {
                act = Action.Block.ToString().ToLower();
            }
            // Null or empty ports leave out localport, so the rule covers the program on all
            // ports.
            if (!string.IsNullOrEmpty(ports))
            {
                // For example, name "Lic Server", program C:\app\srv.exe, ports "5093", UDP, IN
                // and Allow give: advfirewall firewall add rule name="Lic Server" dir=in
                // action=allow protocol=udp program="C:\app\srv.exe" localport=5093 enable=yes,
                // with a trailing space.
                args.AppendFormat("advfirewall firewall add rule name=\"{0}\" dir={1} action={2} protocol={3} program=\"{4}\" localport={5} enable=yes ",
                                                            ruleName,
                                                            direction,
                                                            act,
                                                            prot,
                                                            applicationPath,
                                                            ports);
            }
            else
            {
                 args.AppendFormat("advfirewall firewall add rule name=\"{0}\" dir={1} action={2} protocol={3} program=\"{4}\" enable=yes ",
                                                            ruleName,
                                                            direction,
                                                            act,
                                                            prot,
                                                            applicationPath);
            }
            return args.ToString();
        }

        private static string removeQuotes(string value)
        {
            // Null passes through unchanged, and AppendFormat then writes it as an empty value.
            return value == null ? null : value.Replace("\"", string.Empty);
        }

        private static string removeQuotesAndWhitespace(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Each character is kept only if it is neither a double quote nor whitespace, so "\"
            // 8080 \"" becomes "8080".
            StringBuilder cleaned = new StringBuilder();
            foreach (char ch in value)
            {
                if (ch != '"' && !char.IsWhiteSpace(ch))
                {
                    cleaned.Append(ch);
                }
            }
            return cleaned.ToString();
        }
    }
}
