using Obrotro.Agent.Tools.AgentConfiguration.PInvoke;

namespace Obrotro.Agent.Tools.AgentConfiguration
{
    /// <summary>
    /// Reads and writes the agent configuration held in the registry, the firewall, the URL
    /// reservations and the agent's config file.
    /// </summary>
    public interface IConfigurationProvider
    {
        bool IsBrokerAgentInstalled { get; }

        string TheListOfControllerNames(RegistryView registryView);

        void SetListOfControllerNames(string controllerNames);

        void SetProxyConfig(string proxyConfig);

        void SetRegistryOverridesAutoUpdate();

        void SetRegistrySuppressRegistration();

        int GetExistingWorkstationAgentPortNumber(RegistryView registryView);

        void SetWorkstationAgentPortNumber(int wcfPortNumber);

        string TheFarmGuid(RegistryView registryView);

        void SetFarmGuid(string farmGuid);

        void UpdateAgentConfigFile(int wcfPort);

        void EnableBrokerPorts(int wcfPort);

        void PrintConfiguration(RegistryView registryView);
    }
}
