/*
 * Holds the agent settings that XmlSerializer saves to and loads from an XML file, plus one
 * process-wide flag for resumed installs. WriteToXmlFile creates the target directory when needed
 * and serializes one instance. ReadFromXmlFile opens the file read-only and deserializes it.
 * ToString writes out every value, one per line, for logging.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Obrotro.Agent.Tools.AgentConfiguration
{
    [XmlRoot]
    public class ConfigurationData
    {
        /// <summary>
        /// Static, so XmlSerializer leaves it out of the file; it is shared by all instances and
        /// appears only in ToString output.
        /// </summary>
        public static bool InstallationResuming { get; set; }

        [XmlElement]
        public bool EnableBrokerFirewallPorts { get; set; }

        [XmlElement]
        public int WcfPort { get; set; }

        [XmlElement]
        public string FarmGuid { get; set; }

        [XmlElement]
        public string ControllerNames { get; set; }

        [XmlElement]
        public string InstalledVdaVersion { get; set; }

        [XmlElement]
        public string ProxyConfig { get; set; }

        /// <summary>
        /// Returns true on success; any I/O or serialization error propagates as an exception
        /// rather than a false result. new StreamWriter overwrites any existing file at filePath.
        /// </summary>
        public static bool WriteToXmlFile(ConfigurationData preferences, string filePath)
        {
            bool returnValue;
            TextWriter tw = null;
            try
            {
                var directory = Path.GetDirectoryName(filePath);
                // A bare file name such as "config.xml" gives an empty directory part, so no
                // directory is created and the file is written relative to the current directory.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                tw = new StreamWriter(filePath);
                var ser = new XmlSerializer(typeof(ConfigurationData));
                ser.Serialize(tw, preferences);
                tw.Close();
                returnValue = true;
            }
            finally
            {
                if (tw != null)
                {
                    tw.Close();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Throws if the file is missing (FileMode.Open) or if its XML does not match this type;
        /// the finally block closes the stream in every case.
        /// </summary>
        public static ConfigurationData ReadFromXmlFile(string filePath)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                var ser = new XmlSerializer(typeof(ConfigurationData));
                return (ConfigurationData)ser.Deserialize(fs);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Each line reads "Name = value", and a null string prints as nothing after the equals
        /// sign. A blank line ends the block.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(@"InstallationResuming = " + InstallationResuming + Environment.NewLine);
            sb.Append(@"EnableBrokerFirewallPorts = " + EnableBrokerFirewallPorts + Environment.NewLine);
            sb.Append(@"WcfPort = " + WcfPort + Environment.NewLine);
            sb.Append(@"FarmGuid = " + FarmGuid + Environment.NewLine);
            sb.Append(@"ControllerNames = " + ControllerNames + Environment.NewLine);
            sb.Append(@"InstalledVdaVersion = " + InstalledVdaVersion + Environment.NewLine);
            sb.Append(@"ProxyConfig = " + ProxyConfig + Environment.NewLine);
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }
    }
}
