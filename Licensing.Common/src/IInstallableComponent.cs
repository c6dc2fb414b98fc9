/*
 * Describes one package the installer can act on: its identity, kind, version, sizes, detected
 * state, its operation relative to an installed version, and its features.
 */
using System;
using System.Collections.Generic;

namespace Licensing.Common
{
    public interface IInstallableComponent
    {
        string ID { get; }
        string Name { get; }
        string Description { get; }
        long ComponentSize { get; }
        long InstalledSize { get; }
        ComponentType CompType { get; }
        string Version { get; }
        ComponentState CurrentState { get; }
        /// <summary>
        /// The only writable member; setting it chooses the action to take on the component.
        /// </summary>
        ComponentRequestState RequestedState { get; set; }
        RelatedComponentOperation Operation { get; }
        IList<IComponentFeature> Features { get; }
    }
}
