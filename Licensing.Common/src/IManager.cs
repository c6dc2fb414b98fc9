/*
 * Contract for an installer driver: it reads and checks user inputs, detects a launch mode,
 * performs the operation, and reports progress through two events.
 */
using System;

namespace Licensing.Common
{
    public interface IManager
    {
        InstallationState CurrentState { get; }
        event EventHandler<ProgressEventArgs> OperationProgress;
        event EventHandler<ComponentInstallProgressArgs> ComponentInstallProgress;
        /// <summary>
        /// The predicted mode comes back through the ref argument, separate from the returned
        /// result.
        /// </summary>
        OperationResult Detect(ref LaunchMode predictedRunMode);
        OperationResult PerformOperation(LaunchMode runmode);
        OperationResult ReadAndValidateUserInputs(string[] args);
        OperationResult ReadAndValidateUserInputs(CommandLineArgumentParser cmdLineInputs);
        bool CancelOperation { get; set; }
    }
}
