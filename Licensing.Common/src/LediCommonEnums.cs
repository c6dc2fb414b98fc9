namespace Licensing.Common
{
    /// <summary>
    /// Represents the installation states of a component.
    /// </summary>
    public enum ComponentState
    {
        /// <summary>
        /// Unknown state; Could not determine state of component.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The component is not installed on the current machine.
        /// </summary>
        Obsolete = 1,
        /// <summary>
        /// The component is not installed.
        /// </summary>
        Absent = 2,
        /// <summary>
        ///  The component is cached but not installed.
        /// </summary>
        Cached = 3,
        /// <summary>
        /// The component is installed.
        /// </summary>
        Present = 4,
        /// <summary>
        /// Later version of the component is installed.
        /// </summary>
        Superseded = 5,
        /// <summary>
        /// The component is installed on another node of the cluster but not on this one (installer).
        /// </summary>
        PartialClusterInstalled = 6
    }

    /// <summary>
    /// Represents the request state of a component - what action to take on it.
    /// </summary>
    public enum ComponentRequestState
    {
        /// <summary>
        /// No action needed for the component.
        /// </summary>
        None = 0,
        /// <summary>
        /// Force Absent the component.
        /// </summary>
        ForceAbsent = 1,
        /// <summary>
        /// Uninstall the component.
        /// </summary>
        Absent = 2,
        /// <summary>
        /// Cache the component.
        /// </summary>
        Cache = 3,
        /// <summary>
        /// Installs the component
        /// </summary>
        Present = 4,
        /// <summary>
        /// Repairs the component
        /// </summary>
        Repair = 5
    }

    /// <summary>
    /// Represents the type of the component
    /// </summary>
    public enum ComponentType
    {
	    /// <summary>
	    /// Unknown component type.
	    /// </summary>
	    UNKNOWN = 0,
	    /// <summary> 
	    /// An msi based component.
	    /// </summary>
	    MSI = 1,
	    /// <summary> 
	    /// An msp based component - a windows installer patch.
	    /// </summary>
	    MSP = 2,
	    /// <summary> 
	    /// An msu based component - a windows update (patch).
	    /// </summary>
	    MSU = 3,
	    /// <summary> 
	    /// An exe package (setup.exe or bootstrapper package).
	    /// </summary>
	    EXE = 4
    }

    /// <summary>
    /// Defines the relationship of the new package verion of the component with respect to the installed version of the same component.
    /// </summary>
    public enum RelatedComponentOperation
    {
        /// <summary>
        /// No operation on the component.
        /// </summary>
        None = 0,
        /// <summary>
        /// New component is lower version.
        /// </summary>
        Downgrade = 1,
        /// <summary>
        /// New component is same version at correct higher build.
        /// </summary>
        MinorUpdate = 2,
        /// <summary>
        /// New component is a higher version.
        /// </summary>
        MajorUpgrade = 3,
        /// <summary>
        /// The component needs to be removed.
        /// </summary>
        Remove = 4,
        /// <summary>
        /// Component needs to be installed
        /// </summary>
        Install = 5,
        /// <summary>
        /// Reinstall the component.
        /// </summary>
        Repair = 6
    }


    public enum OperationResult
    {
        /// <summary>
        /// None is -1 so that zero stays Success and a result never assigned can be told apart from
        /// a real outcome.
        /// </summary>
        None = -1,
        Success = 0,
        Cancel = 1,
        Failed = 2,
        /// <summary>
        /// Codes are grouped by hundreds: 1xx for installation and prerequisite problems, 2xx for
        /// configuration and service problems; new codes should keep to their group and never reuse
        /// a number, since callers may test the raw value.
        /// </summary>
        InvalidDrive = 100,
        InvalidPath = 101,
        OutOfSpace = 102,
        Framework35OrHigher = 103,
        FailedToEnableFramework = 104,
        ProductNotInstalled = 105,
        RepairNotSupported = 106,
        AdminPrivilegeRequired = 107,
        NewerVersionInstalled = 108,
        OperatingSystemNotSupported = 109,
        InvalidClusterDrive = 110,
        InstallFailure = 111,
        UpgradeFailed = 112,
        UninstallFailed = 113,
        UninstallClusterFailed = 114,
        MsiMissing = 115,
        AnotherInstallationInProgess = 116,
        CannotAccessFile = 117,
        /// <summary>
        /// SingleInstanceError opens the 2xx configuration group even though it is raised before
        /// any configuration work starts.
        /// </summary>
        SingleInstanceError = 200,
        LSPortInUse = 201,
        LACPortInUse = 202,
        VDPortInUse = 203,
        WSLPortInUse = 204,
        LSPortInvalid = 205,
        LACPortInvalid = 206,
        VDPortInvalid = 207,
        WSLPortInvalid = 208,
        SamePortsValue = 209,
        FirewallExceptionFailure = 210,
        AdminGroupAddFailure = 211,
        LicensingServiceStartFailure = 212,
        SupportServiceStartFailure = 213,
        WSLServiceStartFailure = 214,
        CertHashCreationFailure = 215,
        ClusterConfigurationFailure = 216,
        RegistryReadFailure = 217,
        UpgradeError = 218,
        UnknownErrorDuringInstallation = 219,
        LmadminUnknowError = 220,
        AlreadyConfigured = 221,
        ConfFileLocationNotFound = 222,
        InvalidConfFile = 223,
        IncorrectArgs = 224,
        InvalidClustergroup = 225,
        /// <summary>
        /// Exception covers failures that carry no more specific result.
        /// </summary>
        Exception = 226,
        /// <summary>
        /// A licensing service could not be stopped (configuration tool).
        /// </summary>
        ServiceStopError = 227
    }
    /// <summary>
    /// Represents the cluster quorum configuration.
    /// </summary>
    public enum ClusterType
    {
        /// <summary>
        /// No Cluster
        /// </summary>
        None = 0,
        /// <summary>
        /// Quorum models follow Windows failover clustering; None is zero so a non-clustered
        /// machine is the default.
        /// </summary>
        DiskOnly =1,
        NodeMajority = 2,
        NodeMajorityAndDisk = 3
    }

    /// <summary>
    /// Represents the State of the License Server.
    /// </summary>
    public enum ProgressState
    {
        /// <summary>
        /// Installation not started yet and is in pristine state.
        /// </summary>
        NotStarted = 0,
        /// <summary>
        /// Currently installing the product.
        /// </summary>
        Installing = 1,
        /// <summary>
        /// Installation of the product is complete.
        /// </summary>
        Installed = 2,
        /// <summary>
        /// Uninstall of the product is in progress
        /// </summary>
        Removing = 3,
        /// <summary>
        /// Uninstall of the product is in complete
        /// </summary>
        Removed = 4,

        /// <summary>
        /// Initialization(Detect State) in Progress
        /// </summary>
        Initializing = 5,

        /// <summary>
        /// Initialization(Detect State) Complete
        /// </summary>
        Initialized = 6,

        /// <summary>
        /// Configuration in Progress - Actual Installation in this phase.
        /// </summary>
        Configuring = 7,

        /// <summary>
        /// Configuration completed
        /// </summary>
        Configured = 8,

        /// <summary>
        /// Some fatal Error
        /// </summary>
        Failed = 9
    }

    /// <summary>
    /// Represents the State of Cluster Group for Configuration.
    /// </summary>
    public enum ClusterGroupState
    {
        /// <summary>
        /// Cluster Group Online
        /// </summary>
        Online = 0,

        /// <summary>
        /// Cluster Group Offline
        /// </summary>
        Offline = 1
    }
}
