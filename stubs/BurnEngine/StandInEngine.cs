// Stand-in for the WiX Burn engine (see Program.cs): the engine side of IBootstrapperEngine and the engine thread that
// answers Detect, Plan and Apply with Burn's events.
namespace BurnEngine
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// Holds the bundle variables and runs the application's requests one by one on the engine thread, as Burn does.
    /// </summary>
    public class StandInEngine : IBootstrapperEngine
    {
        private const int S_OK = 0;
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        /// <summary>HRESULT of ERROR_INSTALL_USEREXIT, which Burn reports when the application cancels.</summary>
        private const int E_USEREXIT = unchecked((int)0x80070642);

        private readonly object _lock = new object();
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();
        private readonly BlockingCollection<Action> _requests = new BlockingCollection<Action>();
        private readonly List<Package> _packages = new List<Package>();
        private readonly string _applicationFolder;
        private string _bundleId;
        private string _logFile;
        private int _packageLogs;
        private IBootstrapperApplication _application;
        private RequestState _relatedBundleState;
        private string _relatedBundleId;
        private int _exitCode;

        public StandInEngine(string applicationFolder)
        {
            _applicationFolder = applicationFolder;
        }

        /// <summary>Version of an installed related bundle (and of its product), or null when there is none.</summary>
        public Version RelatedVersion { get; set; }

        /// <summary>True when this bundle's packages are already installed.</summary>
        public bool Installed { get; set; }

        /// <summary>The status planning fails with, or 0 when it succeeds.</summary>
        public int PlanStatus { get; set; }

        /// <summary>An error message each MSI package reports as it executes, or null for none.</summary>
        public string MsiError { get; set; }

        /// <summary>What installing a package does here, by package id: a command line, formatted with the variables.</summary>
        public Dictionary<string, string> PackageCommands { get; } = new Dictionary<string, string>();

        private class Package
        {
            public string Id;
            public string Type;
            public bool Permanent;
            public bool Prerequisite;
            public PackageState State;
            public ActionState Execute;
        }

        /// <summary>
        /// Sets a string variable, as a NAME=VALUE argument of Burn's command line does.
        /// </summary>
        public void SetVariable(string name, string value)
        {
            lock (_lock)
            {
                _variables[name] = value;
            }
        }

        /// <summary>
        /// Reads the bundle and its packages from the application's BootstrapperApplicationData.xml and sets Burn's
        /// built-in variables.
        /// </summary>
        public void Start(Version bundleVersion, string logFile, Command command)
        {
            XmlDocument data = new XmlDocument();
            data.Load(Path.Combine(_applicationFolder, "BootstrapperApplicationData.xml"));
            XmlNamespaceManager ns = new XmlNamespaceManager(data.NameTable);
            ns.AddNamespace("ba", "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData");
            XmlElement bundle = (XmlElement)data.SelectSingleNode("/ba:BootstrapperApplicationData/ba:WixBundleProperties", ns);
            _bundleId = bundle.GetAttribute("Id");
            HashSet<string> prerequisites = new HashSet<string>(data.SelectNodes("//ba:WixMbaPrereqInformation", ns)
                .Cast<XmlElement>().Select(x => x.GetAttribute("PackageId")));
            foreach (XmlElement element in data.SelectNodes("//ba:WixPackageProperties", ns))
            {
                // Unlike Burn, which detects each package on the machine, this stub sets a
                // package's state only from the Installed property and the prerequisite list in
                // the application data.
                Package package = new Package()
                {
                    Id = element.GetAttribute("Package"),
                    Type = element.GetAttribute("PackageType"),
                    Permanent = element.GetAttribute("Permanent") == "yes",
                    Prerequisite = prerequisites.Contains(element.GetAttribute("Package"))
                };
                // The running managed application shows that its prerequisites are present.
                package.State = package.Prerequisite || Installed ? PackageState.Present : PackageState.Absent;
                _packages.Add(package);
            }

            _logFile = logFile ?? Path.Combine(Path.GetTempPath(), string.Format("{0}_{1:yyyyMMddHHmmss}.log",
                bundle.GetAttribute("DisplayName").Replace(' ', '_'), DateTime.Now));
            Directory.CreateDirectory(Path.GetDirectoryName(_logFile));
            _variables["WixBundleVersion"] = bundleVersion;
            _variables["WixBundleLog"] = _logFile;
            Log(LogLevel.Standard, string.Format("Burn stand-in: bundle {0} version {1}, action {2}, display {3}, command line '{4}'",
                _bundleId, bundleVersion, command.Action, command.Display, command.CommandLine));
        }

        /// <summary>
        /// Starts the application, then serves its requests until it calls Quit, and returns Quit's exit code.
        /// </summary>
        public int Run(IBootstrapperApplication application)
        {
            _application = application;
            _application.OnStartup();
            foreach (Action request in _requests.GetConsumingEnumerable())
            {
                request();
            }
            _application.OnShutdown();
            Log(LogLevel.Standard, string.Format("Burn stand-in: exit code {0}", _exitCode));
            return _exitCode;
        }

        #region Detect, Plan and Apply

        private void RunDetect()
        {
            int status = Cancelled(_application.OnDetectBegin(Installed, _packages.Count)) ? E_USEREXIT : S_OK;
            RelatedOperation operation = RelatedVersion == null ? RelatedOperation.None
                : RelatedVersion < BundleVersion ? RelatedOperation.MajorUpgrade
                : RelatedVersion > BundleVersion ? RelatedOperation.Downgrade : RelatedOperation.None;
            if (status == S_OK && RelatedVersion != null
                && Cancelled(_application.OnDetectRelatedBundle(RelatedBundleId, RelationType.Upgrade, string.Empty, true, ToLong(RelatedVersion), operation)))
            {
                status = E_USEREXIT;
            }
            foreach (Package package in _packages.TakeWhile(p => status == S_OK))
            {
                if (Cancelled(_application.OnDetectPackageBegin(package.Id)))
                {
                    status = E_USEREXIT;
                    break;
                }
                if (RelatedVersion != null && string.Equals(package.Type, "Msi", StringComparison.OrdinalIgnoreCase)
                    && Cancelled(_application.OnDetectRelatedMsiPackage(package.Id, RelatedBundleId, true, ToLong(RelatedVersion), operation)))
                {
                    status = E_USEREXIT;
                }
                _application.OnDetectPackageComplete(package.Id, status, package.State);
            }
            _application.OnDetectComplete(status);
        }

        private void RunPlan(LaunchAction action)
        {
            int status = Cancelled(_application.OnPlanBegin(_packages.Count)) ? E_USEREXIT : S_OK;
            _relatedBundleState = RequestState.None;
            if (status == S_OK && RelatedVersion != null && Cancelled(_application.OnPlanRelatedBundle(RelatedBundleId, ref _relatedBundleState)))
            {
                status = E_USEREXIT;
            }
            foreach (Package package in _packages.TakeWhile(p => status == S_OK))
            {
                RequestState requested = action == LaunchAction.Install ? RequestState.Present
                    : action == LaunchAction.Uninstall && !package.Permanent ? RequestState.Absent : RequestState.None;
                if (Cancelled(_application.OnPlanPackageBegin(package.Id, ref requested)))
                {
                    status = E_USEREXIT;
                    break;
                }
                package.Execute = requested == RequestState.Present && package.State != PackageState.Present ? ActionState.Install
                    : requested == RequestState.Absent && package.State == PackageState.Present ? ActionState.Uninstall : ActionState.None;
                ActionState rollback = package.Execute == ActionState.Install ? ActionState.Uninstall
                    : package.Execute == ActionState.Uninstall ? ActionState.Install : ActionState.None;
                _application.OnPlanPackageComplete(package.Id, S_OK, package.State, requested, package.Execute, rollback);
            }
            _application.OnPlanComplete(status == S_OK ? PlanStatus : status);
        }

        private void RunApply()
        {
            List<Package> executed = _packages.Where(p => p.Execute != ActionState.None).ToList();
            int status = Cancelled(_application.OnApplyBegin()) ? E_USEREXIT : S_OK;
            if (status == S_OK)
            {
                foreach (Package package in executed.Where(p => p.Execute != ActionState.Uninstall).TakeWhile(p => status == S_OK))
                {
                    // Burn acquires and verifies each package's payloads while caching, but here
                    // the cache events carry fixed sizes and progress, and nothing is copied.
                    if (Cancelled(_application.OnCachePackageBegin(package.Id, 1, 0))
                        || Cancelled(_application.OnCacheAcquireBegin(package.Id, package.Id, CacheOperation.Copy, package.Id))
                        || Cancelled(_application.OnCacheAcquireProgress(package.Id, package.Id, 1, 1, 100))
                        || Cancelled(_application.OnCacheAcquireComplete(package.Id, package.Id, S_OK, (int)Result.None))
                        || Cancelled(_application.OnCachePackageComplete(package.Id, S_OK, (int)Result.None)))
                    {
                        status = E_USEREXIT;
                    }
                }
            }
            if (status == S_OK)
            {
                for (int i = 0; i < executed.Count && status == S_OK; i++)
                {
                    status = Execute(executed[i], 100 * (i + 1) / executed.Count);
                }
                if (status == S_OK && _relatedBundleState == RequestState.Absent)
                {
                    // Burn runs the related bundle's own uninstall when it is planned absent, but
                    // here the removal is only written to the log.
                    Log(LogLevel.Standard, string.Format("Burn stand-in: removing related bundle {0} version {1}", RelatedBundleId, RelatedVersion));
                }
                _application.OnExecuteComplete(status);
            }
            // This stub always reports ApplyRestart.None, unlike Burn, which reports a restart
            // when a package needs one.
            _application.OnApplyComplete(status, ApplyRestart.None);
        }

        /// <summary>
        /// Executes one package. Installing it runs the command given for it, when there is one, formatted with the
        /// bundle variables as an MSI's properties are, and keeps its output as the package log, as Burn does with
        /// msiexec. A non-zero exit code fails the package with that Windows error.
        /// </summary>
        private int Execute(Package package, int overallPercentage)
        {
            if (Cancelled(_application.OnExecutePackageBegin(package.Id, true)))
                return E_USEREXIT;
            if (MsiError != null && string.Equals(package.Type, "Msi", StringComparison.OrdinalIgnoreCase)
                && Cancelled(_application.OnExecuteMsiMessage(package.Id, InstallMessage.Error, 0, MsiError, 0, new string[0], 0)))
                return E_USEREXIT;

            string packageLog = string.Format("{0}_{1:000}_{2}.log", Path.Combine(Path.GetDirectoryName(_logFile),
                Path.GetFileNameWithoutExtension(_logFile)), _packageLogs++, package.Id);
            lock (_lock)
            {
                _variables["WixBundleLog_" + package.Id] = packageLog;
            }
            string output = string.Format("Burn stand-in: {0} of package {1}{2}", package.Execute, package.Id, Environment.NewLine);
            int exitCode = 0;
            string command;
            // Burn runs the package itself, such as msiexec for an MSI. Here only a command from
            // PackageCommands runs, and only when the package is not being uninstalled. An
            // uninstall runs nothing and only changes the recorded state.
            if (package.Execute != ActionState.Uninstall && PackageCommands.TryGetValue(package.Id, out command))
            {
                string[] parts = Format(command).Split(new[] { ' ' }, 2);
                ProcessStartInfo startInfo = new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : string.Empty)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                output += string.Format("{0} {1}{2}", startInfo.FileName, startInfo.Arguments, Environment.NewLine);
                using (Process process = Process.Start(startInfo))
                {
                    output += process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            File.WriteAllText(packageLog, output + string.Format("Exit code {0}{1}", exitCode, Environment.NewLine));

            int status = exitCode == 0 ? S_OK : unchecked((int)0x80070000) | (exitCode & 0xFFFF);
            if (status == S_OK)
            {
                package.State = package.Execute == ActionState.Uninstall ? PackageState.Absent : PackageState.Present;
            }
            // Burn reports real progress while a package runs, but here each package reports a
            // fixed 100 percent once it finishes.
            if (Cancelled(_application.OnExecuteProgress(package.Id, 100, overallPercentage))
                || Cancelled(_application.OnProgress(100, overallPercentage)))
            {
                status = E_USEREXIT;
            }
            // This stub never asks for a restart after a package, unlike Burn.
            _application.OnExecutePackageComplete(package.Id, status, ApplyRestart.None, (int)Result.None);
            return status;
        }

        private string Format(string format)
        {
            return Regex.Replace(format, @"\[([^\[\]]+)\]", m => (Variable(m.Groups[1].Value) ?? string.Empty).ToString());
        }

        /// <summary>
        /// The variable's value, or null when there is no such variable.
        /// </summary>
        private object Variable(string name)
        {
            lock (_lock)
            {
                object stored;
                return _variables.TryGetValue(name, out stored) ? stored : null;
            }
        }

        private static bool Cancelled(Result result)
        {
            return result == Result.Cancel || result == Result.Abort;
        }

        private Version BundleVersion
        {
            get { return (Version)Variable("WixBundleVersion"); }
        }

        private string RelatedBundleId
        {
            // Unlike Burn, which reports the installed related bundle's own id, this stub makes up
            // a new random id on first use in each run.
            get { return _relatedBundleId ?? (_relatedBundleId = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}"); }
        }

        private static long ToLong(Version version)
        {
            return ((long)version.Major << 48) | ((long)Math.Max(version.Minor, 0) << 32)
                | ((long)Math.Max(version.Build, 0) << 16) | (long)Math.Max(version.Revision, 0);
        }

        #endregion

        #region IBootstrapperEngine

        public void GetPackageCount(out int count)
        {
            count = _packages.Count;
        }

        public int GetVariableNumeric(string name, out long value)
        {
            value = 0;
            object stored = Variable(name);
            if (stored == null)
                return E_NOTFOUND;
            if (stored is long)
                value = (long)stored;
            else if (!long.TryParse(stored.ToString(), out value))
                return E_INVALIDARG;
            return S_OK;
        }

        public int GetVariableString(string name, IntPtr value, ref int capacity)
        {
            object stored = Variable(name);
            if (stored == null)
                return E_NOTFOUND;
            string text = stored.ToString();
            if (value == IntPtr.Zero || capacity <= text.Length)
            {
                capacity = text.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy(text.ToCharArray(), 0, value, text.Length);
            Marshal.WriteInt16(value, 2 * text.Length, 0);
            capacity = text.Length;
            return S_OK;
        }

        public int GetVariableVersion(string name, out long value)
        {
            value = 0;
            object stored = Variable(name);
            if (stored == null)
                return E_NOTFOUND;
            Version version = stored as Version;
            if (version == null && !Version.TryParse(stored.ToString(), out version))
                return E_INVALIDARG;
            value = ToLong(version);
            return S_OK;
        }

        /// <summary>
        /// Replaces each [Name] with the variable's value, or with nothing when there is no such variable.
        /// </summary>
        public int FormatString(string format, StringBuilder value, ref int capacity)
        {
            string formatted = Format(format);
            if (capacity <= formatted.Length)
            {
                capacity = formatted.Length;
                return E_MOREDATA;
            }
            value.Clear().Append(formatted);
            capacity = formatted.Length;
            return S_OK;
        }

        /// <summary>
        /// This method, EvaluateCondition, SetUpdate, SetLocalSource, SetDownloadSource,
        /// SetVariableVersion and LaunchApprovedExe all throw NotSupportedException in this stub,
        /// while Burn carries them out.
        /// </summary>
        public int EscapeString(string input, StringBuilder value, ref int capacity)
        {
            throw new NotSupportedException("EscapeString");
        }

        public void EvaluateCondition(string condition, out bool value)
        {
            throw new NotSupportedException("EvaluateCondition");
        }

        public void Log(LogLevel level, string message)
        {
            lock (_lock)
            {
                File.AppendAllText(_logFile, string.Format("[{0:HH:mm:ss}] {1}: {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }

        public void SendEmbeddedError(int errorCode, string message, int uiHint, out int result)
        {
            result = (int)Result.None;
        }

        public void SendEmbeddedProgress(int progressPercentage, int overallPercentage, out int result)
        {
            result = (int)Result.None;
        }

        public void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, byte[] hash, int hashSize)
        {
            throw new NotSupportedException("SetUpdate");
        }

        public void SetLocalSource(string packageOrContainerId, string payloadId, string path)
        {
            throw new NotSupportedException("SetLocalSource");
        }

        public void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password)
        {
            throw new NotSupportedException("SetDownloadSource");
        }

        public void SetVariableNumeric(string name, long value)
        {
            lock (_lock)
            {
                _variables[name] = value;
            }
        }

        /// <summary>
        /// A null value unsets the variable.
        /// </summary>
        public void SetVariableString(string name, IntPtr value)
        {
            lock (_lock)
            {
                if (value == IntPtr.Zero)
                    _variables.Remove(name);
                else
                    _variables[name] = Marshal.PtrToStringUni(value);
            }
        }

        public void SetVariableVersion(string name, long value)
        {
            throw new NotSupportedException("SetVariableVersion");
        }

        /// <summary>
        /// This method does nothing here, whereas Burn closes the bundle's splash screen.
        /// </summary>
        public void CloseSplashScreen()
        {
        }

        public void Detect(IntPtr hwndParent)
        {
            _requests.Add(RunDetect);
        }

        public void Plan(LaunchAction action)
        {
            _requests.Add(() => RunPlan(action));
        }

        /// <summary>
        /// The process already has the rights it will get.
        /// </summary>
        public int Elevate(IntPtr hwndParent)
        {
            // This stub returns S_OK without asking for elevation or starting an elevated process,
            // as Burn does.
            return S_OK;
        }

        public void Apply(IntPtr hwndParent)
        {
            _requests.Add(RunApply);
        }

        public void Quit(int exitCode)
        {
            _exitCode = exitCode;
            _requests.CompleteAdding();
        }

        public void LaunchApprovedExe(IntPtr hwndParent, string approvedExeForElevationId, string arguments, int waitForInputIdleTimeout)
        {
            throw new NotSupportedException("LaunchApprovedExe");
        }

        #endregion
    }
}
