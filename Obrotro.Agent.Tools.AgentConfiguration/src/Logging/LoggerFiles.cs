namespace Obrotro.Agent.Tools.AgentConfiguration.Logging
{
    /// <summary>
    /// The log file names of the running program, set by the program that hosts the configuration.
    /// An empty LogFilename means no log file is written.
    /// </summary>
    public sealed class LoggerFiles
    {
        private static readonly LoggerFiles s_instance = new LoggerFiles();

        private LoggerFiles()
        {
        }

        public static LoggerFiles Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Full path of the log file the Logger appends to.
        /// </summary>
        public string LogFilename { get; set; }

        /// <summary>
        /// Full path of a symbolic link to be made to the log file.
        /// </summary>
        public string SymLinkLogFilename { get; set; }
    }
}
