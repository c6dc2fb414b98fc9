using System.Windows;

namespace Obrotro.Agent.Tools.PresentationModel
{
    /// <summary>
    /// Lets non-view code obtain the Window that should own modal dialogs.
    /// </summary>
    public interface IDialogOwnerProvider
    {
        /// <summary>
        /// Gets the Window to use as the owner of modal dialogs.
        /// </summary>
        Window Owner { get; }
    }
}
