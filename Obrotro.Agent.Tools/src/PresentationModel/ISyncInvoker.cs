namespace Obrotro.Agent.Tools.PresentationModel
{
    /// <summary>
    /// This interface can be used to invoke a dialog in a synchronous way.
    /// Technically speaking that interface should be part of the View level,
    /// but as we need to use it within the UI tests we have to move it
    /// to the ViewModel level.
    /// </summary>
    public interface ISyncInvoker
    {
        /// <summary>
        /// Invokes the dialog.
        /// </summary>
        /// <returns>True if the dialog has been "accepted"; false otherwise.</returns>
        bool? Invoke();
    }
}
