/*
 * Collects the names of Burn string variables that hold log file paths and copies the existing log
 * files into the user's chosen log directory. The list starts with the bundle log variable, and
 * AddPackageLogVariable adds a package's install and rollback log variables. CopyLogs walks the
 * list in the order the names were added. A variable is copied only if it was registered before
 * CopyLogs runs.
 */
namespace Licensing.Bootstrapper
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using Licensing.Common;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public class BundleLogsHandler
    {
        private BootstrapperApplication _bootstrapper;
        private List<string> _logVariables = new List<string>();

        public BundleLogsHandler(BootstrapperApplication bootStrapper)
        {            
            _logVariables.Add("WixBundleLog");
            _bootstrapper = bootStrapper;
        }

        public BootstrapperApplication Bootstrapper
        {
            get { return _bootstrapper; }
        }        

        public void AddPackageLogVariable(string packageId)
        {            
            // For a package id such as Core, this adds WixBundleLog_Core and
            // WixBundleRollbackLog_Core.
            _logVariables.Add("WixBundleLog_" + packageId);
            _logVariables.Add("WixBundleRollbackLog_" + packageId);
        }

        public void CopyLogs()
        {
            try
            {
            string logPath = InstallationEnvironment.UserPrefs.LogPath;
            Log.TraceInfo(@"Logs directory {0}", logPath);

            if (!Directory.Exists(logPath))
            {
                Log.TraceInfo(@"Directory {0} doesn't exist so creating it", logPath);
                Directory.CreateDirectory(logPath);
            }

            foreach (string logVariable in _logVariables)
            {
                // A name the engine does not define is skipped without any message.
                if (Bootstrapper.Engine.StringVariables.Contains(logVariable))
                {
                    string logFilePath = Bootstrapper.Engine.StringVariables[logVariable];
                    // A file that is already in the log directory stays where it is. The check
                    // compares the file's directory name with logPath as exact strings.
                    if (File.Exists(logFilePath) && (Path.GetDirectoryName(logFilePath) != logPath))
                    {                        
                        FileInfo srcFileInfo = new FileInfo(logFilePath);
                        // The copy keeps the source file name. Overwrite is off, so if a file of
                        // that name already exists in the target, CopyTo throws and the catch
                        // below ends the loop. Variables later in the list are then not copied.
                        srcFileInfo.CopyTo(Path.Combine(logPath, srcFileInfo.Name), false);
                    }
                }
            }
            }
            catch(Exception exception)
            {
                // Any failure, including failing to create the directory, is only written to Trace
                // and not rethrown, so a log problem cannot stop the caller.
                Trace.WriteLine("Unable to copy files " + exception.ToString());
            }
        }
    }
}
