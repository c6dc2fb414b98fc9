/*
 * Registers the provider and the logger as one shared instance per container, so every Resolve,
 * such as those in MainDataModel, returns the same object.
 */
using Obrotro.Agent.Tools.AgentConfiguration.Logging;
using Obrotro.Agent.Tools.AgentConfiguration.PInvoke;

using Unity;
using Unity.Lifetime;

namespace Obrotro.Agent.Tools.AgentConfiguration {
    public static class UnityContainerExtension {
        public static void RegisterCoreComponents(this IUnityContainer container) {
            container.RegisterType<IConfigurationProvider, ConfigurationProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILogger, Logger>(new ContainerControlledLifetimeManager());
        }
    }
}
