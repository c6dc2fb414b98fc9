// Stand-in for the WiX Burn engine (the bundle executable and its managed host), which is not available here. It
// does the engine's part only: it loads a managed bootstrapper application the way Burn does, hands it the display
// mode, action and command line, holds the bundle variables, answers Detect, Plan and Apply with the engine's events
// for the packages of the application's BootstrapperApplicationData.xml, and exits with the code given to Quit. It
// decides nothing for the application.
namespace BurnEngine
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// Command line: Burn's own switches (-quiet, -passive, -uninstall, -repair, -log FILE) and this stand-in's description of the machine it cannot detect (-ba DIR: the application's
    /// folder, default Licensing.Bootstrapper/bin/Debug; -bundleversion V: the bundle's version; -installed: this
    /// bundle's packages are present; -related V: a related bundle and product of version V are installed;
    /// -package ID=COMMAND: what installing package ID does here, a command line formatted with the bundle variables,
    /// e.g. "LicenseServer=stubs/LicenseServer/install.sh [INSTALLDIR]"; -planstatus HRESULT: the status, in hex, that
    /// planning fails with; -msierror TEXT: an error message each MSI package reports as it executes). Every other
    /// argument goes to the application's command line, as Burn passes it on; a NAME=VALUE argument also sets that
    /// variable.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The bundle's version when none is given: newer than the installed License Server stand-in (12.0).
        /// </summary>
        private const string DefaultBundleVersion = "12.1.0.0";

        public static int Main(string[] args)
        {
            string applicationFolder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "../../../../Licensing.Bootstrapper/bin/Debug"));
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (IsSwitch(args[i], "ba"))
                {
                    applicationFolder = Path.GetFullPath(args[i + 1]);
                }
            }

            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                // Burn's managed host runs the application in its own domain, based in the application's folder and
                // configured by its BootstrapperCore.config.
                AppDomainSetup setup = new AppDomainSetup()
                {
                    ApplicationBase = applicationFolder,
                    ConfigurationFile = Path.Combine(applicationFolder, "BootstrapperCore.config")
                };
                AppDomain domain = AppDomain.CreateDomain("BootstrapperApplication", null, setup);
                return domain.ExecuteAssembly(Assembly.GetExecutingAssembly().Location, args);
            }

            MapWindowsFunctions();
            StandInEngine engine = new StandInEngine(applicationFolder);
            Command command = new Command();
            object boxedCommand = command;
            SetField(boxedCommand, "display", Display.Full);
            SetField(boxedCommand, "action", LaunchAction.Install);
            string bundleVersion = DefaultBundleVersion;
            string logFile = null;
            StringBuilder commandLine = new StringBuilder();

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                bool hasValue = i + 1 < args.Length;
                if (IsSwitch(arg, "quiet"))
                    SetField(boxedCommand, "display", Display.None);
                else if (IsSwitch(arg, "passive"))
                    SetField(boxedCommand, "display", Display.Passive);
                else if (IsSwitch(arg, "uninstall"))
                    SetField(boxedCommand, "action", LaunchAction.Uninstall);
                else if (IsSwitch(arg, "repair"))
                    SetField(boxedCommand, "action", LaunchAction.Repair);
                else if (IsSwitch(arg, "log") && hasValue)
                    logFile = Path.GetFullPath(args[++i]);
                else if (IsSwitch(arg, "ba") && hasValue)
                    i++;
                else if (IsSwitch(arg, "bundleversion") && hasValue)
                    bundleVersion = args[++i];
                else if (IsSwitch(arg, "related") && hasValue)
                    engine.RelatedVersion = new Version(args[++i]);
                else if (IsSwitch(arg, "planstatus") && hasValue)
                    engine.PlanStatus = Convert.ToInt32(args[++i], 16);
                else if (IsSwitch(arg, "msierror") && hasValue)
                    engine.MsiError = args[++i];
                else if (IsSwitch(arg, "installed"))
                    engine.Installed = true;
                else if (IsSwitch(arg, "package") && hasValue && args[i + 1].Contains("="))
                    engine.PackageCommands[args[i + 1].Split('=')[0]] = args[++i].Split(new[] { '=' }, 2)[1];
                else
                {
                    // As Burn does, NAME=VALUE also sets the variable, and the argument still goes on.
                    if (!arg.StartsWith("-") && !arg.StartsWith("/") && arg.IndexOf('=') > 0)
                        engine.SetVariable(arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1));
                    commandLine.Append(commandLine.Length > 0 ? " " : string.Empty).Append(Quote(arg));
                }
            }

            // Burn hands no command line at all when there is nothing left for the application.
            SetField(boxedCommand, "wzCommandLine", commandLine.Length > 0 ? commandLine.ToString() : null);
            command = (Command)boxedCommand;
            engine.Start(new Version(bundleVersion), logFile, command);

            IBootstrapperApplication application = new BootstrapperApplicationFactory().Create(engine, ref command);
            return engine.Run(application);
        }

        private static bool IsSwitch(string arg, string name)
        {
            return (arg.StartsWith("-") || arg.StartsWith("/")) && string.Equals(arg.Substring(1), name, StringComparison.OrdinalIgnoreCase);
        }

        private static void SetField(object boxedCommand, string name, object value)
        {
            typeof(Command).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(boxedCommand, value);
        }

        /// <summary>
        /// Quotes an argument with blanks or quotes so that the Windows command-line split reads it back whole.
        /// </summary>
        private static string Quote(string arg)
        {
            return arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0 ? arg : "\"" + arg.Replace("\"", "\\\"") + "\"";
        }

        [DllImport("__Internal")]
        private static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string tdll, string tfunc);

        /// <summary>
        /// Under Mono off Windows, points the two Windows functions Burn's Command.GetCommandLineArgs calls at the
        /// stand-in library built from shell32.c, so the application splits its command line as on Windows.
        /// </summary>
        private static void MapWindowsFunctions()
        {
            if (Type.GetType("Mono.Runtime") == null || Environment.OSVersion.Platform != PlatformID.Unix)
                return;
            string library = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "libshell32.so");
            mono_dllmap_insert(IntPtr.Zero, "shell32.dll", "CommandLineToArgvW", library, "CommandLineToArgvW");
            mono_dllmap_insert(IntPtr.Zero, "kernel32.dll", "LocalFree", library, "LocalFree");
        }
    }
}
