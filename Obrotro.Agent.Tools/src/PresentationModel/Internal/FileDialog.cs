/*
 * Adds file-dialog settings and results to the common-dialog wrapper. Each property reads or
 * writes the same property of the wrapped Microsoft.Win32.FileDialog, so the wrapper holds no
 * state of its own and values set before Invoke are what the dialog shows.
 */
using System.ComponentModel;

namespace Obrotro.Agent.Tools.PresentationModel.Internal
{
    internal abstract class FileDialog<T> : CommonDialog<T>, IFileDialog
        where T : Microsoft.Win32.FileDialog
    {
        protected FileDialog(T dialog)
            : base(dialog)
        {
            
        }

        /// <summary>
        /// Handlers are attached to the wrapped dialog's own event. A handler that sets Cancel to
        /// true keeps the dialog open after the user confirms.
        /// </summary>
        public event CancelEventHandler FileOk
        {
            add
            {
                Dialog.FileOk += value;
            }
            remove
            {
                Dialog.FileOk -= value;
            }
        }

        public bool AddExtension
        {
            get { return Dialog.AddExtension; }
            set { Dialog.AddExtension = value; }
        }

        public bool CheckFileExists
        {
            get { return Dialog.CheckFileExists; }
            set { Dialog.CheckFileExists = value; }
        }

        public bool CheckPathExists
        {
            get { return Dialog.CheckPathExists; }
            set { Dialog.CheckPathExists = value; }
        }

        public string DefaultExt
        {
            get { return Dialog.DefaultExt; }
            set { Dialog.DefaultExt = value; }
        }

        public bool DereferenceLinks
        {
            get { return Dialog.DereferenceLinks; }
            set { Dialog.DereferenceLinks = value; }
        }

        /// <summary>
        /// After a successful Invoke this holds the full path of the chosen file. Set it before
        /// Invoke to prefill the name box.
        /// </summary>
        public string FileName
        {
            get { return Dialog.FileName; }
            set { Dialog.FileName = value; }
        }

        /// <summary>
        /// Read-only, because the dialog fills it when the user picks several files.
        /// </summary>
        public string[] FileNames
        {
            get { return Dialog.FileNames; }
        }

        public string Filter
        {
            get { return Dialog.Filter; }
            set { Dialog.Filter = value; }
        }

        /// <summary>
        /// Selects the entry of Filter shown first. The first filter has index 1.
        /// </summary>
        public int FilterIndex
        {
            get { return Dialog.FilterIndex; }
            set { Dialog.FilterIndex = value; }
        }

        public string InitialDirectory
        {
            get { return Dialog.InitialDirectory; }
            set { Dialog.InitialDirectory = value; }
        }

        /// <summary>
        /// When true, the dialog puts the current directory back to where it was before the dialog
        /// opened.
        /// </summary>
        public bool RestoreDirectory
        {
            get { return Dialog.RestoreDirectory; }
            set { Dialog.RestoreDirectory = value; }
        }

        /// <summary>
        /// Only the file name and extension of the chosen file, without its directory.
        /// </summary>
        public string SafeFileName
        {
            get { return Dialog.SafeFileName; }
        }

        public string[] SafeFileNames
        {
            get { return Dialog.SafeFileNames; }
        }

        public string Title
        {
            get { return Dialog.Title; }
            set { Dialog.Title = value; }
        }

        public bool ValidateNames
        {
            get { return Dialog.ValidateNames; }
            set { Dialog.ValidateNames = value; }
        }
    }
}
