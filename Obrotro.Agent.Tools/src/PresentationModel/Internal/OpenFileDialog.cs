/*
 * Exposes a WPF Microsoft.Win32.OpenFileDialog through IOpenFileDialog. A new dialog is passed to
 * the base class, and each open-specific property here reads or writes the matching property on
 * Dialog, so settings made through this object are the ones the dialog shows.
 */
using System.IO;

namespace Obrotro.Agent.Tools.PresentationModel.Internal
{
    /// <summary>
    /// The open file dialog registered for IOpenFileDialog.
    /// </summary>
    internal sealed class OpenFileDialog : FileDialog<Microsoft.Win32.OpenFileDialog>, IOpenFileDialog
    {
        public OpenFileDialog()
            : base(new Microsoft.Win32.OpenFileDialog())
        {
        }

        public bool Multiselect
        {
            get { return Dialog.Multiselect; }
            set { Dialog.Multiselect = value; }
        }

        public bool ReadOnlyChecked
        {
            get { return Dialog.ReadOnlyChecked; }
            set { Dialog.ReadOnlyChecked = value; }
        }

        public bool ShowReadOnly
        {
            get { return Dialog.ShowReadOnly; }
            set { Dialog.ShowReadOnly = value; }
        }

        public Stream OpenFile()
        {
            return Dialog.OpenFile();
        }

        /// <summary>
        /// One stream per selected file; the caller owns and must dispose each of them.
        /// </summary>
        public Stream[] OpenFiles()
        {
            return Dialog.OpenFiles();
        }
    }
}
