/*
 * End-to-end tests of the configuration tool, each run through InstalledServer. That helper
 * installs the license server script in a fresh folder with its own registry and puts the sc and
 * netsh scripts on PATH. Tests pass /NAME=value arguments, then check the exit code, the error
 * text, and the files written in that folder: the options file, server.xml, netsh.rules and
 * sc.state. Refusal tests read a file before the run and compare it after, to show that a refused
 * run changed nothing.
 */
using System.IO;
using Xunit;

namespace Configuration.Tool.Tests
{
    /// <summary>
    /// The configuration tool's modes, each started from Main as the installer starts it, against the
    /// License Server stand-in.
    /// </summary>
    public class ConfigurationToolTests
    {
        /// <summary>
        /// These paths are relative to the server folder, as InstalledServer.Read takes them.
        /// </summary>
        private const string OptionsFile = "ls/licenses/OBROTRO.opt";
        private const string ServerXml = "ls/conf/server.xml";

        [Fact]
        public void AnalyticsOnly_RewritesTheOptionsFileWithTheChoice()
        {
            using (InstalledServer server = new InstalledServer())
            {
                Assert.Equal(0, server.Tool("/CEIPONLY=1", "/CEIPOPTIN=Diagnostic").ExitCode);
                string options = server.Read(OptionsFile);
                Assert.Contains("#OBROTRO CEIP DIAG", options);
                // The install-time NONE line must be replaced, not left beside the new choice.
                Assert.DoesNotContain("#OBROTRO CEIP NONE", options);
                // Both identifiers must be 32 lowercase hexadecimal digits.
                Assert.Matches("#OBROTRO LSINFO [0-9a-f]{32}", options);
                Assert.Matches("#OBROTRO LSINFO_UNID [0-9a-f]{32}", options);
            }
        }

        [Fact]
        public void AnalyticsOnly_RefusesAnUnknownChoice()
        {
            using (InstalledServer server = new InstalledServer())
            {
                // The file is read before the run, so equality afterwards shows the refused choice
                // wrote nothing.
                string before = server.Read(OptionsFile);
                Assert.Equal(224, server.Tool("/CEIPONLY=1", "/CEIPOPTIN=Sometimes").ExitCode); // IncorrectArgs
                Assert.Equal(before, server.Read(OptionsFile));
            }
        }

        [Fact]
        public void ReadAnalytics_ReadsTheChoiceBackFromTheOptionsFile()
        {
            using (InstalledServer server = new InstalledServer())
            {
                // The options file is overwritten with just the UNID line, so the value read back
                // can only come from it.
                File.WriteAllText(Path.Combine(server.Folder, OptionsFile), "#OBROTRO CEIP UNID\n");
                // /log sends the tool's log to read.log, where the assert below looks for the
                // returned value.
                Assert.Equal(0, server.Tool("/READCEIP=1", "/log=" + Path.Combine(server.Folder, "read.log")).ExitCode);
                Assert.Contains("ReadOptionFileAnalytics returned Unidentified", server.Read("read.log"));
            }
        }

        /// <summary>
        /// Every step runs against the stand-ins up to the services, which Mono's ServiceController cannot start.
        /// </summary>
        [Fact]
        public void SilentConfiguration_WritesPortsFirewallAnalyticsRenewalAndStartupTypes()
        {
            using (InstalledServer server = new InstalledServer())
            {
                // /NO_FIREWALL=0 asks for firewall rules, which is why netsh.rules is checked
                // below.
                server.Tool("/LSPORT=27010", "/VDPORT=27011", "/WSLPORT=8090", "/NO_FIREWALL=0",
                    "/CEIPOPTIN=Unidentified", "/SARENEWALOPTIN=Install");
                Assert.Contains("<licenseServer port=\"27010\">", server.Read(ServerXml));
                Assert.Contains("<daemon name=\"OBROTRO\" port=\"27011\" />", server.Read(ServerXml));
                Assert.Contains("Listen 8090", server.Read("ls/WebServices/Apache/conf/httpd.conf"));
                // Each rule line ends in a newline, so splitting gives one piece more than the
                // count: three rules are expected.
                Assert.Equal(3, server.Read("netsh.rules").Split('\n').Length - 1);
                Assert.Contains("localport=8090", server.Read("netsh.rules"));
                Assert.Contains("#OBROTRO CEIP UNID", server.Read(OptionsFile));
                Assert.Contains("<SARenewalConfigOptions>Install</SARenewalConfigOptions>", server.Read("ls/WebServices/SimpleLicenseServiceConfig.xml"));
                // The sc script records each service's startup type, and all three must be auto,
                // in this order.
                Assert.Equal("Obrotro Licensing=auto\nObrotroWebServicesForLicensing=auto\nGalretiaLSPortSvc=auto\n", server.Read("sc.state"));
            }
        }

        [Fact]
        public void SilentConfiguration_RefusesAMissingPort()
        {
            using (InstalledServer server = new InstalledServer())
            {
                string before = server.Read(ServerXml);
                // WSLPORT is left out, and /NO_FIREWALL and 1 are passed as separate arguments.
                var result = server.Tool("/LSPORT=27010", "/VDPORT=27011", "/NO_FIREWALL", "1", "/CEIPOPTIN=None");
                Assert.Equal(224, result.ExitCode); // IncorrectArgs
                Assert.Contains("The command-line arguments are not valid.", result.Error);
                Assert.Equal(before, server.Read(ServerXml));
            }
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("70000")]
        public void SilentConfiguration_RefusesAnInvalidPort(string port)
        {
            using (InstalledServer server = new InstalledServer())
            {
                var result = server.Tool("/LSPORT=" + port, "/VDPORT=27011", "/WSLPORT=8090", "/NO_FIREWALL=1");
                Assert.Equal(205, result.ExitCode); // LSPortInvalid
                Assert.Contains("The License Server port must be a number from 1 to 65535.", result.Error);
                // An empty sc.calls shows no service was touched once the port check failed.
                Assert.Equal(string.Empty, server.Read("sc.calls"));
            }
        }

        [Fact]
        public void Configuration_RefusedWhenAlreadyConfigured()
        {
            using (InstalledServer server = new InstalledServer())
            {
                // MarkConfigured deletes the Debug value under the Install key, which the tool
                // reads as already configured.
                server.MarkConfigured();
                var result = server.Tool("/LSPORT=27010", "/VDPORT=27011", "/WSLPORT=8090", "/NO_FIREWALL=1");
                Assert.Equal(221, result.ExitCode); // AlreadyConfigured
                Assert.Contains("The License Server is already configured.", result.Error);
                // server.xml must not gain the new port, so the refusal came before any write.
                Assert.DoesNotContain("27010", server.Read(ServerXml));
            }
        }
    }
}
