// Stand-in for the Windows API Code Pack's common file dialog (Microsoft.WindowsAPICodePack.Dialogs), which no
// package registry serves. Only the folder picker Licensing.UI.Common calls: it shows the Windows Forms folder
// browser, starting at the initial folder, and hands back the chosen folder as a shell item.
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// How the user closed a common file dialog.
    /// </summary>
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>
    /// Dialog for choosing a folder.
    /// </summary>
    public class CommonOpenFileDialog
    {
        private string _fileName;

        /// <summary>
        /// Whether the chosen item is opened read-only; a read-only dialog offers no new folder button.
        /// </summary>
        public bool EnsureReadOnly { get; set; }

        /// <summary>
        /// Whether the dialog picks folders; this stand-in picks folders only.
        /// </summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// Whether items outside the file system may be chosen; the folder browser offers file system folders only.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }

        /// <summary>
        /// Text shown in the dialog.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Folder the dialog starts in.
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// Shell folder the dialog starts in, used when InitialDirectory is not set.
        /// </summary>
        public ShellContainer InitialDirectoryShellContainer { get; set; }

        /// <summary>
        /// Shows the dialog; Ok when the user chose a folder.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title;
                dialog.ShowNewFolderButton = !EnsureReadOnly;
                if (!string.IsNullOrEmpty(InitialDirectory))
                {
                    dialog.SelectedPath = InitialDirectory;
                }
                else if (InitialDirectoryShellContainer != null)
                {
                    dialog.SelectedPath = InitialDirectoryShellContainer.ParsingName;
                }

                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }

                _fileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }

        /// <summary>
        /// The item chosen in the dialog.
        /// </summary>
        public ShellObject FileAsShellObject
        {
            get { return ShellObject.FromParsingName(_fileName); }
        }
    }
}
