using System.IO;

namespace Obrotro.Agent.Tools.PresentationModel
{
    /// <summary>
    /// Options such as Multiselect and ShowReadOnly are set before Invoke. After an accepted
    /// result, OpenFile reads the selected file, or OpenFiles reads each one when Multiselect is
    /// true.
    /// </summary>
    public interface IOpenFileDialog : IFileDialog, ICommonDialog
    {
        /// <summary>
        /// Gets or sets a value indicating whether a file dialog box allows multiple files to be selected.
        /// </summary>
        /// <returns>true if multiple items can be selected; otherwise, false. The default value is false.</returns>
        bool Multiselect { get; set; }

        /// <summary>
        /// Gets the file selected.
        /// </summary>
        Stream OpenFile();

        /// <summary>
        /// Gets the file(s) selected.
        /// </summary>
        Stream[] OpenFiles();

        /// <summary>
        /// Gets or sets a value indicating whether a file dialog box displays a read-only
        /// check box.
        /// </summary>
        bool ReadOnlyChecked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a read-only checkbox will be displayed to user.
        /// </summary>
        bool ShowReadOnly { get; set; }
    }
}
