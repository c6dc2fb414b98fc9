namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// Outcome of a page's activation or validation.
    /// </summary>
    public enum Result
    {
        /// <summary>
        /// The page may be shown or left.
        /// </summary>
        Success,

        /// <summary>
        /// The page's input is wrong: validation keeps the page; a failed activation moves on to the next page.
        /// </summary>
        Error,

        /// <summary>
        /// The user must correct the input and try again: validation keeps the page.
        /// </summary>
        RetryOperation
    }
}
