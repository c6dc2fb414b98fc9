using System.Diagnostics;
using System.Globalization;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>
    /// A named source of trace messages. Each message is written to the trace listeners with the
    /// module name in front of it.
    /// </summary>
    public class TraceModule
    {
        private readonly string name;

        public TraceModule(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Traces an error; the format is applied only when arguments are given.
        /// </summary>
        public void TraceError(string format, params object[] args)
        {
            Trace.TraceError(this.Format(format, args));
        }

        /// <summary>
        /// Traces an informational message; the format is applied only when arguments are given.
        /// </summary>
        public void TraceInformation(string format, params object[] args)
        {
            Trace.TraceInformation(this.Format(format, args));
        }

        private string Format(string format, object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            return this.name + ": " + message;
        }
    }
}
