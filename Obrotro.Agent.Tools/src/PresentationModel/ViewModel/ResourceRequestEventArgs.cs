/*
 * Carries a resource key from a view model to its view. The handler fills in Resource, which stays
 * null when no resource matches the key.
 */
using System;

namespace Obrotro.Agent.Tools.PresentationModel.ViewModel
{
    public sealed class ResourceRequestEventArgs : EventArgs
    {
        public ResourceRequestEventArgs(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; private set; }

        public object Resource { get; set; }
    }
}
