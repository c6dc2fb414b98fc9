/*
 * Tests for writing and reading back the saved configuration data, and for the editor that changes
 * a WCF service endpoint's port in an executable's .config file. xUnit builds a new instance for
 * each test, so each test gets a fresh folder under the temp path, made by the constructor and
 * deleted with its contents by Dispose. The helpers build a config file from service fragments and
 * read endpoint addresses back from disk, so asserts see only what was saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Obrotro.Agent.Tools.AgentConfiguration;
using Obrotro.Agent.Tools.AgentConfiguration.Utils;
using Xunit;

namespace Agent.Tools.Tests
{
    /// <summary>
    /// The saved configuration data (DumpConfiguration / Upgrade) and the agent's WCF config file editor.
    /// </summary>
    public class ConfigurationFileTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps separate runs from sharing a folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "AgentToolsTests", Guid.NewGuid().ToString("N"));

        public ConfigurationFileTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ConfigurationDataIsReadBackAsWritten()
        {
            // The sub folder does not exist yet, so writing is expected to create it.
            var file = Path.Combine(_dir, "sub", "Tool.InstalledConfig.log");
            var data = new ConfigurationData { EnableBrokerFirewallPorts = true, WcfPort = 8080, FarmGuid = "{F}", ControllerNames = "a b", InstalledVdaVersion = "Ibiza", ProxyConfig = "p:1" };

            Assert.True(ConfigurationData.WriteToXmlFile(data, file));
            var read = ConfigurationData.ReadFromXmlFile(file);

            // Comparing ToString output checks, in one assertion, every field the string form
            // shows.
            Assert.Equal(data.ToString(), read.ToString());
        }

        [Fact]
        public void ConfigurationDataIsWrittenToAFileNameWithoutAFolder()
        {
            // A bare file name resolves against the working directory, which is why finally
            // deletes it there.
            var file = "Tool." + Guid.NewGuid().ToString("N") + ".log";
            try
            {
                Assert.True(ConfigurationData.WriteToXmlFile(new ConfigurationData { WcfPort = 80 }, file));
                Assert.Equal(80, ConfigurationData.ReadFromXmlFile(file).WcfPort);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void EditorChangesThePortOfTheServiceEndpointOnSave()
        {
            // Two services, A and B, each with one endpoint on port 81.
            var exe = WriteConfig(Service("A", 1) + Service("B", 1));

            var editor = new ConfigFileEditor(exe);
            editor.UpdateServiceEndpointAddressPortNumber("A", 8080);
            // Before Save the file on disk still shows port 81, so the change is held in memory
            // until then.
            Assert.Equal(new[] { "http://localhost:81/A0" }, Addresses(exe).Take(1));
            editor.Save();

            // Only A's endpoint moves to 8080, keeping its path after the port; B keeps 81.
            Assert.Equal(new[] { "http://localhost:8080/A0", "http://localhost:81/B0" }, Addresses(exe));
        }

        /// <summary>
        /// A missing service name or a file with no service model section must give
        /// ConfigFileServiceMissingException. A service with two endpoints must give
        /// ConfigFileEndpointCountException, so a service must hold exactly one endpoint.
        /// </summary>
        [Theory]
        [InlineData("Missing", 1, typeof(ConfigFileServiceMissingException))]
        [InlineData("A", 2, typeof(ConfigFileEndpointCountException))]
        [InlineData("A", -1, typeof(ConfigFileServiceMissingException))]
        public void EditorRefusesAServiceItCannotChange(string service, int endpoints, Type expected)
        {
            // -1: a config file without a service model section.
            var exe = endpoints < 0 ? WriteConfig(null) : WriteConfig(Service("A", endpoints));

            var editor = new ConfigFileEditor(exe);

            // Record.Exception captures what is thrown, and Assert.IsType then demands that exact
            // type.
            Assert.IsType(expected, Record.Exception(() => editor.UpdateServiceEndpointAddressPortNumber(service, 8080)));
        }

        private static string Service(string name, int endpoints)
        {
            var lines = Enumerable.Range(0, endpoints).Select(i =>
                string.Format("<endpoint address=\"http://localhost:81/{0}{1}\" binding=\"basicHttpBinding\" contract=\"I{0}{1}\" />", name, i));
            return "<service name=\"" + name + "\">" + string.Concat(lines) + "</service>";
        }

        private string WriteConfig(string services)
        {
            var exe = Path.Combine(_dir, "BrokerAgent.exe");
            File.WriteAllText(exe, string.Empty);
            // A null services argument leaves out system.serviceModel entirely.
            var model = services == null ? string.Empty : "<system.serviceModel><services>" + services + "</services></system.serviceModel>";
            File.WriteAllText(exe + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration>" + model + "</configuration>");
            return exe;
        }

        private static string[] Addresses(string exe)
        {
            // Addresses come in document order, so the order of services in the written file sets
            // the order of the array.
            return XDocument.Load(exe + ".config").Descendants("endpoint").Select(e => e.Attribute("address").Value).ToArray();
        }
    }
}
