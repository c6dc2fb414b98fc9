/*
 * Unit tests for the agent tools library. They cover version parsing and comparison, a commit
 * action's task run and change notices, resolving from a Unity container, splitting account names,
 * running a child process with a timeout, the single-instance guard, and member names taken from
 * expression trees. The process tests start sh, seq and sleep, so they need a Unix-like host with
 * those programs on PATH.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Obrotro.Agent.Tools;
using Obrotro.Agent.Tools.AgentConfiguration;
using Obrotro.Agent.Tools.AgentConfiguration.Utils;
using Obrotro.Agent.Tools.PresentationModel;
using Unity;
using Xunit;

namespace Agent.Tools.Tests
{
    public class MsiVersionTests
    {
        [Fact]
        public void VersionsCompareByMajorMinorAndBuild()
        {
            var installed = MsiVersion.FromString("5.5.100");

            // Comparison goes by major, then minor, then build. 5.5.100 beats 5.5.0 only on build,
            // while 5.6 beats it on minor whatever the build.
            Assert.True(installed > MsiVersion.FromString("5.5.0"));
            Assert.True(installed < MsiVersion.FromString("7.0.0.0"));
            Assert.True(installed < MsiVersion.FromString("5.6"));
            // A separately parsed value must compare equal, so equality goes by value, not by
            // reference.
            Assert.Equal(MsiVersion.FromString("5.5.100"), installed);
        }

        /// <summary>
        /// The expected string form has three parts. Absent minor or build parts print as 0, and a
        /// fourth part, here 12, is dropped.
        /// </summary>
        [Theory]
        [InlineData("7", "7.0.0")]
        [InlineData("5.5", "5.5.0")]
        [InlineData("4.0.4094.12", "4.0.4094")]
        public void MissingPartsAreZeroAndTheRevisionIsIgnored(string text, string expected)
        {
            Assert.Equal(expected, MsiVersion.FromString(text).ToString());
        }

        /// <summary>
        /// Assert.Throws matches the exact type, so the null case fails if a derived
        /// ArgumentNullException is thrown instead.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("5.x.1")]
        public void AnUnparsableVersionIsRefused(string text)
        {
            Assert.Throws<ArgumentException>(() => MsiVersion.FromString(text));
        }
    }

    /// <summary>
    /// A commit action runs its tasks and reports its state through property change notices.
    /// </summary>
    public class CommitActionTests
    {
        [Fact]
        public void StartRunsTheTasksInOrderAndEndsInSuccess()
        {
            var ran = new List<int>();
            // Each task appends its number, so the list records the order in which Start ran them.
            var action = new CommitAction("text", () => ran.Add(1), () => ran.Add(2));
            var completed = 0;
            var changes = new List<string>();
            action.TaskCompleted += (s, e) => completed++;
            // Each notice is stored with the value the property holds at that moment, so the
            // expected list pins both order and values.
            action.PropertyChanged += (s, e) => changes.Add(e.PropertyName + "=" + (e.PropertyName == "IsActive" ? (object) action.IsActive : action.IconId));

            action.Start();

            Assert.Equal(new[] { 1, 2 }, ran);
            Assert.Equal(2, completed);
            // TaskCompleted fires once per task, here 2. IsActive goes on, the icon is reset to
            // Unknown and turns Success after the last task, and only then does IsActive go off.
            Assert.Equal(new[] { "IsActive=True", "IconId=Unknown", "IconId=Success", "IsActive=False" }, changes);
        }

        [Fact]
        public void AFailingTaskStopsTheActionAsFailure()
        {
            var ranAfter = false;
            var action = new CommitAction("text", () => { throw new InvalidOperationException("x"); }, () => ranAfter = true);

            // The task's exception reaches the caller, yet the asserts below expect the action to
            // be left inactive with the Failure icon.
            Assert.Throws<InvalidOperationException>(() => action.Start());

            Assert.False(ranAfter);
            Assert.Equal(ImageId.Failure, action.IconId);
            Assert.False(action.IsActive);
        }

        [Fact]
        public void ACancelledActionRunsNoTaskAndFails()
        {
            var ran = false;
            // CancelRequested is set before Start, so no task may run and the result is Failure,
            // not Success.
            var action = new CommitAction("text", () => ran = true) { CancelRequested = true };

            action.Start();

            Assert.False(ran);
            Assert.Equal(ImageId.Failure, action.IconId);
        }
    }

    public class PresentationModelTests
    {
        [Fact]
        public void TryResolveFindsTheUnnamedRegistration()
        {
            var container = new UnityContainer();
            var version = new Version(1, 0);
            // The instance is registered without a name under the interface type, and Assert.Same
            // demands that TryResolve returns that very object.
            container.RegisterInstance<IComparable>(version);

            Assert.Same(version, container.TryResolve<IComparable>());
        }
    }

    public class UtilityTests
    {
        /// <summary>
        /// CORP\bob gives user bob and domain CORP. With no backslash the whole text is the user
        /// and the domain is empty.
        /// </summary>
        [Theory]
        [InlineData(@"CORP\bob", "bob", "CORP")]
        [InlineData("bob", "bob", "")]
        public void AccountIsSplitAtTheLastBackslash(string account, string user, string domain)
        {
            Assert.Equal(user, AccountUtil.GetUserName(account));
            Assert.Equal(domain, AccountUtil.GetDomainName(account));
        }

        /// <summary>
        /// An empty domain must yield the bare user name with no leading backslash.
        /// </summary>
        [Theory]
        [InlineData(@"OLD\bob", "NEW", @"NEW\bob")]
        [InlineData(@"OLD\bob", "", "bob")]
        public void CreateAccountReplacesTheDomain(string user, string domain, string expected)
        {
            Assert.Equal(expected, AccountUtil.CreateAccount(user, domain));
        }

        [Fact]
        public void RunProcessReturnsExitCodeAndOutput()
        {
            // The shell writes to both streams and exits with 3, so the result must carry the exit
            // code and each stream separately.
            var results = ShellUtil.RunProcess("sh", "-c \"echo out; echo err 1>&2; exit 3\"", null, TimeSpan.FromSeconds(30));

            Assert.Equal(3, results.ExitCode);
            Assert.Equal("out", results.StdOut.Trim());
            Assert.Equal("err", results.StdError.Trim());
        }

        [Fact]
        public void RunProcessReadsMoreOutputThanAPipeHolds()
        {
            // seq 30000 writes about 169,000 bytes, more than a pipe buffer holds. RunProcess must
            // keep reading while the child runs, and the last line must be 30000.
            var results = ShellUtil.RunProcess("seq", "30000", null, TimeSpan.FromSeconds(10));

            Assert.EndsWith("\n30000", results.StdOut.Trim());
        }

        [Fact]
        public void RunProcessStopsAProcessThatTakesTooLong()
        {
            // The expected type is System.ServiceProcess.TimeoutException, not
            // System.TimeoutException.
            Assert.Throws<System.ServiceProcess.TimeoutException>(() => ShellUtil.RunProcess("sleep", "10", null, TimeSpan.FromMilliseconds(200)));
        }

        [Fact]
        public void OnlyTheFirstInstanceIsFirst()
        {
            // The second call comes from the same process and must still be refused.
            // ReleaseInstance in finally keeps the claim from outliving the test.
            Assert.True(SingleApplicationInstance.IsFirstInstance());
            try
            {
                Assert.False(SingleApplicationInstance.IsFirstInstance());
            }
            finally
            {
                SingleApplicationInstance.ReleaseInstance();
            }
        }

        [Fact]
        public void NameOfGivesTheMemberOfALogParameter()
        {
            var data = new ConfigurationData { WcfPort = 80 };
            // The lambda returns object, so the int WcfPort is boxed and the tree wraps the member
            // access in a Convert node, which NameOf must see through.
            Expression<Func<object>> boxed = () => data.WcfPort;

            Assert.Equal("WcfPort", TypeInspection.NameOf(boxed));
            Assert.Equal("ControllerNames", TypeInspection.NameOf(() => data.ControllerNames));
        }
    }
}
