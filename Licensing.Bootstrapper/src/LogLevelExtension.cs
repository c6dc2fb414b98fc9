/*
 * Translates the shared log's levels into Burn engine log levels. EngineLogSink uses it when it
 * forwards messages to the engine.
 */
using Licensing.Common;

namespace Licensing.Bootstrapper
{
    public static class LogLevelExtension
    {
        public static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel ToLogLevel(this Log.LogLevelEntry value)
        {
            switch (value)
            {                
                case Log.LogLevelEntry.Verbose:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose;
                case Log.LogLevelEntry.Info:                
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard;
                case Log.LogLevelEntry.Error:
                // Error and Fatal both become Error, so the engine log cannot tell the two apart.
                case Log.LogLevelEntry.Fatal:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error;
                case Log.LogLevelEntry.Warning:
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Debug;
                default:
                    // Any level without a case here is passed to the engine as None.
                    return Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.None;
            }
        }
    }
}
