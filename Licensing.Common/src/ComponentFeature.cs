namespace Licensing.Common
{
    /// <summary>
    /// Describes one feature of an installable component, pairing its present install state with
    /// the action planned for it.
    /// </summary>
    public interface IComponentFeature
    {
        string Id { get; }
        string Name { get; }
        ComponentFeatureState FeatureState { get; }
        ComponentFeatureAction FeatureAction { get; }
    }

    /// <summary>
    /// Summary:
    ///     Specifies installation states for a feature.
    /// </summary>
    public enum ComponentFeatureState
    {
        /// <summary>
        ///     Install state cannot be queried or is invalid.
        /// </summary>
        Unknown = 0,
        /// <summary>
        ///     Feature is absent.
        /// </summary>
        Absent = 1,
        /// <summary>
        ///     Feature registered but not installed.
        /// </summary>
        Advertised = 2,
        /// <summary>
        ///     Feature is installed locally.
        /// </summary>
        Local = 3,
        /// <summary>
        ///     Feature is installed to run from source.
        /// </summary>
        Source = 4
    }

    /// <summary>
    /// Specifies the action to take on a feature. The values and their order follow the Windows
    /// Installer feature install states, so a value converts to and from the installer's numbers
    /// without a lookup table.
    /// </summary>
    public enum ComponentFeatureAction
    {
        /// <summary>
        ///     No action is taken on the feature.
        /// </summary>
        None = 0,
        /// <summary>
        ///     All subfeatures are installed local.
        /// </summary>
        AddLocal = 1,
        /// <summary>
        ///     Configures the feature to run from source.
        /// </summary>
        AddSource = 2,
        /// <summary>
        ///     All subfeatures are installed according to their defaults.
        /// </summary>
        AddDefault = 3,
        /// <summary>
        ///     Reinstall all subfeatures.
        /// </summary>
        Reinstall = 4,
        /// <summary>
        ///     All subfeatures are advertised.
        /// </summary>
        Advertise = 5,
        /// <summary>
        ///     All subfeatures are removed.
        /// </summary>
        Remove = 6
    }
}
