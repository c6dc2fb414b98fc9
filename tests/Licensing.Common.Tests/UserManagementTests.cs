/*
 * Runs the UserManagement.exe command-line tool as a separate Mono process and checks both its
 * exit code with trimmed output and what it leaves in server.xml. Each test gets its own folder
 * holding a server.xml seeded with one domain admin. The folder is recorded under the license
 * server install key in the emulated registry, and the child process is given the same registry
 * folder, so it finds the file as an installed server would. User reloads the file from disk after
 * each run, and Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Licensing.Common.Tests
{
    /// <summary>
    /// Runs UserManagement.exe under Mono against a server.xml in a folder that the registry names,
    /// as the installed License Server does.
    /// </summary>
    public class UserManagementTests : IDisposable
    {
        /// <summary>
        /// Every test overwrites the same registry value with its own folder. Tests in one xUnit
        /// class run one at a time, so the child always sees the current test's folder.
        /// </summary>
        private readonly string _installDir = Path.Combine(Path.GetTempPath(), "UserManagementTests." + Guid.NewGuid().ToString("N"));

        public UserManagementTests()
        {
            // Must come before CreateSubKey so the key goes to the redirected registry folder.
            TestRegistry.Use();
            Directory.CreateDirectory(Path.Combine(_installDir, "conf"));
            // The seeded user is what the duplicate, modify and delete tests act on.
            File.WriteAllText(ServerXml, "<configuration><accessControl>" +
                "<user firstName=\"Alice\" id=\"EXAMPLE\\ALICE\" lastName=\"-N/A-\" password=\"-N/A-\" passwordExpired=\"false\" privileges=\"admin\" type=\"domain-admin\" />" +
                "</accessControl></configuration>");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Obrotro\LicenseServer\Install"))
            {
                key.SetValue("LS_Install_Dir", _installDir);
            }
        }

        private string ServerXml
        {
            get { return Path.Combine(_installDir, "conf", "server.xml"); }
        }

        public void Dispose()
        {
            Directory.Delete(_installDir, true);
        }

        [Fact]
        public void AddBuiltinAdministrators_AppendsUser()
        {
            // A builtin group is accepted and stored upper-cased. Role admin becomes type
            // domain-admin.
            Assert.Equal((0, "SA_USER_ADDED"), Run(@"-useradd", @"BUILTIN\Administrators", "-Role", "admin"));
            XElement user = User(@"BUILTIN\ADMINISTRATORS");
            Assert.Equal("admin", (string)user.Attribute("privileges"));
            Assert.Equal("domain-admin", (string)user.Attribute("type"));
        }

        /// <summary>
        /// The three rows expect the tool's directory lookup to resolve the first account, to find
        /// no such user for the second, and to fail to resolve the third domain.
        /// </summary>
        [Theory]
        [InlineData(@"EXAMPLE\bob", 0, "SA_USER_ADDED")]
        [InlineData(@"EXAMPLE\nobody", 1, "ERROR_NO_SUCH_USER:ERROR")]
        [InlineData(@"UNREACHABLE\bob", 1, "ERROR_ACTIVE_DIRECTORY_ACCOUNT_RESOLUTION_FAILED:ERROR")]
        public void AddDomainAccount_OnlyWhenTheDirectoryHoldsIt(string account, int exitCode, string output)
        {
            Assert.Equal((exitCode, output), Run("-useradd", account, "-Role", "user", "-firstName", "Bob", "-lastName", "B"));
            // The account is written to the file only when the tool exits with 0.
            Assert.Equal(exitCode == 0, User(account.ToUpperInvariant()) != null);
        }

        [Fact]
        public void AddAlreadyPresentUser_IsRefused()
        {
            // The lower-case id still matches the stored upper-case one. The single remaining
            // element shows nothing was appended.
            Assert.Equal((1, "ERROR_USER_ALREADY_EXISTS:ERROR"), Run("-useradd", @"EXAMPLE\alice", "-Role", "user"));
            Assert.Single(XDocument.Load(ServerXml).Root.Element("accessControl").Elements());
        }

        [Fact]
        public void Modify_ChangesRole()
        {
            // The id lookup ignores case, and role userGroup maps to type domain-user-group.
            Assert.Equal((0, "SA_USER_MODIFIED"), Run("-usermod", @"example\alice", "-Role", "userGroup"));
            Assert.Equal("domain-user-group", (string)User(@"EXAMPLE\ALICE").Attribute("type"));
        }

        [Fact]
        public void Delete_RemovesUser()
        {
            Assert.Equal((0, "SA_USER_DELETED"), Run("-userdel", @"EXAMPLE\ALICE"));
            Assert.Null(User(@"EXAMPLE\ALICE"));
        }

        [Theory]
        [InlineData("-usermod", @"EXAMPLE\bob", "-Role", "admin")]
        [InlineData("-userdel", @"EXAMPLE\bob")]
        public void ModifyOrDeleteMissingUser_IsRefused(params string[] args)
        {
            Assert.Equal((1, "ERROR_NO_SUCH_USER:ERROR"), Run(args));
        }

        [Fact]
        public void TooFewArguments_IsAnError()
        {
            // With no account after -useradd, the tool reports a bare error and exits with 1.
            Assert.Equal((1, "ERROR:ERROR"), Run("-useradd"));
        }

        [Fact]
        public void UnknownOption_ShowsHelp()
        {
            // An unknown option prints the usage text and exits with 0.
            var (exitCode, output) = Run("-list", "all");
            Assert.Equal(0, exitCode);
            Assert.Contains("-useradd DOMAIN\\name -Role admin|user|adminGroup|userGroup", output);
        }

        private XElement User(string id)
        {
            // SingleOrDefault gives null when the id is absent and throws if it appears twice, so
            // a duplicate entry also fails the tests.
            return XDocument.Load(ServerXml).Root.Element("accessControl").Elements("user").SingleOrDefault(x => (string)x.Attribute("id") == id);
        }

        private static (int, string) Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserManagement.exe");
            // Each argument is wrapped in double quotes so that spaces and backslashes reach the
            // tool as the same list.
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(x => "\"" + x + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Points the child at the registry folder holding the install-directory value written
            // in the constructor.
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = TestRegistry.Folder;
            // Asks Mono to map Windows-style paths, with backslashes or differing case, onto the
            // file system.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(startInfo))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Trimming removes the trailing newline, so the tests compare bare message codes.
                return (process.ExitCode, output.Trim());
            }
        }
    }
}
