using System.IO;

namespace Obrotro.Agent.Tools.PresentationModel
{
    /// <summary>
    /// CreatePrompt and OverwritePrompt are set before Invoke. OpenFile is meant to be called only
    /// after the dialog returns true.
    /// </summary>
    public interface ISaveFileDialog : IFileDialog, ICommonDialog
    {
        /// <summary>
        /// Gets or sets a value indicating whether the dialog box prompts the user for permission
        /// to create a file if the user specifies a file that does not exist.
        /// </summary>
        bool CreatePrompt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog displays a warning if the user
        /// specifies the name of a file that already exists.
        /// </summary>
        bool OverwritePrompt { get; set; }

        /// <summary>
        /// Gets the file selected.
        /// </summary>
        Stream OpenFile();
    }
}
