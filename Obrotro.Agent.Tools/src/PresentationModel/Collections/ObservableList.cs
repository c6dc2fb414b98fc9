using System.Collections.ObjectModel;

namespace Obrotro.Agent.Tools.PresentationModel.Collections
{
    /// <summary>
    /// A list that raises CollectionChanged, so the view adapters can mirror the command and input
    /// bindings a view model adds or removes.
    /// </summary>
    public class ObservableList<T> : ObservableCollection<T>
    {
    }
}
