/*
 * Checks the validation and progress logic of the wizard page view models without a wizard window.
 * Each page is built with null for its first argument and a plain BaseDataModel. The constructor
 * gives every test a new Unity container holding fresh UserPreferences and a FailoverCluster, and
 * sets the launch mode to Install, because the view models read from the static
 * InstallationEnvironment. Manager answers every IManager call with fixed values and keeps only
 * CancelOperation, which lets a test see what the progress page sets.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Licensing.Common;
using Licensing.UI.Common;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using Unity;
using Xunit;
using UiUtilities = Licensing.UI.Common.Utilities.Utilities;

namespace Licensing.UI.Common.Tests
{
    /// <summary>
    /// The rules of the wizard pages that need no WPF, run against a fresh installation environment. (The views, the
    /// finish page, whose model holds a WPF type, and page navigation are WPF: followed through the code.)
    /// </summary>
    public class PageRulesTests
    {
        /// <summary>Records the cancel request the progress page passes on.</summary>
        private class Manager : IManager
        {
            public InstallationState CurrentState { get { return InstallationState.None; } }
            /// <summary>
            /// The empty add and remove accessors drop every subscription, so these events never
            /// fire.
            /// </summary>
            public event EventHandler<ProgressEventArgs> OperationProgress { add { } remove { } }
            public event EventHandler<ComponentInstallProgressArgs> ComponentInstallProgress { add { } remove { } }
            public OperationResult Detect(ref LaunchMode predictedRunMode) { return OperationResult.Success; }
            public OperationResult PerformOperation(LaunchMode runmode) { return OperationResult.Success; }
            public OperationResult ReadAndValidateUserInputs(string[] args) { return OperationResult.Success; }
            public OperationResult ReadAndValidateUserInputs(CommandLineArgumentParser cmdLineInputs) { return OperationResult.Success; }
            /// <summary>
            /// The only member with state. It records the cancel flag the progress page writes.
            /// </summary>
            public bool CancelOperation { get; set; }
        }

        private readonly UserPreferences _prefs = new UserPreferences();

        public PageRulesTests()
        {
            InstallationEnvironment.Container = new UnityContainer();
            InstallationEnvironment.Container.RegisterInstance(_prefs);
            InstallationEnvironment.Container.RegisterInstance(new FailoverCluster());
            InstallationEnvironment.LaunchMode = LaunchMode.Install;
        }

        /// <summary>
        /// Equal ports flag every port that shares the value: all three in the first row, VD and
        /// WSL in the second. Port 0 flags only LS. With ConfigureLater set, even all-zero ports
        /// pass, so the port checks are skipped.
        /// </summary>
        [Theory]
        [InlineData(27000, 27000, 27000, false, true, true, true)]
        [InlineData(27000, 27001, 27001, false, false, true, true)]
        [InlineData(0, 27001, 8080, false, true, false, false)]
        [InlineData(0, 0, 0, true, false, false, false)]
        public void ConfigurationPageFlagsTheFaultyPorts(long ls, long vd, long wsl, bool configureLater, bool lsError, bool vdError, bool wslError)
        {
            _prefs.LSPort = ls;
            _prefs.VDPort = vd;
            _prefs.WSLPort = wsl;
            _prefs.ConfigureLater = configureLater;
            // No wizard host is passed; only PageValidate is used.
            var page = new ConfigurationPageViewModel(null, new BaseDataModel());

            Result result = page.PageValidate(WizardOperation.NavigatingForwards);

            // The page reports Error exactly when at least one port flag is set.
            Assert.Equal(lsError || vdError || wslError ? Result.Error : Result.Success, result);
            Assert.Equal(new[] { lsError, vdError, wslError }, new[] { page.LSPortError, page.VDPortError, page.WSLPortError });
            // The error text is filled exactly when a flag is raised.
            Assert.Equal(lsError || vdError || wslError, !string.IsNullOrEmpty(page.ErrorOrWarningText));
        }

        [Fact]
        public void InstallDetailPageKeepsAnInvalidLocationOnlyGoingForward()
        {
            // "relative" is not a full path, so the install-location rule rejects it.
            _prefs.InstallLocation = "relative";
            var page = new InstallDetailPageViewModel(null, new BaseDataModel());

            // Going back skips the check. Going forward returns RetryOperation and sets the error
            // flag and the shared result to InvalidPath.
            Assert.Equal(Result.Success, page.PageValidate(WizardOperation.NavigatingBackwards));
            Assert.Equal(Result.RetryOperation, page.PageValidate(WizardOperation.NavigatingForwards));
            Assert.True(page.InstallLocationError);
            Assert.Equal(OperationResult.InvalidPath, InstallationEnvironment.ResultHandler.Result);
        }

        [Fact]
        public void CancelSetOnTheDataModelReachesTheManager()
        {
            var manager = new Manager();
            InstallationEnvironment.Manager = manager;
            var model = new BaseDataModel();
            // The instance is not kept; the test relies on the construction alone to link
            // model.Result to the manager.
            new ProgressPageViewModel(null, model);

            // Only Cancel sets the manager's flag; Success leaves it false.
            model.Result = OperationResult.Success;
            Assert.False(manager.CancelOperation);
            model.Result = OperationResult.Cancel;
            Assert.True(manager.CancelOperation);
        }

        [Fact]
        public void AnOperationThatThrowsEndsAsAnException()
        {
            var model = new BaseDataModel();
            var page = new ProgressPageViewModel(null, model);
            // OperationComplete is a non-public instance handler, so reflection is needed to call
            // it.
            var completed = typeof(ProgressPageViewModel).GetMethod("OperationComplete", BindingFlags.NonPublic | BindingFlags.Instance);
            // The arguments carry an exception and no cancel, which is how a failed background run
            // completes.
            var args = new RunWorkerCompletedEventArgs(null, new InvalidOperationException("install"), false);

            // The page then moves the wizard on, which needs the wizard window (WPF): not here.
            Assert.ThrowsAny<Exception>(() => completed.Invoke(page, new object[] { null, args }));
            // Result was set to Exception before the handler threw, so it survives the failed
            // call.
            Assert.Equal(OperationResult.Exception, model.Result);
        }

        [Fact]
        public void SilentRunsReportToStandardErrorWithoutWpf()
        {
            // Quiet mode is expected to route errors to standard error instead of a window.
            _prefs.DisplayMode = DisplayMode.Quiet;
            var error = new StringWriter();
            // The original writer is kept so the finally block can give later tests the real
            // standard error.
            TextWriter original = Console.Error;
            Console.SetError(error);
            try
            {
                new LicensingSplashScreen();
                UiUtilities.ReportError("Port in use");
            }
            finally
            {
                Console.SetError(original);
            }

            // The exact match shows the prefix format and that no newline follows the message.
            Assert.Equal("Error: License Server: Port in use", error.ToString());
        }
    }
}
