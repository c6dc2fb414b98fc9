using Unity;

namespace Obrotro.Agent.Tools.PresentationModel
{
    /// <summary>
    /// Implementers expose the Unity container used to resolve their view models.
    /// </summary>
    public interface IHaveContainer
    {
        /// <summary>
        /// Gets the (unity) container used to construct or access the dynamic tab view model.
        /// </summary>
        IUnityContainer Container { get; }
    }
}
