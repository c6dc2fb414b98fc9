using System.Windows.Input;
using Obrotro.Agent.Tools.PresentationModel.Collections;

namespace Obrotro.Agent.Tools.PresentationModel.ViewModel
{
    /// <summary>
    /// Lets a view model supply WPF command bindings for its view.
    /// </summary>
    public interface IHaveCommandBindings
    {
        /// <summary>
        /// Gets the command bindings for the view
        /// </summary>
        ObservableList<CommandBinding> CommandBindings { get; }
    }
}
