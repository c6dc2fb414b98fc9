using System.IO;

namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    public sealed class ShellResults
    {
        /// <summary>
        /// Both streams are read to the end here, so the readers can be disposed once this returns.
        /// A null reader gives an empty string.
        /// </summary>
        public ShellResults(int exitCode, TextReader stdOut, TextReader stdErr)
        {
            this.ExitCode = exitCode;

            // check that these exist as some commands just return an exit code
            this.StdOut = stdOut != null ? stdOut.ReadToEnd() : string.Empty;
            this.StdError = stdErr != null ? stdErr.ReadToEnd() : string.Empty;
        }

        public int ExitCode { get; private set; }
        public string StdOut { get; private set; }
        public string StdError { get; private set; }
    }
}
