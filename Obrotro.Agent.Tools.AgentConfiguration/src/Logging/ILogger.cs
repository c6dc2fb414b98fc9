using System;
using System.Linq.Expressions;

namespace Obrotro.Agent.Tools.AgentConfiguration.Logging
{
    /// <summary>
    /// The agent configuration log. LogFunction writes an entry line with the named parameters
    /// (given as <c>() =&gt; value</c>) and, when the returned scope is disposed, an exit line.
    /// </summary>
    public interface ILogger
    {
        IDisposable LogFunction(string className, string methodName, params Expression<Func<object>>[] parameters);

        /// <summary>
        /// As LogFunction; the exit line also reports the ReturnValue set on the scope.
        /// </summary>
        ILogFunction<T> LogFunction<T>(string className, string methodName, params Expression<Func<object>>[] parameters);

        void LogInfo(string format, params object[] args);

        void LogError(string format, params object[] args);

        void LogException(Exception exception);
    }

    /// <summary>
    /// A function scope that carries the function's return value into its exit line.
    /// </summary>
    public interface ILogFunction<T> : IDisposable
    {
        T ReturnValue { get; set; }
    }
}
