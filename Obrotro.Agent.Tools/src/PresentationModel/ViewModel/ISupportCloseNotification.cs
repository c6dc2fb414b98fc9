namespace Obrotro.Agent.Tools.PresentationModel.ViewModel
{
    /// <summary>
    /// This interface must be implemented by all ViewModels that want to get informed
    /// that they will be closed.
    /// </summary>
    public interface ISupportCloseNotification
    {
        /// <summary>
        /// Executed when the ViewModel instance is asked to approve closure. 
        /// </summary>
        /// <param name="sender">
        /// The source of the request to close; this will likely be a <see cref="IPresentationModelDialog"/>
        /// or <see cref="IViewDialog"/> instance.
        /// </param>
        /// <returns>
        /// A value of <c>true</c> if the instance approves closure; otherwise a value of <c>false</c> if the
        /// instance does not approve. A closure must be approved by all instances involved in a dialog
        /// session before it can proceed. If <c>false</c> then the source of the request may ignore the
        /// closure request or it may display some additional UI to inform the user.
        /// </returns>
        bool CanClose(object sender);

        /// <summary>
        /// Executed immediately before the ViewModel instance will be closed.
        /// </summary>
        /// <param name="sender">
        /// The source of the closure; this will likely be a <see cref="IPresentationModelDialog"/>
        /// or <see cref="IViewDialog"/> instance.
        /// </param>
        void Closed(object sender);
    }
}
