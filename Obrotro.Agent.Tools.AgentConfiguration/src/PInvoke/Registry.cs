using WinRegistryKey = Microsoft.Win32.RegistryKey;

namespace Obrotro.Agent.Tools.AgentConfiguration.PInvoke
{
  /// <summary>
  /// This class provides the base implementation for the registry object.
  /// </summary>
  /// <remarks>
  /// This class was reimplemented to prevent namespace conflict between <see cref="WinRegistryKey"/> and our own registry key.
  /// </remarks>
  internal sealed class Registry
  {
    /// <summary>
    /// Open a hive key.
    /// </summary>
    /// <param name="hive">The hive key to open.</param>
    /// <param name="view">The registry view for which view to open the key.</param>
    /// <returns>The registry key.</returns>
    public RegistryKey OpenHive(Microsoft.Win32.RegistryHive hive, RegistryView view)
    {
      // Each call builds a new key object, which the caller owns and should dispose.
      return new RegistryKey(hive, view);
    }
  }
}
