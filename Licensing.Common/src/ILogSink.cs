using System;

namespace Licensing.Common
{
    /// <summary>
    /// Defines an interface for logging different sorts of events:
    /// Debug messages, exceptions and general trace messages.
    /// </summary>
    /// <remarks>
    /// This abstraction is provided to allow installer code to be logging-framework 
    /// agnostic for logging.
    /// This makes the code portable and also makes it possible to configure the logging 
    /// service completely for any specific need when integrating with this code.
    /// For eg. -> redirect the logging output to commandline (stdout/stderr) or o disk etc
    /// You may also implement this interface to wrap any particular logging framework of 
    /// choice. For eg. EventLog, log4net, Windows performance monitoring, ETW, .Net Trace, 
    /// custom logging framework etc.
    /// 
    /// The granularity for what needs to be logged at what level is left as an exercise to 
    /// the client.
    /// 
    /// A typical client may deriver a particular logSink from ILogSink and attach it to one or 
    /// more classes by dependency injection and use them judiciously for tracing or logging
    /// all sorts of messages.
    /// </remarks>
    public interface ILogSink
    {
        /// <summary>
        /// Implementations should not throw from any of these methods, since installer code calls
        /// them in the middle of operations and a logging failure would abort the step being
        /// logged.
        /// </summary>
        void DebugMsg(string message);
        void TraceEntryExit(string message);
        void TraceInfo(string message);
        void TraceErr(string message);        
        /// <summary>
        /// Takes the exception itself rather than a string so the sink decides how much of the
        /// stack trace and inner exceptions to record.
        /// </summary>
        void TraceException(Exception ex);
    }
}
