using System;
using System.IO;
using System.Windows;
using Unity;
using Licensing.Common;
using Obrotro.Console.CommonControls.Services;
using Obrotro.Console.CommonControls.DialogHost;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;

namespace Licensing.UI.Common.Utilities
{
    /// <summary>
    /// This class can be used to encapsulate calling the common open file dialog API 
    /// for opening a native folder browser.
    /// </summary>
    public class OpenFolderDialog
    {
        /// <summary>
        /// Selected path, initialised (if not empty) when the dialog is opened.
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// The title to be shown on the dialog box.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Shows the dialog and returns a result.
        /// </summary>
        /// <returns>Ok if user pressed OK/done and the folder could be read, Cancel otherwise.</returns>
        public CommonFileDialogResult ShowDialog()
        {
            CommonOpenFileDialog browseFolder = new CommonOpenFileDialog { 
                EnsureReadOnly = true, 
                IsFolderPicker = true,
                // allow non file system items in the selection (restricted to IShellFolder)
                AllowNonFileSystemItems = true,
                Title = Title,
            };

            // Start folder: the Documents library when no path is set, the given folder if it
            // exists, otherwise Program Files.
            if (string.IsNullOrEmpty(SelectedPath))
            {
                browseFolder.InitialDirectoryShellContainer = KnownFolders.DocumentsLibrary as ShellContainer;
            }
            else if (Directory.Exists(SelectedPath))
            {
                browseFolder.InitialDirectory = SelectedPath;
            }
            else
            {
                browseFolder.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }

            // SelectedPath changes only when the user confirms and the choice parses as a folder;
            // otherwise it keeps its old value.
            var dialogResult = browseFolder.ShowDialog();
            if (dialogResult == CommonFileDialogResult.Ok)
            {
                try
                {
                    ShellObject shellObject = browseFolder.FileAsShellObject;
                    ShellContainer shellObjectAsContainer;

                    // Throws if the chosen item is not a container; the catch logs it and turns
                    // the result into Cancel.
                    shellObjectAsContainer = (ShellContainer)shellObject;
                    // Because non-file-system items are allowed, this is the shell parsing name,
                    // which need not be a drive path.
                    SelectedPath = shellObjectAsContainer.ParsingName;
                }
                catch (Exception e)
                {
                    Log.TraceError("Could not parse folder from CommonOpenFileDialog. Error: {0}", e.Message);
                    dialogResult = CommonFileDialogResult.Cancel;
                }

            }

            return dialogResult;
        }

    }
}
