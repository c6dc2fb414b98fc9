/*
 * Starts external processes. RunProcess runs a command with redirected output, waits up to a
 * timeout, and returns the exit code with captured stdout and stderr as ShellResults.
 * LaunchLogFile hands a file or command to the Windows shell and returns without waiting. Both
 * throw ProcessStartException when Process.Start gives back no process.
 */
using Obrotro.Agent.Tools.AgentConfiguration.Exceptions;
using System.ServiceProcess;

namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;

    public static class ShellUtil
    {
        /// <summary>
        /// Runs the command without a shell or window, capturing stdout and stderr. If it is still
        /// running after the timeout, the process is killed and an exception thrown. Output is read
        /// while it runs, so a full pipe cannot stall it.
        /// </summary>
        public static ShellResults RunProcess(string command, string arguments, string workingDir, TimeSpan timeout)
        {
            // Now kick-off the file
            ProcessStartInfo startInfo = new ProcessStartInfo(command, arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            if (!string.IsNullOrEmpty(workingDir))
            {
                startInfo.WorkingDirectory = workingDir;
            }

            using (Process process = Process.Start(startInfo))
            {
                if (process == null)
                {
                    throw new ProcessStartException(ExceptionStrings.ShellUtil_CouldNotStartProcess(command));
                }

                using (StreamReader reader = process.StandardOutput)
                using (StreamReader errors = process.StandardError)
                {
                    Task<string> output = reader.ReadToEndAsync();
                    Task<string> errorOutput = errors.ReadToEndAsync();
                    // The TimeSpan is truncated to whole milliseconds; for example, 1.5 seconds
                    // waits 1500 ms.
                    if (!process.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        process.Kill();
                        // This is System.ServiceProcess.TimeoutException, a different type from
                        // System.TimeoutException, so a catch of the latter does not catch it.
                        throw new System.ServiceProcess.TimeoutException(ExceptionStrings.ShellUtil_ProcessTimedOut(command));
                    }

                    // Result waits for each read to reach the end of its stream. ShellResults then
                    // copies both strings out of the StringReaders.
                    return new ShellResults(process.ExitCode, new StringReader(output.Result), new StringReader(errorOutput.Result));
                }
            }
        }

        /// <summary>
        /// UseShellExecute lets the shell open the target with its associated program. The Process
        /// object is disposed straight away, with no wait and no exit code check. Process.Start
        /// returns null when no new process starts, for example when an existing one handles the
        /// file, and that case is treated as a failure.
        /// </summary>
        public static void LaunchLogFile(string command, string workingDir)
        {
            var startInfo = new ProcessStartInfo(command, string.Empty)
                {
                    UseShellExecute = true
                };

            if (!string.IsNullOrEmpty(workingDir))
            {
                startInfo.WorkingDirectory = workingDir;
            }

            using (Process process = Process.Start(startInfo))
            {
                if (process == null)
                {
                    throw new ProcessStartException(ExceptionStrings.ShellUtil_CouldNotStartProcess(command));
                }
            }
        }
    }
}
