namespace Obrotro.Agent.Tools.PresentationModel.View
{
    /// <summary>
    /// Matches Window's Title and DialogResult types. A null DialogResult means no result was set.
    /// </summary>
    public interface IViewDialog
    {
        /// <summary>
        /// Defines the title of the <see cref="IViewDialog"/>.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Defines the dialog result of the <see cref="IViewDialog"/>.
        /// </summary>
        bool? DialogResult { get; set; }
    }
}
