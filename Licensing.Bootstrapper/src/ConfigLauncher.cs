/*
 * Starts the post-install configuration tool with elevation and reports how it finished. First it
 * reads the tool's directory from the local machine registry into a field. Next it builds
 * command-line switches from the user's installation preferences and starts the tool with the
 * runas verb, then waits for the tool to exit. The result is the tool's exit code, or an
 * OperationResult value cast to int when the location lookup fails or the launch throws. Both
 * lookup failures give RegistryReadFailure.
 */
namespace Licensing.Bootstrapper
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Licensing.Common;
    using System.Text;
    using Microsoft.Win32;
        
    class ConfigLauncher
    {
        #region Private Data
        private const string RegistryKeyPath = @"SOFTWARE\Obrotro\LicenseServer\Install";
        /// <summary>
        /// This second path is handed to the registry helper together with the first when the key
        /// is opened.
        /// </summary>
        private const string OldRegistryKeyPath = @"SOFTWARE\Wow6432Node\Obrotro\LicenseServer\Install";
        private const string RegistryValuePostConfigToolDir = "PostConfigToolDir";

        /// <summary>
        /// This field is filled by GetConfigToolLocation through its out parameter.
        /// LaunchPostConfig reads it only after that call reports success.
        /// </summary>
        private string _sLSPostConfigToolLoc;
        private string _postConfigToolName = "Licensing.Configuration.Tool.exe";
        #endregion

        #region Constructor
        public ConfigLauncher()
        {

        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Function to launch Post Config Tool
        /// </summary>
        /// <returns>exit code of the tool, or the failure result code</returns>
        public int LaunchPostConfig()
        {
            // This lookup has to run first, because it sets the tool directory used to build
            // exeFilePath.
            OperationResult res = GetConfigToolLocation();
            
            if (res != OperationResult.Success)
            {
                Log.TraceInfo("Couldn't find config tool location");
                return (int)res;
            }

            // Executable with complete path
            string exeFilePath = Path.Combine(_sLSPostConfigToolLoc, _postConfigToolName);

            // Arguments
            string arguments = CreateArguments();

            // CreateArguments returns an empty string only when the first AppendFormat throws. For
            // example, a null LogPath throws at EndsWith, so nothing is appended. In that case no
            // process starts and the method returns res, which is still Success.
            if (!string.IsNullOrEmpty(arguments))
            {
                // Initialize system process
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = exeFilePath,
                    CreateNoWindow = true,
                    UseShellExecute = true,
                    Arguments = arguments,
                    RedirectStandardError = false,
                    Verb = "runas"
                };

                Process process = new Process()
                {
                    StartInfo = startInfo
                };
                
                try
                {
                    Log.TraceInfo("Launching Post Config {0} {1}", exeFilePath, arguments);
                    process.Start();                    
                    // The call blocks until the tool exits. The caller gets the raw exit code,
                    // whatever the tool chose.
                    process.WaitForExit();
                    int elevatedConfigToolReturnValue = process.ExitCode;
                    Log.TraceInfo("Post Config tool process returned {0}", elevatedConfigToolReturnValue);
                    return elevatedConfigToolReturnValue;
                }
                catch (Exception ex)
                {
                    Log.TraceException(ex);
                    res = OperationResult.Exception;
                    // A failure to start the tool, such as a refused elevation prompt that throws,
                    // is logged and returned as the Exception result code. The finally block still
                    // disposes the process.
                    return (int)res;
                }
                finally
                {
                    process.Dispose();
                }
            }

            Log.TraceInfo("No Arguments");
            return (int)res;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Function to create arguments from settings available in the UserPreference
        /// </summary>
        /// <returns>string comprising of Arguments for the elevated Config Tool</returns>
        private string CreateArguments()
        {
            // Produces text such as /LSPORT=a /VDPORT=b ... /SARENEWALOPTIN=x, followed by the
            // optional flags.
            StringBuilder arg = new StringBuilder();

            try
            {
                // NO_FIREWALL is the inverse of ConfigureFirewall: 0 when the firewall should be
                // configured, 1 when it should not. Each switch ends with a space so the next one
                // can follow it. LOGPATH is quoted, so a path containing spaces stays one argument,
                // and a trailing backslash is doubled so that it does not escape the closing quote.
                arg.AppendFormat("/LSPORT={0} /VDPORT={1} /MCPORT={2} /WSLPORT={3} /NO_FIREWALL={4} /LOGPATH=\"{5}\" ",
                                        InstallationEnvironment.UserPrefs.LSPort,
                                        InstallationEnvironment.UserPrefs.VDPort,
                                        InstallationEnvironment.UserPrefs.LACPort,
                                        InstallationEnvironment.UserPrefs.WSLPort,
                                        InstallationEnvironment.UserPrefs.ConfigureFirewall ? 0 : 1,
                                        InstallationEnvironment.UserPrefs.LogPath + (InstallationEnvironment.UserPrefs.LogPath.EndsWith("\\") ? "\\" : string.Empty));
                if (InstallationEnvironment.UserPrefs.AnalyticsOptInPreference != null)
                {
                    // The CEIPOPTIN switch is left out completely when the preference is null. It
                    // is not sent with an empty value.
                    arg.AppendFormat(@"/CEIPOPTIN={0} ", InstallationEnvironment.UserPrefs.AnalyticsOptInPreference.ToString());
                }
                arg.AppendFormat(@"/SARENEWALOPTIN={0} ", InstallationEnvironment.UserPrefs.SARenewalOptInPreference.ToString());
                // The CEIPONLY and READCEIP flags are added only when set, always with the value
                // 1, and are never sent as 0.
                if (InstallationEnvironment.UserPrefs.ConfigureAnalyticsOnly)
                {
                    arg.Append(@"/CEIPONLY=1 ");
                }
                if (InstallationEnvironment.UserPrefs.ReadAnalyticsOnly)
                {
                    arg.Append(@"/READCEIP=1 ");
                }
            }
            catch (Exception ex)
            {
                // An exception after the first switch is logged, and whatever was appended so far
                // is still returned. That partial argument list then goes to the tool.
                Log.TraceException(ex);
            }

            return arg.ToString();
        }

        private OperationResult GetConfigToolLocation()
        {
            // The using block disposes the helper on every return path, including the two failure
            // returns.
            using (RegistryHelper registryHelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (!registryHelper.OpenSubKey(RegistryKeyPath, OldRegistryKeyPath, false))
                {
                    Log.TraceError(@"Unable to read registry {0}", RegistryKeyPath);
                    return OperationResult.RegistryReadFailure;
                }

                if (!registryHelper.GetValue(RegistryValuePostConfigToolDir, out _sLSPostConfigToolLoc))
                {
                    Log.TraceError(@"Unable to read registry {0}\{1}", registryHelper.Name, RegistryValuePostConfigToolDir);
                    return OperationResult.RegistryReadFailure;
                }
            }
            return OperationResult.Success;
        }

        #endregion
    }
}
