using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace Licensing.Common
{
    /// <summary>
    /// Process-wide trace log. Every line goes to each sink added with AddLogSink; with no sink
    /// the lines are dropped. Logging never throws into the caller.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Severity of a log line.
        /// </summary>
        public enum LogLevelEntry
        {
            Verbose,
            Info,
            Warning,
            Error,
            Fatal
        }

        /// <summary>
        /// A destination for log lines, such as a file or the Burn engine log.
        /// </summary>
        public abstract class LogSink
        {
            public abstract void WriteLine(LogLevelEntry logLevelEntry, string message);
        }

        /// <summary>
        /// Appends each line, with its time and level, to a file; the folder is created when
        /// missing.
        /// </summary>
        public class FileLogSink : LogSink
        {
            private readonly string _path;
            private readonly object _lock = new object();

            public FileLogSink(string path)
            {
                _path = path;
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }

            public override void WriteLine(LogLevelEntry logLevelEntry, string message)
            {
                string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}",
                    DateTime.Now, logLevelEntry, message, Environment.NewLine);
                lock (_lock)
                {
                    File.AppendAllText(_path, line);
                }
            }
        }

        private static readonly List<LogSink> _sinks = new List<LogSink>();

        public static void AddLogSink(LogSink logSink)
        {
            lock (_sinks)
            {
                _sinks.Add(logSink);
            }
        }

        public static void TraceInfo(string format, params object[] args)
        {
            Write(LogLevelEntry.Info, format, args);
        }

        public static void TraceError(string format, params object[] args)
        {
            Write(LogLevelEntry.Error, format, args);
        }

        /// <summary>
        /// Marks entry to or exit from the calling method, whose name is added to the message.
        /// </summary>
        public static void TraceEntryExit(string message, [CallerMemberName] string caller = "")
        {
            Write(LogLevelEntry.Verbose, "{0}: {1}", new object[] { caller, message });
        }

        public static void TraceException(Exception exception)
        {
            Write(LogLevelEntry.Error, "{0}", new object[] { exception });
        }

        private static void Write(LogLevelEntry logLevelEntry, string format, object[] args)
        {
            string message;
            try
            {
                // A message without arguments is written as it is, so braces in it are harmless.
                message = (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                message = format;
            }

            LogSink[] sinks;
            lock (_sinks)
            {
                sinks = _sinks.ToArray();
            }
            foreach (LogSink sink in sinks)
            {
                try
                {
                    sink.WriteLine(logLevelEntry, message);
                }
                catch (Exception)
                {
                    // A failing sink must not stop the step being logged.
                }
            }
        }
    }
}
