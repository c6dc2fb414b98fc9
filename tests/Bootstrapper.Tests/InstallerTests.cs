/*
 * End-to-end tests of the license server installer, run unattended under mono through Machine,
 * each in its own temporary folder and registry. Switches such as -package, -related, -installed
 * and -planstatus shape the engine's view of the machine. The tests then check the exit code, the
 * configuration files under ls, and the logs under bundle or LOGPATH. The last two tests call
 * non-public bootstrapper members by reflection. They first set the static InstallationEnvironment
 * container and preferences, since that state is shared across tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Licensing.Bootstrapper;
using Licensing.Common;
using Unity;
using Xunit;

namespace Bootstrapper.Tests
{
    /// <summary>
    /// The installer's unattended jobs, each run through the Burn engine stand-in, then the rules they rest on.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Points package LicenseServer at the install.sh script under stubs/LicenseServer, with
        /// [INSTALLDIR] in its command line.
        /// </summary>
        private const string InstallPackage = "-package \"LicenseServer=stubs/LicenseServer/install.sh [INSTALLDIR]\"";
        /// <summary>
        /// This path is relative to the machine folder. Machine.Read gives empty text for an absent
        /// file, which the refusal tests rely on.
        /// </summary>
        private const string PackageLog = "bundle/bundle_000_LicenseServer.log";

        [Fact]
        public void Install_OnACleanMachine_InstallsAndConfiguresWithTheArguments()
        {
            using (Machine machine = new Machine())
            {
                // Each property lands in a file checked below: LSPORT and VDPORT in server.xml,
                // WSLPORT in httpd.conf, CEIPOPTIN in the options file, and LOGPATH sets where the
                // logs go.
                machine.Installer("-quiet", InstallPackage, "INSTALLDIR=" + machine.InstallDir, "LSPORT=27010",
                    "VDPORT=27011", "WSLPORT=8090", "CEIPOPTIN=Diagnostic", "LOGPATH=" + Path.Combine(machine.Folder, "logs"));
                Assert.Contains("<licenseServer port=\"27010\">", machine.Read("ls/conf/server.xml"));
                Assert.Contains("<daemon name=\"OBROTRO\" port=\"27011\" />", machine.Read("ls/conf/server.xml"));
                Assert.Contains("Listen 8090", machine.Read("ls/WebServices/Apache/conf/httpd.conf"));
                Assert.Contains("#OBROTRO CEIP DIAG", machine.Read("ls/licenses/OBROTRO.opt"));
                Assert.Contains("Install of package LicenseServer", machine.Read("logs/bundle_000_LicenseServer.log"));
                Assert.Contains("Launching Post Config tool", machine.Read("logs/bundle.log"));
            }
        }

        [Fact]
        public void Install_WithALogFolderWithABlank_HandsTheWholeFolderToTheTool()
        {
            using (Machine machine = new Machine())
            {
                // The folder is quoted for its blank, and the tool's log must land in the whole
                // folder, not in one cut at the blank.
                machine.Installer("-quiet", InstallPackage, "INSTALLDIR=" + machine.InstallDir, "LOGPATH=\"" + Path.Combine(machine.Folder, "my logs") + "\"");
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(machine.Folder, "my logs"), "LicenseServerConfiguration_*.log"));
            }
        }

        [Fact]
        public void Upgrade_OverAnOlderVersion_ConfiguresWithThePortsOfTheInstalledServer()
        {
            using (Machine machine = new Machine())
            {
                // After the install, the ports are moved to 27020, 27021 and 8093, so the upgrade
                // can learn them only from the installed files.
                machine.InstallServer("sls");
                machine.Write("ls/conf/server.xml", "port=\"27000\"", "port=\"27020\"");
                machine.Write("ls/conf/server.xml", "port=\"27001\"", "port=\"27021\"");
                machine.Write("ls/WebServices/Apache/conf/httpd.conf", "Listen 8083", "Listen 8093");
                // The installed server's License Server holds its own port while it is upgraded.
                TcpListener licenseServer = new TcpListener(IPAddress.Any, 27020);
                // The finally block stops the listener even if the installer throws, so the port
                // is not held past the test.
                licenseServer.Start();
                try
                {
                    machine.Installer("-quiet", "-related 12.0.0.0", "LSPORT=27010");
                }
                finally
                {
                    licenseServer.Stop();
                }
                // MCPORT is expected as 0. The trailing space keeps 8093 from matching a longer
                // number.
                Assert.Contains("Licensing.Configuration.Tool.exe /LSPORT=27020 /VDPORT=27021 /MCPORT=0 /WSLPORT=8093 ", machine.Read("bundle/bundle.log"));
                Assert.Contains("Install of package LicenseServer", machine.Read(PackageLog));
            }
        }

        [Fact]
        public async Task Install_WhosePlanningFails_EndsWithTheFailure()
        {
            using (Machine machine = new Machine())
            {
                // The installer runs on another task, so a hang shows as a failed assert after two
                // minutes rather than a stalled test run.
                Task<int> installer = Task.Run(() => machine.Installer("-quiet", "-planstatus 80070643", InstallPackage, "INSTALLDIR=" + machine.InstallDir));
                // WhenAny returns the task that finished first, and Same checks that it is the
                // installer, not the delay.
                Assert.Same(installer, await Task.WhenAny(installer, Task.Delay(TimeSpan.FromMinutes(2))));
                Assert.Equal(111, await installer); // InstallFailure
            }
        }

        [Fact]
        public void Install_WithAnMsiErrorMessage_EndsWhenApplyCompletes()
        {
            using (Machine machine = new Machine())
            {
                // Despite the injected MSI error message, the run must end with 0 and the package
                // must be applied.
                Assert.Equal(0, machine.Installer("-quiet", "-msierror \"Error 1309.\"", InstallPackage, "INSTALLDIR=" + machine.InstallDir, "CONFIGURE_LATER=1"));
                Assert.Contains("Install of package LicenseServer", machine.Read(PackageLog));
            }
        }

        [Theory]
        [InlineData("-uninstall")]
        [InlineData("remove")]
        public void Uninstall_IsPlannedAndAppliedAsAnUninstall(string request)
        {
            using (Machine machine = new Machine())
            {
                Assert.Equal(0, machine.Installer("-quiet", "-installed", request));
                Assert.Contains("Uninstall of package LicenseServer", machine.Read(PackageLog));
            }
        }

        /// <summary>
        /// Each case is a machine state or argument that must be refused before apply. The empty
        /// package log shows nothing was applied.
        /// </summary>
        [Theory]
        [InlineData(106, "-installed -repair")]       // RepairNotSupported
        [InlineData(108, "-related 13.0.0.0")]        // NewerVersionInstalled
        [InlineData(105, "-uninstall")]               // ProductNotInstalled
        [InlineData(205, "LSPORT=port")]              // LSPortInvalid
        [InlineData(224, "SARENEWALOPTIN=Sometimes")] // IncorrectArgs
        public void Refusals_EndWithTheirOwnExitCodeAndApplyNothing(int exitCode, string args)
        {
            using (Machine machine = new Machine())
            {
                Assert.Equal(exitCode, machine.Installer("-quiet", args));
                Assert.Empty(machine.Read(PackageLog));
            }
        }

        [Fact]
        public void AnalyticsOnlyArguments_ReachTheToolAsItParsesThem()
        {
            // A fresh container replaces the static one, so preferences registered by earlier
            // tests do not carry over.
            InstallationEnvironment.Container = new UnityContainer();
            InstallationEnvironment.Container.RegisterInstance(new UserPreferences() { ConfigureAnalyticsOnly = true, ReadAnalyticsOnly = true });
            // ConfigLauncher is not public, so it is found by name, made through its parameterless
            // constructor, and CreateArguments is invoked by reflection.
            Type launcher = typeof(BootstrapInstallManager).Assembly.GetType("Licensing.Bootstrapper.ConfigLauncher");

            string arguments = (string)launcher.GetMethod("CreateArguments", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Activator.CreateInstance(launcher), null);

            // The built string is split on blanks and read back by the parser, so each switch the
            // launcher writes must come back as 1 under its property.
            CommandLineArgumentParser parsed = new CommandLineArgumentParser(arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal("1", parsed[InputArgumentProperty.AnalyticsConfigurationOnly]);
            Assert.Equal("1", parsed[InputArgumentProperty.ReadAnalyticsConfigurationOnly]);
        }

        [Fact]
        public void ClusterGroupWithoutTheClusterFlag_DoesNotMarkTheLastNode()
        {
            InstallationEnvironment.Container = new UnityContainer();
            InstallationEnvironment.Container.RegisterInstance(new UserPreferences());
            InstallationEnvironment.LaunchMode = LaunchMode.Install;
            // GetUninitializedObject runs no constructor, so ReadUserInputsForUI works on an
            // object whose fields all hold their defaults.
            object application = FormatterServices.GetUninitializedObject(typeof(LicenseServerInstallerApplication));

            typeof(LicenseServerInstallerApplication).GetMethod("ReadUserInputsForUI", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(application, new object[] { new CommandLineArgumentParser(new[] { "CLUSTERGROUP=Licensing", "CONFIGURE_LATER=1" }) });

            // CLUSTERGROUP given without the cluster flag must leave IsClusterLastNode false.
            Assert.False(InstallationEnvironment.UserPrefs.IsClusterLastNode);
        }
    }
}
