/*
 * Holds the shared trace module that this assembly's logging writes to.
 */
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Xaxd.Rendezvous
{
    static class Log
    {
        public static readonly TraceModule Default = new TraceModule("Default");
    }
}
