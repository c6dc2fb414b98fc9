namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// What the wizard is doing when it activates or validates a page.
    /// </summary>
    public enum WizardOperation
    {
        /// <summary>
        /// No page change has happened yet.
        /// </summary>
        None,

        /// <summary>
        /// The first page is being shown as the wizard starts.
        /// </summary>
        InitializingWizard,

        /// <summary>
        /// Moving to a later page (Next).
        /// </summary>
        NavigatingForwards,

        /// <summary>
        /// Moving to an earlier page (Back).
        /// </summary>
        NavigatingBackwards,

        /// <summary>
        /// The current page is shown again.
        /// </summary>
        RefreshingCurrentPage,

        /// <summary>
        /// The user confirmed Cancel.
        /// </summary>
        CancelingWizard,

        /// <summary>
        /// The user pressed Close on the last page.
        /// </summary>
        FinishingWizard
    }
}
