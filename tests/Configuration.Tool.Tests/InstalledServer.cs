using System;
using System.Diagnostics;
using System.IO;

namespace Configuration.Tool.Tests
{
    /// <summary>
    /// One License Server stand-in (stubs/LicenseServer/install.sh) in a folder of its own, with its own
    /// emulated registry, and the configuration tool run against it under Mono with the sc and netsh
    /// stand-ins on PATH; they record what they were asked in the same folder.
    /// </summary>
    internal sealed class InstalledServer : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "Configuration.Tool.Tests." + Guid.NewGuid().ToString("N"));

        private static readonly string Stubs = FindStubs();

        public InstalledServer()
        {
            Directory.CreateDirectory(Folder);
            Assert(Run("sh", Quote(Path.Combine(Stubs, "LicenseServer", "install.sh")) + " " + Quote(InstallDir)).ExitCode == 0);
        }

        public string InstallDir
        {
            get { return Path.Combine(Folder, "ls"); }
        }

        public string Read(string relativePath)
        {
            string path = Path.Combine(Folder, relativePath);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>
        /// Runs the tool with the arguments, as the installer does; returns its exit code and error output.
        /// </summary>
        public (int ExitCode, string Error) Tool(params string[] args)
        {
            string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Licensing.Configuration.Tool.exe");
            return Run("mono", Quote(tool) + " " + string.Join(" ", args));
        }

        /// <summary>
        /// Removes the value that marks the server as not yet configured.
        /// </summary>
        public void MarkConfigured()
        {
            Run("csharp", "-e \"Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@\\\"SOFTWARE\\Obrotro\\LicenseServer\\Install\\\", true).DeleteValue(\\\"Debug\\\");\"");
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private (int ExitCode, string Error) Run(string fileName, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["TMPDIR"] = Folder;
            start.EnvironmentVariables["PATH"] = Path.Combine(Stubs, "sc") + Path.PathSeparator + Path.Combine(Stubs, "netsh") +
                Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                process.StandardOutput.ReadToEndAsync();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, error);
            }
        }

        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        private static void Assert(bool condition)
        {
            if (!condition)
            {
                throw new InvalidOperationException("The License Server stand-in could not be installed");
            }
        }

        private static string FindStubs()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "LicenseServer")))
            {
                dir = dir.Parent;
            }

            return Path.Combine(dir.FullName, "stubs");
        }
    }
}
