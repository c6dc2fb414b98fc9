/*
 * Tests the installer's shared rules: how command-line switches become key/value pairs, how the
 * port and install-location validators judge the UserPreferences held in
 * InstallationEnvironment.Container, and how an upgrade reads the web service port from an
 * existing httpd.conf. The validators and the config reader take no arguments, so each test first
 * puts a fresh preferences object into a new Unity container. The two classes that touch that
 * static state share the InstallationEnvironment collection, so xUnit runs them one after another.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Licensing.Common.Resources;
using Microsoft.Win32;
using Unity;
using Xunit;

namespace Licensing.Common.Tests
{
    public class CommandLineArgumentParserTests
    {
        /// <summary>
        /// Each row traces one parsing rule. Key lookup ignores case, so "lsport" finds LSPORT. A
        /// value can follow "=" or come as the next argument, and surrounding single quotes are
        /// dropped. A switch followed by another switch, or standing last, reads as "true". Only
        /// the first "=" splits, so "a=b" stays whole.
        /// </summary>
        [Theory]
        [InlineData("/LSPORT=27000", "lsport", "27000")]
        [InlineData("/NO_FIREWALL|1", "NO_FIREWALL", "1")]
        [InlineData("/LOGPATH|'/var/log/ls'", "LOGPATH", "/var/log/ls")]
        [InlineData("/remove|/LSPORT=1", "remove", "true")]
        [InlineData("/LSPORT=1|/CEIPONLY", "CEIPONLY", "true")]
        [InlineData("/CEIPOPTIN=a=b", "CEIPOPTIN", "a=b")]
        public void Parses_KeyValueForms(string args, string key, string expected)
        {
            // Splitting on '|' lets one row carry several argv entries; no expected value contains
            // that character.
            Assert.Equal(expected, new CommandLineArgumentParser(args.Split('|'))[key]);
        }
    }

    /// <summary>
    /// Validator reads the registered UserPreferences and reports through the result handler.
    /// </summary>
    [Collection("InstallationEnvironment")]
    public class ValidatorTests
    {
        private readonly UserPreferences _prefs = new UserPreferences();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with its own container
        /// and empty preferences.
        /// </summary>
        public ValidatorTests()
        {
            InstallationEnvironment.Container = new UnityContainer();
            InstallationEnvironment.Container.RegisterInstance(_prefs);
        }

        /// <summary>
        /// Distinct ports pass, port 0 is out of range, and an LS port repeated as the WSL port is
        /// a duplicate. The success row also depends on 47001 to 47003 being free on the machine,
        /// because the next test shows that a bound port is refused.
        /// </summary>
        [Theory]
        [InlineData(47001L, 47002L, 47003L, OperationResult.Success)]
        [InlineData(0L, 47002L, 47003L, OperationResult.LSPortInvalid)]
        [InlineData(47001L, 47002L, 47001L, OperationResult.SamePortsValue)]
        public void ValidateUserInputs_ChecksRangesAndDuplicates(long? ls, long? vd, long? wsl, OperationResult expected)
        {
            _prefs.LSPort = ls;
            _prefs.VDPort = vd;
            _prefs.WSLPort = wsl;
            Assert.Equal(expected, Validator.ValidateUserInputs());
        }

        [Fact]
        public void ValidateUserInputs_RefusesPortInUse()
        {
            // Port 0 lets the OS choose a free port, so the test binds a real port without picking
            // a number.
            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            try
            {
                // LocalEndpoint reports the port the OS actually chose.
                _prefs.VDPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                Assert.Equal(OperationResult.VDPortInUse, Validator.ValidateUserInputs());
                // The validator also leaves its message on the shared result handler.
                Assert.Equal(ErrorStrings.Error_VDPortInUse, InstallationEnvironment.ResultHandler.Message);
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// A relative path and a path holding '|' are both invalid. Under Mono a rooted Unix path
        /// counts as full.
        /// </summary>
        [Theory]
        [InlineData(@"relative\Obrotro", OperationResult.InvalidPath)]
        [InlineData("/tmp/Obr|otro", OperationResult.InvalidPath)]
        [InlineData("/tmp/Obrotro", OperationResult.Success)]
        public void ValidateInstallLocation_NeedsAFullValidPath(string installLocation, OperationResult expected)
        {
            _prefs.InstallLocation = installLocation;
            Assert.Equal(expected, Validator.ValidateInstallLocation());
        }
    }

    /// <summary>
    /// An upgrade reads the installed web services' port from their httpd.conf.
    /// </summary>
    [Collection("InstallationEnvironment")]
    public class PreInstallConfigHelperTests
    {
        [Fact]
        public void ReadPortsFromConfig_PassesOverTheCommentedSampleListenLine()
        {
            // Use has an empty body, but calling it runs TestRegistry's static constructor. That
            // redirects the emulated registry before CreateSubKey below.
            TestRegistry.Use();
            // The "N" GUID format (32 hex digits, no dashes) gives every run its own folder.
            string dir = Path.Combine(Path.GetTempPath(), "PreInstallConfigHelperTests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Apache", "conf"));
            // The first Listen line is commented out and carries an address:port, so the expected
            // 8090 proves the reader skips it and takes the live line.
            File.WriteAllText(Path.Combine(dir, "Apache", "conf", "httpd.conf"), "#Listen 12.34.56.78:80\nListen 8090\n");
            // CreateSubKey opens the key or creates it; disposing it before the helper runs
            // finishes the write.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PreInstallConfigHelper.SimpleLicenseServiceInstallKey))
            {
                key.SetValue("sls_Install_Dir", dir);
            }
            UserPreferences prefs = new UserPreferences();
            InstallationEnvironment.Container = new UnityContainer();
            InstallationEnvironment.Container.RegisterInstance(prefs);
            // The helper is expected to read the web service config only for this upgrade source.
            InstallationEnvironment.UpgradeFrom = UpgradeFrom.LAC_WITH_SLS;

            Assert.Equal(OperationResult.Success, new PreInstallConfigHelper().ReadPortsFromConfig());
            // The port from "Listen 8090" lands in WSLPort as a long.
            Assert.Equal(8090L, prefs.WSLPort);
            Directory.Delete(dir, true);
        }
    }
}
