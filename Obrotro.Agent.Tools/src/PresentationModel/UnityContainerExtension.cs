/*
 * Registers the presentation services with a Unity container, and adds resolve helpers that return
 * default instead of throwing when resolution fails.
 */
using Obrotro.Agent.Tools.PresentationModel.Internal;
using Unity;
using Unity.Lifetime;
using System;

namespace Obrotro.Agent.Tools.PresentationModel
{
    public static class UnityContainerExtension
    {
        public static void RegisterPresentationModel(this IUnityContainer container)
        {
            // One DialogOwnerProvider per container, so every caller shares its cached owner. The
            // other types get a new instance on each resolve.
            container.RegisterType<IDialogOwnerProvider, DialogOwnerProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMessageBox, MessageBox>();
            container.RegisterType<IOpenFileDialog, OpenFileDialog>();
            container.RegisterType<ISaveFileDialog, SaveFileDialog>();
        }

        public static T TryResolve<T>(this IUnityContainer container)
        {
            return TryResolve<T>(container, String.Empty);
        }

        /// <summary>
        /// An empty name, like null, picks the unnamed registration.
        /// </summary>
        public static T TryResolve<T>(this IUnityContainer container, string name)
        {
            try
            {
                return container.Resolve<T>(String.IsNullOrEmpty(name) ? null : name);
            }
            catch (ResolutionFailedException)
            {
                // For reference types this is null, so callers must check the result.
                return default(T);
            }
        }
    }
}
