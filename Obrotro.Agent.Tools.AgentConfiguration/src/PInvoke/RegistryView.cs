namespace Obrotro.Agent.Tools.AgentConfiguration.PInvoke
{
    /// <summary>
    /// The registry view a key is opened in. RegistryKey ORs the value into the access mask, so
    /// the values are the access flags: none for the default view, KEY_WOW64_32KEY for the 32-bit
    /// view.
    /// </summary>
    public enum RegistryView
    {
        Default = 0,
        Registry32 = 0x200
    }
}
