using System;
using System.IO;

namespace Licensing.Common.Tests
{
    /// <summary>
    /// Points Mono's emulated registry at an empty folder of its own before the first registry
    /// access of the test process, so that tests never touch the machine's keys.
    /// </summary>
    internal static class TestRegistry
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "Licensing.Common.Tests.registry");

        static TestRegistry()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder);
        }

        public static void Use()
        {
        }
    }
}
