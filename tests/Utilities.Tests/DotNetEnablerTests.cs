/*
 * Loads the DotNetEnabler assembly by name and calls Program.EnableDotNet or Main through
 * reflection, with PATH narrowed to a single folder. The tests expect the dism in stubs/dism to
 * exit with the code given in DISM_STUB_EXIT and to write its arguments to the file named in
 * DISM_STUB_LOG. An empty folder on PATH covers the case where dism cannot start.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

/// <summary>
/// DotNetEnabler runs `dism` from the search path; the stand-in in stubs/dism answers here.
/// </summary>
public class DotNetEnablerTests
{
    /// <summary>
    /// Runs the program's EnableDotNet, or its Main, with PATH set to the given folder only.
    /// </summary>
    private static int EnableDotNet(string searchPath, string exitCode, string log, bool main = false)
    {
        // PATH is saved so the finally block can restore it even when the call throws.
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", searchPath);
        Environment.SetEnvironmentVariable("DISM_STUB_EXIT", exitCode);
        Environment.SetEnvironmentVariable("DISM_STUB_LOG", log);
        try
        {
            Type program = Assembly.Load("DotNetEnabler").GetType("DotNetEnabler.Program");
            // Main is looked up as non-public and static, and EnableDotNet as public with no
            // parameters.
            MethodInfo enable = main ? program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic) : program.GetMethod("EnableDotNet");
            // The target is null because both methods are static. Main gets an empty argument
            // array.
            return (int)enable.Invoke(null, main ? new object[] { new string[0] } : null);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    private static string StubFolder()
    {
        DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        // Climbs from the test output folder until an ancestor holds stubs/dism. This assumes some
        // ancestor does.
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "dism")))
        {
            dir = dir.Parent;
        }

        return Path.Combine(dir.FullName, "stubs", "dism");
    }

    [Fact]
    public void EnableDotNet_AsksDismForNetFx3AndReturnsItsExitCode()
    {
        string log = Path.GetTempFileName();
        Assert.Equal(3, EnableDotNet(StubFolder(), "3", log));
        // The log holds the exact command line: online mode, no restart, feature NetFx3.
        Assert.Equal("/online /enable-feature /norestart /featurename:NetFx3", File.ReadAllText(log).Trim());
    }

    [Fact]
    public void Main_ExitsWithDismsExitCode()
    {
        Assert.Equal(3, EnableDotNet(StubFolder(), "3", Path.GetTempFileName(), true));
    }

    [Fact]
    public void EnableDotNet_ReturnsMinusOneWhenDismCannotStart()
    {
        // A new empty folder on PATH means no dism can be found.
        string empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Assert.Equal(-1, EnableDotNet(empty, "0", Path.GetTempFileName()));
    }
}
