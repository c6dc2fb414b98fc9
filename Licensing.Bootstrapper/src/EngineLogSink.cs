namespace Licensing.Bootstrapper
{
    using Licensing.Common;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    /// <summary>
    /// Sends each message written through the shared Log to the Burn engine's log, with its level
    /// translated by ToLogLevel.
    /// </summary>
    public class EngineLogSink : Log.LogSink
    {
        public override void WriteLine(Log.LogLevelEntry logLevelEntry, string message)
        {
            LicenseServerBootstrapper.LicenseServerBAModel.Engine.Log(logLevelEntry.ToLogLevel(), message);
        }
    }
}
