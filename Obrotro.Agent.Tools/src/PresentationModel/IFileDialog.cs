using System.ComponentModel;

namespace Obrotro.Agent.Tools.PresentationModel
{
    /// <summary>
    /// The settings and results the open and save file dialogs share.
    /// </summary>
    public interface IFileDialog
    {
        /// <summary>
        /// Raised when the user accepts a file name; setting Cancel keeps the dialog open.
        /// </summary>
        event CancelEventHandler FileOk;

        bool AddExtension { get; set; }

        bool CheckFileExists { get; set; }

        bool CheckPathExists { get; set; }

        string DefaultExt { get; set; }

        bool DereferenceLinks { get; set; }

        string FileName { get; set; }

        string[] FileNames { get; }

        string Filter { get; set; }

        int FilterIndex { get; set; }

        string InitialDirectory { get; set; }

        bool RestoreDirectory { get; set; }

        string SafeFileName { get; }

        string[] SafeFileNames { get; }

        string Title { get; set; }

        bool ValidateNames { get; set; }
    }
}
