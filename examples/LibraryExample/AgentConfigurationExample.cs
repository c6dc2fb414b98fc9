using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Obrotro.Agent.Tools.AgentConfiguration;
using Obrotro.Agent.Tools.AgentConfiguration.Utils;

namespace LibraryExample
{
    /// <summary>
    /// The parts of the agent configuration (003) that run without Windows: configuration data
    /// saved and read back as XML, the WCF config file editor, and MSI version comparison.
    /// </summary>
    static class AgentConfigurationExample
    {
        public static void Run()
        {
            string work = Path.Combine(Path.GetTempPath(), "AgentConfigurationExample");
            Directory.CreateDirectory(work);

            // What DumpConfiguration saves before an upgrade and Upgrade reads back.
            var data = new ConfigurationData { EnableBrokerFirewallPorts = true, WcfPort = 8080, ControllerNames = "ddc1.example.com ddc2.example.com", ProxyConfig = "proxy.example.com:3128" };
            string xmlFile = Path.Combine(work, "LibraryExample.InstalledConfig.log");
            ConfigurationData.WriteToXmlFile(data, xmlFile);
            ConfigurationData read = ConfigurationData.ReadFromXmlFile(xmlFile);
            Console.WriteLine("ConfigurationData written to {0} and read back:", xmlFile);
            Console.Write(read);

            // The editor rewrites the endpoint port of the agent's WCF services, as UpdateAgentConfigFile
            // does, here in a copy of the sample config file.
            string exePath = Path.Combine(work, "BrokerAgent.exe");
            File.WriteAllText(exePath, string.Empty);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrokerAgent.exe.config"), exePath + ".config", true);
            var editor = new ConfigFileEditor(exePath);
            editor.UpdateServiceEndpointAddressPortNumber("Obrotro.Cds.BrokerAgent.LaunchManager", read.WcfPort);
            editor.Save();
            Console.WriteLine("Endpoint in {0} after setting port {1}: {2}", exePath + ".config", read.WcfPort,
                XDocument.Load(exePath + ".config").Descendants("endpoint").Single().Attribute("address").Value);

            // Installed agent versions are told apart by comparing MSI versions.
            MsiVersion installed = MsiVersion.FromString("5.5.100");
            MsiVersion other = MsiVersion.FromString("7.0");
            Console.WriteLine("MsiVersion {0} older than {1}: {2}", installed, other, installed < other);
        }
    }
}
