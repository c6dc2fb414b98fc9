/*
 * Writes the configuration log as time-stamped lines appended to one file. LogInfo and LogError
 * format a message, and LogException writes the exception's full text. LogFunction writes an ENTER
 * line with its evaluated parameters and returns a scope whose Dispose writes the matching EXIT
 * line. Every line goes through Write, which reads the file name from LoggerFiles.Instance on each
 * call, so nothing is written while that name is null or empty.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

namespace Obrotro.Agent.Tools.AgentConfiguration.Logging
{
    /// <summary>
    /// Appends time-stamped lines to the file LoggerFiles.Instance.LogFilename names.
    /// </summary>
    internal sealed class Logger : ILogger
    {
        /// <summary>
        /// Static, so every Logger instance shares one lock, since they all append to the same file
        /// name.
        /// </summary>
        private static readonly object s_fileLock = new object();

        public IDisposable LogFunction(string className, string methodName, params Expression<Func<object>>[] parameters)
        {
            // The caller gets only an IDisposable and cannot set ReturnValue, so the EXIT line
            // from this overload never has a "returned" part.
            return LogFunction<object>(className, methodName, parameters);
        }

        public ILogFunction<T> LogFunction<T>(string className, string methodName, params Expression<Func<object>>[] parameters)
        {
            // Each parameter expression is compiled and invoked right here, so the log shows the
            // value at entry and not at exit; each pair is joined as the NameOf text, "=", and the
            // value.
            var arguments = parameters.Select(p => TypeInspection.NameOf(p) + "=" + p.Compile()());
            Write("ENTER", className + "." + methodName + "(" + string.Join(", ", arguments) + ")");
            return new FunctionScope<T>(className + "." + methodName);
        }

        public void LogInfo(string format, params object[] args)
        {
            Write("INFO", Format(format, args));
        }

        public void LogError(string format, params object[] args)
        {
            Write("ERROR", Format(format, args));
        }

        public void LogException(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        /// <summary>
        /// A message without arguments is written as it is, so braces in it need no escaping.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static void Write(string level, string text)
        {
            var filename = LoggerFiles.Instance.LogFilename;
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            // Local time to the millisecond, for example "2001-02-03 04:05:06.789 INFO text", with
            // a newline so each call is one line.
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + level + " " + text + Environment.NewLine;
            lock (s_fileLock)
            {
                // AppendAllText creates a missing file but not a missing folder, so the folder is
                // made first, inside the lock so two threads do not race on it.
                var directory = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.AppendAllText(filename, line);
            }
        }

        private sealed class FunctionScope<T> : ILogFunction<T>
        {
            private readonly string _function;
            private bool _hasReturnValue;
            private T _returnValue;

            public FunctionScope(string function)
            {
                _function = function;
            }

            public T ReturnValue
            {
                get { return _returnValue; }
                set
                {
                    _returnValue = value;
                    _hasReturnValue = true;
                }
            }

            public void Dispose()
            {
                // "returned" appears only once ReturnValue has been set, even to null; for example
                // "Cls.Run returned 3", and otherwise just "Cls.Run".
                Write("EXIT", _hasReturnValue ? _function + " returned " + _returnValue : _function);
            }
        }
    }
}
