using System;

namespace Licensing.Common
{
    using System.Diagnostics;
    using System.IO;
    using System.Security.Principal;

    /// <summary>
    /// Helper to launch application
    /// </summary>
    public static class ApplicationLaunchHelper
    {
        // Process commands to execute user specific commands
        // process name
        private const string processCmdName = "cmd.exe";

        // process launch commands
        private const string processCmdLaunchCommands = "\"{0}\" /c start \"\" \"{1}\"";

        // process command folder
        private const Environment.SpecialFolder processCmdFolder = Environment.SpecialFolder.System;

        /// <summary>
        /// Construct command line argument to launch file/application
        /// </summary>
        /// <param name="fileName">File name to launch (can be full path or filename)</param>
        /// <param name="processName">process name to launch (like cmd.exe)</param>
        /// <param name="specialFolder">location of the process in special folder</param>
        /// <param name="processLaunchCommands">commands, which should be used to launch process</param>
        /// <param name="fileAssociation">file association (used with task scheduler)</param>
        /// <returns>string, which can be used to execute particular process (like cmd.exe)</returns>
        private static string ConstructCommandLineParameter(string fileName,
                                                            string processName = processCmdName,
                                                            Environment.SpecialFolder specialFolder = processCmdFolder,
                                                            string processLaunchCommands = processCmdLaunchCommands,
                                                            string fileAssociation = null)
        {
            Log.TraceEntryExit("Entry");
            string processCmdLaunchParameters = null;
            try
            {
                // sanity checks
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    Log.TraceError("Invalid filename");
                    return null;
                }

                // a quote would end the quoted argument and let the rest run as a command
                if (fileName.IndexOf('"') >= 0)
                {
                    Log.TraceError("Invalid filename");
                    return null;
                }

                // The result is the cmd.exe template filled with the executable path and the file.
                // For example, System folder plus "cmd.exe" and "a.txt" gives "...\cmd.exe" /c
                // start "" "a.txt".
                string processLocation = null;

                // initialize proc location of processName (like cmd.exe) only, if processName is not circumvented
                if (!string.IsNullOrWhiteSpace(processName))
                {
                    string folderPath = Environment.GetFolderPath(specialFolder);
                    processLocation = Path.Combine(folderPath, processName);
                }
                // otherwise get it's location based on file association
                else
                {
                    // try to find association for the file and retrieve its exceutable name
                    processLocation = DefaultAppLocationProvider.GetDefaultApplicationNameWithPath(fileName, fileAssociation);
                }

                // PROCESS PARAMETERS:
                // set up process parameters which will be passed while launching current assembly
                processCmdLaunchParameters = string.Format(processLaunchCommands, processLocation, fileName);
            }
            catch (Exception ex)
            {
                Log.TraceError("ConstructCommandLineParameter has thrown an exception: {0}", ex.ToString());
                // Null is returned on every failure, and the caller treats null or blank as a
                // reason to launch nothing.
                return null;
            }
            Log.TraceEntryExit("Exit");
            return processCmdLaunchParameters;
        }

        /// <summary>
        /// Launch application 
        /// </summary>
        /// <param name="fileName">filename to launch (can be full path or filename)</param>
        /// <param name="processName">process name to execute (like cmd.exe)</param>
        /// <param name="specialFolder">process location, in special folders</param>
        /// <param name="processLaunchCommands">commands to start application from command line</param>
        /// <param name="fileAssociation">used with task schedular</param>
        private static void LaunchApplicationUsingUserToken(
            string fileName,
            string processName = processCmdName,
            Environment.SpecialFolder specialFolder = processCmdFolder,
            string processLaunchCommands = processCmdLaunchCommands,
            string fileAssociation = null)
        {
            Log.TraceEntryExit("Entry");
            try
            {
                // Get process launch parameter
                var processCmdLaunchParameters =
                    ConstructCommandLineParameter(fileName, processName, specialFolder, processLaunchCommands,
                                                  fileAssociation);
                if (string.IsNullOrWhiteSpace(processCmdLaunchParameters))
                {
                    Log.TraceError("Invalid Commands");
                    return;
                }

                // Launch command line process

                // Get the initialize process
                using (ProcessCreator processCreator = new ProcessCreator())
                {
                    // Since we want to launch the next application as a user, so we will use the current userIdentity and start the process.
                    processCreator.CreateProcessUsingToken(processCmdLaunchParameters);
                }
            }
            catch (Exception ex)
            {
                Log.TraceError("LaunchApplicationUsingUserToken has thrown an exception: {0}", ex.ToString());
                return;
            }
            Log.TraceEntryExit("Exit");
        }

        /// <summary>
        /// Launch application 
        /// If current user is admin then it's executed with userToken
        /// </summary>
        /// <param name="fileName">filename to launch (can be full path or filename)</param>
        /// <param name="processName">process name to execute (like cmd.exe)</param>
        /// <param name="specialFolder">process location, in special folders</param>
        /// <param name="processLaunchCommands">commands to start application from command line</param>
        /// <param name="fileAssociation">used with task schedular</param>
        public static void LaunchApplication(
            string fileName,
            string processName = processCmdName,
            Environment.SpecialFolder specialFolder = processCmdFolder,
            string processLaunchCommands = processCmdLaunchCommands,
            string fileAssociation = null)
        {
            Log.TraceEntryExit("Entry");
            try
            {
                // check if current user is admin
                var windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent(TokenAccessLevels.AllAccess));
                if (windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    // current user is admin, launch application with it's user token
                    LaunchApplicationUsingUserToken(fileName, processName, specialFolder, processLaunchCommands, fileAssociation);
                }
                else
                {
                    // A non-admin caller is already running as the user, so the shell opens the
                    // file with its default handler. The quote check in
                    // ConstructCommandLineParameter does not run on this path.
                    Process process = new Process();

                    // Set the file name of the process as the default file name (used to launch application via OS).
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.RedirectStandardOutput = false;

                    // set the file name
                    process.StartInfo.FileName = fileName;

                    // start it & release the handle to the started process.
                    process.Start();
                    process.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Every exception is swallowed and logged, so callers cannot tell whether anything
                // was launched.
                Log.TraceError("LaunchApplication has thrown an exception: {0}", ex.ToString());
                return;
            }
            Log.TraceEntryExit("Exit");
        }
    }
}
