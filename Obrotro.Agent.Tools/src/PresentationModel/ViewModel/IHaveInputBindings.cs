using System.Windows.Input;
using Obrotro.Agent.Tools.PresentationModel.Collections;

namespace Obrotro.Agent.Tools.PresentationModel.ViewModel
{
    /// <summary>
    /// Lets a view model supply WPF key and mouse bindings for its view.
    /// </summary>
    public interface IHaveInputBindings
    {
        /// <summary>
        /// Gets the input bindings for the view
        /// </summary>
        ObservableList<InputBinding> InputBindings { get; }
    }
}
