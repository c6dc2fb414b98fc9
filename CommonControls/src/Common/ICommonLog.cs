namespace Obrotro.Console.Common
{
    /// <summary>
    /// The log an application hands to the common framework through <see cref="CommonInitialization.Initialize"/>;
    /// it is registered in the application's container.
    /// </summary>
    public interface ICommonLog
    {
    }
}
