using System.IO;
using Microsoft.Win32;

namespace Licensing.Common
{
    /// <summary>
    /// Finds the program registered to open a kind of file.
    /// </summary>
    public static class DefaultAppLocationProvider
    {
        /// <summary>
        /// Returns the full path of the program that opens <paramref name="fileName"/>, looked up
        /// by <paramref name="fileAssociation"/> (such as ".txt") or else by the file's extension;
        /// null when none is registered.
        /// </summary>
        public static string GetDefaultApplicationNameWithPath(string fileName, string fileAssociation)
        {
            string association = string.IsNullOrEmpty(fileAssociation) ? Path.GetExtension(fileName) : fileAssociation;
            string progId;
            string command;
            using (RegistryHelper classes = new RegistryHelper(Registry.ClassesRoot))
            {
                if (!classes.OpenSubKey(association, null, false) || !classes.GetValue(null, out progId))
                {
                    Log.TraceError("No file association for {0}", association);
                    return null;
                }
                classes.ResetHive();
                if (!classes.OpenSubKey(progId + @"\shell\open\command", null, false) || !classes.GetValue(null, out command))
                {
                    Log.TraceError("No open command for {0}", progId);
                    return null;
                }
            }

            // The command starts with the program, quoted when its path holds spaces.
            command = command.Trim();
            if (command.StartsWith("\""))
            {
                return command.Substring(1, command.IndexOf('"', 1) - 1);
            }
            int end = command.IndexOf(' ');
            return end < 0 ? command : command.Substring(0, end);
        }
    }
}
