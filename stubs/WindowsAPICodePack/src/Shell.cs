// Stand-in for the Windows API Code Pack's shell objects (Microsoft.WindowsAPICodePack.Shell), which no package
// registry serves. Only the members Licensing.UI.Common calls: an item named by its parsing name (a file system
// path here), folders as containers, and the Documents library as a known folder.
using System;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// An item of the shell namespace, named by its parsing name.
    /// </summary>
    public class ShellObject
    {
        internal ShellObject(string parsingName)
        {
            ParsingName = parsingName;
        }

        /// <summary>
        /// The name that identifies the item in the shell namespace; for file system items, its full path.
        /// </summary>
        public string ParsingName { get; private set; }

        /// <summary>
        /// Creates the shell item for a path: a container for an existing folder, a plain item otherwise.
        /// </summary>
        public static ShellObject FromParsingName(string parsingName)
        {
            string fullPath = Path.GetFullPath(parsingName);
            return Directory.Exists(fullPath) ? new ShellContainer(fullPath) : new ShellObject(fullPath);
        }
    }

    /// <summary>
    /// A shell item that holds other items: a folder.
    /// </summary>
    public class ShellContainer : ShellObject
    {
        internal ShellContainer(string parsingName)
            : base(parsingName)
        {
        }
    }

    /// <summary>
    /// The well-known folders of the current user.
    /// </summary>
    public static class KnownFolders
    {
        /// <summary>
        /// The user's Documents library.
        /// </summary>
        public static ShellObject DocumentsLibrary
        {
            get { return ShellObject.FromParsingName(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)); }
        }
    }
}
