using System;

namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    public class ComponentUrl
    {
        public ushort? SslPort { get; private set; }
        public ushort Port { get; private set; }
        public string Path { get; private set; }
        public string Url { get; private set; }
        public string SslUrl { get; private set; }
        
        public ComponentUrl(ushort port, string path)
        {
            Port = port;

            Path = path;
            // Without an SSL port, both SslPort and SslUrl stay null.
            SslPort = null;

            Url = MakeUrl(port, path);
            SslUrl = null;
        }

        public ComponentUrl(ushort port, ushort sslPort, string path)
        {
            Port = port;

            Path = path;
            SslPort = sslPort;

            Url = MakeUrl(port, path);
            SslUrl = MakeSslUrl(sslPort, path);
        }

        /// <summary>
        /// Creates an url based on port and path: http://+:port/path
        /// </summary>
        /// <param name="port">Port</param>
        /// <param name="path">Path</param>
        /// <returns>Url</returns>
        public static string MakeUrl(ushort port, string path)
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "http://+:{0}{1}", port, path);
        }

        /// <summary>
        /// Creates an url based on ssl port and path: https://+:sslPort/path
        /// </summary>
        /// <param name="port">SSL Port</param>
        /// <param name="path">Path</param>
        /// <returns>Url</returns>
        public static string MakeSslUrl(ushort port, string path)
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "https://+:{0}{1}", port, path);
        }
    }
}
