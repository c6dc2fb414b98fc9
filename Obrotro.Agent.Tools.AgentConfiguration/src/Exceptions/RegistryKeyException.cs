using System;

namespace Obrotro.Agent.Tools.AgentConfiguration.Exceptions
{
    /// <summary>
    /// A registry key could not be opened or created.
    /// </summary>
    public class RegistryKeyException : Exception
    {
        public RegistryKeyException(string subKey)
            : base(ExceptionStrings.RegistryKey_CouldNotOpen(subKey))
        {
        }
    }
}
