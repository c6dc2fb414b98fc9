namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    using System;
    using System.Configuration;
    using System.ServiceModel.Configuration;

    /// <summary>
    /// Edits the WCF service section of the configuration file that belongs to the given
    /// executable.
    /// </summary>
    public class ConfigFileEditor
    {
        private readonly Configuration appConfig;
        private readonly ServiceElementCollection services;

        public ConfigFileEditor(string exePath)
        {
            this.appConfig = ConfigurationManager.OpenExeConfiguration(exePath);

            var section = ServiceModelSectionGroup.GetSectionGroup(this.appConfig);

            if (section != null)
            {
                this.services = section.Services.Services;   
            }
        }

        public void UpdateServiceEndpointAddressPortNumber(string serviceName, int newPort)
        {
            // Services stays null when the file has no service model section, so that case is
            // reported as a missing service too.
            if (this.services == null || !this.services.ContainsKey(serviceName))
            {
                throw new ConfigFileServiceMissingException(serviceName);
            }

            var service = this.services[serviceName];

            // With zero or several endpoints it is unclear which port to change, so both are
            // refused rather than guessed.
            if (service.Endpoints.Count != 1)
            {
                throw new ConfigFileEndpointCountException(service.Name, service.Endpoints.Count);
            }

            var newUrl = new UriBuilder(service.Endpoints[0].Address);

            newUrl.Port = newPort;

            service.Endpoints[0].Address = newUrl.Uri;
        }

        /// <summary>
        /// Nothing is written to disk until this is called; edits made earlier stay in memory only.
        /// </summary>
        public void Save()
        {
            this.appConfig.Save();
        }
    }

    /// <summary>
    /// This exception indicates that the endpoint elements of a given service were not exactly one.
    /// </summary>
    public sealed class ConfigFileEndpointCountException : Exception
    {
        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        public string ServiceName
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Gets the number of endpoints as configured.
        /// </summary>
        public int EndpointCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigFileEndpointCountException" /> class.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="endpointCount">The endpoint count.</param>
        public ConfigFileEndpointCountException(string serviceName, int endpointCount)
        {
            this.ServiceName = serviceName;
            this.EndpointCount = endpointCount;
        }
    }

    /// <summary>
    /// This exception indicates that a service is not found in the configuration.
    /// </summary>
    public sealed class ConfigFileServiceMissingException : Exception
    {
        /// <summary>
        /// Gets the service name as specified in the config file.
        /// </summary>
        public string ServiceName
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigFileServiceMissingException" /> class.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        public ConfigFileServiceMissingException(string serviceName)
        {
            this.ServiceName = serviceName;
        }
    }
}
