namespace Licensing.Common
{
    /// <summary>
    /// Represents the state that manager is in.
    /// </summary>
    public enum InstallationState
    {
        /// <summary>
        /// States run in declaration order during one run, so comparisons such as state &gt;=
        /// DetectComplete depend on this order; add new states only where they fall in sequence.
        /// </summary>
        None = 0,
        Detecting,
        DetectComplete,
        Planning,
        PlanningComplete,
        Applying,
        Configuring,
        Completed
    }


    /// <summary>
    /// Represents the mode in which launch is made.
    /// </summary>
    public enum LaunchMode
    {
        /// <summary>
        /// None is zero and means not yet decided; Unknown is what remains when detection cannot
        /// choose a mode.
        /// </summary>
        None = 0,
        Install,
        Repair,
        Remove,
        Upgrade,
        Configure,
        Downgrade,
        Unknown
    }


    /// <summary>
    /// Represents the user interface display mode.
    /// </summary>
    public enum DisplayMode
    {
        /// <summary>
        /// Quiet is zero, so an unset display mode runs without any UI.
        /// </summary>
        Quiet=0,
        Passive,
        Full
    }
}
