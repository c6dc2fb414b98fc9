/*
 * Exposes a WPF Microsoft.Win32.SaveFileDialog through ISaveFileDialog, passing a new dialog to
 * the base class and forwarding each save-specific setting and OpenFile to Dialog.
 */
using System.IO;

namespace Obrotro.Agent.Tools.PresentationModel.Internal
{
    /// <summary>
    /// The save file dialog registered for ISaveFileDialog.
    /// </summary>
    internal sealed class SaveFileDialog : FileDialog<Microsoft.Win32.SaveFileDialog>, ISaveFileDialog
    {
        public SaveFileDialog()
            : base(new Microsoft.Win32.SaveFileDialog())
        {
        }

        public bool CreatePrompt
        {
            get { return Dialog.CreatePrompt; }
            set { Dialog.CreatePrompt = value; }
        }

        public bool OverwritePrompt
        {
            get { return Dialog.OverwritePrompt; }
            set { Dialog.OverwritePrompt = value; }
        }

        public Stream OpenFile()
        {
            // The returned stream is for writing the chosen file; the caller must dispose it.
            return Dialog.OpenFile();
        }
    }
}
