using System;

namespace Obrotro.Agent.Tools.PresentationModel.View
{
    /// <summary>
    /// Pairs a view model type with its Unity registration name. A null name means the default
    /// registration.
    /// </summary>
    internal interface IViewModelTypeInfo
    {
        /// <summary>
        /// Gets the <see cref="Type"/> of the ViewModel to build.
        /// </summary>
        Type ViewModelType { get; }

        /// <summary>
        /// Gets the unity registration name of the ViewModel.
        /// </summary>
        string ViewModelUnityName { get; }
    }
}
