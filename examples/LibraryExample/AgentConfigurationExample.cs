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
            foreach (string service in new[] { "LaunchManager", "QueryManagerCBPv1", "QueryManagerCBPv1_5", "ConfigurationManagerService", "SessionManager" })
            {
                editor.UpdateServiceEndpointAddressPortNumber("Obrotro.Cds.BrokerAgent." + service, read.WcfPort);
            }
            editor.Save();
            Console.WriteLine("Endpoints in {0} after setting port {1}:", exePath + ".config", read.WcfPort);
            foreach (XElement endpoint in XDocument.Load(exePath + ".config").Descendants("endpoint"))
            {
                Console.WriteLine("  {0}", endpoint.Attribute("address").Value);
            }
            try
            {
                editor.UpdateServiceEndpointAddressPortNumber("Obrotro.Cds.BrokerAgent.Missing", 9090);
            }
            catch (ConfigFileServiceMissingException e)
            {
                Console.WriteLine("A service the file does not hold is refused: {0} ({1})", e.GetType().Name, e.ServiceName);
            }

            // Installed agent versions are told apart by comparing MSI versions.
            MsiVersion installed = MsiVersion.FromString("5.5.100");
            foreach (string other in new[] { "5.5.0", "5.5.100.7", "7.0" })
            {
                MsiVersion version = MsiVersion.FromString(other);
                Console.WriteLine("MsiVersion {0} vs {1}: newer {2}, equal {3}, older {4}", installed, version, installed > version, installed.Equals(version), installed < version);
            }
        }
    }
}
