namespace Obrotro.Console.Common
{
    /// <summary>
    /// A log that keeps nothing, for applications that write their own log.
    /// </summary>
    public sealed class NullLog : ICommonLog
    {
    }
}
