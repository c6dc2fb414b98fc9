using System;
using System.Diagnostics;

namespace Licensing.Common
{
    /// <summary>
    /// Starts a command line, such as "C:\...\cmd.exe" /c start "" "file", under the identity of
    /// the current user.
    /// </summary>
    public class ProcessCreator : IDisposable
    {
        private Process _process;

        /// <summary>
        /// The first token of the command line, quoted or not, is the program; the rest is passed
        /// to it as its arguments.
        /// </summary>
        public void CreateProcessUsingToken(string commandLine)
        {
            string trimmed = commandLine.Trim();
            int programEnd = trimmed.StartsWith("\"") ? trimmed.IndexOf('"', 1) + 1 : trimmed.IndexOf(' ');
            if (programEnd <= 0)
            {
                programEnd = trimmed.Length;
            }
            string program = trimmed.Substring(0, programEnd).Trim('"');
            string arguments = trimmed.Substring(programEnd).Trim();

            Log.TraceInfo("Starting {0} {1}", program, arguments);
            _process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
        }

        public void Dispose()
        {
            if (_process != null)
            {
                _process.Dispose();
                _process = null;
            }
        }
    }
}
