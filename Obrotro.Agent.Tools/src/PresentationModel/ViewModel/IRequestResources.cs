using System;

namespace Obrotro.Agent.Tools.PresentationModel.ViewModel
{
    /// <summary>
    /// This interface is used by the <see cref="ViewModelBase"/> to retrieve resources.
    /// </summary>
    public interface IRequestResources
    {
        /// <summary>
        /// Raised when a local <see cref="ViewModelBase"/> requests a resource from a parent.
        /// </summary>
        event EventHandler<ResourceRequestEventArgs> RequestResource;
    }
}
