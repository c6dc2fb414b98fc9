namespace Obrotro.Agent.Tools.AgentConfiguration
{
    /// <summary>
    /// The release of the installed Virtual Desktop Agent, as MainDataModel finds it.
    /// </summary>
    public enum VdaVersion
    {
        NotInstalled,
        Excalibur,
        Bordeaux,
        Cork,
        Rhone,
        Alsace,
        Ibiza,
        Unknown
    }
}
