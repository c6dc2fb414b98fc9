using System;

namespace Licensing.Common
{
    /// <summary>
    /// Main event arguments for installation events
    /// </summary>
    [Serializable]
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The value is stored as given, with no range check.
        /// </summary>
        private int overallPercentage;
        private InstallationState currentState;

        /// <summary>
        /// Constructor for overall progress args
        /// </summary>
        /// <param name="overallPercentage"></param>
        /// <param name="currentState"></param>
        public ProgressEventArgs(int overallPercentage, InstallationState currentState)
        {
            this.overallPercentage = overallPercentage;
            this.currentState = currentState;
        }

        /// <summary>
        /// property to give current installation percentage
        /// </summary>
        public int OverallPercentage
        {
            get { return overallPercentage; }
        }

        /// <summary>
        /// Property to identify the current installation state
        /// </summary>
        public InstallationState CurrentState
        {
            get { return currentState; }
        }
    };

    /// <summary>
    /// Event arguments specific to component installation    
    /// </summary>
    [Serializable]
    public class ComponentInstallProgressArgs : EventArgs
    {
        /// <summary>
        /// Serializing this object requires the concrete component behind the interface to be
        /// serializable too.
        /// </summary>
        private IInstallableComponent installableComponent;
        private ProgressState progressState;
        /// <summary>
        /// Constructor to initialize  component install progress args
        /// </summary>
        /// <param name="componentIn">Component</param>
        /// <param name="progressStateIn"></param>
        public ComponentInstallProgressArgs(IInstallableComponent componentIn, ProgressState progressStateIn)
        {
            installableComponent = componentIn;
            progressState = progressStateIn;
        }

        /// <summary>
        /// Property to get the current component being installed
        /// </summary>
        public IInstallableComponent CurrentComponent
        {
            get { return installableComponent; }
        }

        /// <summary>
        /// Property to specify the specific component's progress
        /// </summary>
        public ProgressState ProgressState
        {
            get { return progressState; }
        }
    }
}
