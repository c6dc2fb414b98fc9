namespace Obrotro.Agent.Tools.AgentConfiguration
{
    /// <summary>
    /// The Windows versions the configuration tells apart. Invalid means not known (yet).
    /// </summary>
    public enum OS
    {
        Invalid = 0,
        Windows2000Server,
        WindowsXP,
        WindowsServer2003,
        WindowsServer2003R2,
        WindowsVista,
        Windows7,
        WindowsServer2008R2,
        Windows8,
        Windows8Server
    }
}
