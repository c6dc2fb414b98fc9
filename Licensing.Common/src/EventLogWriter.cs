using System;
using System.Diagnostics;

namespace Licensing.Common
{
    /// <summary>
    /// Writes entries to a Windows event log under one source, creating the source when missing.
    /// A failure is only traced.
    /// </summary>
    public class EventLogWriter
    {
        private readonly string _logName;
        private readonly string _source;

        public EventLogWriter(string logName, string source)
        {
            _logName = logName;
            _source = source;
        }

        public void LogError(string message, int eventId)
        {
            try
            {
                if (!EventLog.SourceExists(_source))
                {
                    EventLog.CreateEventSource(_source, _logName);
                }
                EventLog.WriteEntry(_source, message, EventLogEntryType.Error, eventId);
            }
            catch (Exception exception)
            {
                Log.TraceException(exception);
            }
        }
    }
}
