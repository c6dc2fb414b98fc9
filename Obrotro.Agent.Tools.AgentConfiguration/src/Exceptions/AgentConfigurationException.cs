using System;

namespace Obrotro.Agent.Tools.AgentConfiguration.Exceptions
{
    /// <summary>
    /// Why the agent configuration cannot run.
    /// </summary>
    public enum AgentConfigurationErrorCode
    {
        MustBeAnAdmin = 1,
        BrokerAgentNotInstalled = 2
    }

    /// <summary>
    /// Raised by the checks made before a configuration run; ErrorCode tells which check failed.
    /// </summary>
    public class AgentConfigurationException : Exception
    {
        public AgentConfigurationException(AgentConfigurationErrorCode errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public AgentConfigurationErrorCode ErrorCode { get; private set; }
    }
}
