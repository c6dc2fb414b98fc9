namespace Obrotro.Agent.Tools.AgentConfiguration
{
    /// <summary>
    /// What MainDataModel.Commit does.
    /// </summary>
    public enum ExecutionMode
    {
        Configure,
        Reconfigure,
        DumpConfiguration,
        Upgrade,
        Unconfigure
    }
}
