using System;
using System.Diagnostics;
using System.IO;

namespace Bootstrapper.Tests
{
    /// <summary>
    /// One machine for the installer: a folder of its own with its own emulated registry, where the installer
    /// (009) runs under the Burn engine stand-in, with the sc and netsh stand-ins on PATH for the configuration
    /// tool it starts.
    /// </summary>
    internal sealed class Machine : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "Bootstrapper.Tests." + Guid.NewGuid().ToString("N"));

        private static readonly string Root = FindRoot();

        public Machine()
        {
            Directory.CreateDirectory(Folder);
        }

        public string InstallDir
        {
            get { return Path.Combine(Folder, "ls"); }
        }

        /// <summary>
        /// Installs the License Server stand-in, as an older version left it.
        /// </summary>
        public void InstallServer(string option = "")
        {
            if (Run("sh", Quote(Path.Combine(Root, "stubs", "LicenseServer", "install.sh")) + " " + Quote(InstallDir) + " " + option) != 0)
            {
                throw new InvalidOperationException("The License Server stand-in could not be installed");
            }
        }

        /// <summary>
        /// Runs the installer through the engine stand-in, its log in bundle/bundle.log, and returns its exit code.
        /// </summary>
        public int Installer(params string[] args)
        {
            string engine = Path.Combine(Root, "stubs", "BurnEngine", "bin", "Debug", "BurnEngine.exe");
            return Run("mono", Quote(engine) + " -log " + Quote(Path.Combine(Folder, "bundle", "bundle.log")) + " " + string.Join(" ", args));
        }

        public string Read(string relativePath)
        {
            string path = Path.Combine(Folder, relativePath);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public void Write(string relativePath, string oldText, string newText)
        {
            File.WriteAllText(Path.Combine(Folder, relativePath), Read(relativePath).Replace(oldText, newText));
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private int Run(string fileName, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Root
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["TMPDIR"] = Folder;
            start.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs", "sc") + Path.PathSeparator + Path.Combine(Root, "stubs", "netsh") +
                Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string Quote(string text)
        {
            return "\"" + text + "\"";
        }

        private static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "BurnEngine")))
            {
                dir = dir.Parent;
            }

            return dir.FullName;
        }
    }
}
