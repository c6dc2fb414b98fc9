namespace Obrotro.Agent.Tools.PresentationModel.ViewModel
{
    /// <summary>
    /// Defines the interface implemented by ViewModels that wish to be notified when
    /// initialized.
    /// </summary>
    public interface ISupportInitializedNotification
    {
        /// <summary>
        /// Executed after the ViewModel has been constructed by the ViewModelFactory and
        /// all required properties have been set, and before the View has been created and
        /// bound to the ViewModel.
        /// </summary>
        /// <param name="sender">
        /// The source of the 'Initialized' notification; this will likely be a <see cref="IPresentationModelDialog"/>
        /// or <see cref="IViewDialog"/> instance.
        /// </param>
        void Initialized(object sender);
    }
}
