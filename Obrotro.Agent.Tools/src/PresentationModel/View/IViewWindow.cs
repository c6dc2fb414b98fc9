namespace Obrotro.Agent.Tools.PresentationModel.View
{
    /// <summary>
    /// Defines the interface for windows (to be opened as modal or non-modal).
    /// </summary>
    public interface IViewWindow : IView
    {
        /// <summary>
        /// Gets or sets a value indicating whether the dialog window should be open as Modal window.
        /// </summary>
        /// <value><c>true</c> if modal; otherwise, <c>false</c>.</value>
        bool ShowAsModalDialog { get; set; }
    }
}
