using System;

namespace Obrotro.Agent.Tools.AgentConfiguration.Exceptions
{
    /// <summary>
    /// A process could not be started.
    /// </summary>
    public class ProcessStartException : Exception
    {
        public ProcessStartException(string message)
            : base(message)
        {
        }
    }
}
