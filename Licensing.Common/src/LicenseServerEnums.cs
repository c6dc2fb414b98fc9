using System.Linq;

namespace Licensing.Common
{
    /// <summary>
    /// Represents the Analytics OptIn Status
    /// </summary>
    public enum AnalyticsOptIn
    {
        /// <summary>
        /// None is zero, so it is also the value of an unset field.
        /// </summary>
        None = 0,
        Unidentified = 1,
        Diagnostic = 2,
        Empty = 3,
        Anonymous = 4,
    }

    /// <summary>
    /// Represents the Auto Renewal OptIn Status
    /// </summary>
    public enum SARenewalOptIn
    {
        /// <summary>
        /// Notify is zero and therefore the default when no choice is stored.
        /// </summary>
        Notify = 0,
        Install = 1,
        Manual = 2,
    }

    /// <summary>
    /// Represents if and from where an upgrade is happening.
    /// </summary>
    public enum UpgradeFrom
    {
        NONE = 0,
        LMC = 1,
        LAC_WITHOUT_SLS = 2,
        /// <summary>
        /// The two LAC values differ only in whether SLS was installed alongside, which changes the
        /// upgrade path.
        /// </summary>
        LAC_WITH_SLS    = 3
    }
}
