/*
 * Wizard data model whose properties mostly pass straight through to a UserPreferences object
 * taken from InstallationEnvironment, raising change notices through the DataModel base's
 * OnPropertyChanged overloads. Canceled, Result and CurrentState are kept in local fields instead.
 * Setting Result also copies it into InstallationEnvironment.InstallResult, so the outcome is
 * visible beyond this model. Dispose only records that it ran and frees nothing.
 */
using System;
using System.Linq.Expressions;
using Licensing.Common;
using Obrotro.MetaInstaller.WizardFramework;

namespace Licensing.UI.Common.DataModels
{
    public class BaseDataModel : DataModel, IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Captured once in the constructor, so if InstallationEnvironment.UserPrefs is later
        /// assigned a new object, this model keeps using the old one.
        /// </summary>
        protected UserPreferences UserPrefs { get; private set; }

        /// <summary>
        /// Stays OperationResult.None until some step assigns Result.
        /// </summary>
        private OperationResult _result = OperationResult.None;
        private bool _canceled;
        /// <summary>
        /// Holds the default InstallationState value until a step assigns CurrentState.
        /// </summary>
        private InstallationState _currentState;

        public BaseDataModel()
        {
            UserPrefs = InstallationEnvironment.UserPrefs;
        }

        /// <summary>
        /// Reads and writes UserPrefs.InstallLocation, so the install path lives in the shared
        /// preferences rather than in this model.
        /// </summary>
        public string InstallPath
        {
            get
            {
                return UserPrefs.InstallLocation;
            }
            set
            {
                // A property cannot be passed by ref, so this overload takes a lambda naming the
                // UserPrefs member, and the last lambda names this property for the change notice;
                // the setter writes UserPrefs only through this call.
                OnPropertyChanged(() => UserPrefs.InstallLocation, value, () => this.InstallPath);
            }
        }

        public bool IsLastNode
        {
            get
            {
                return UserPrefs.IsClusterLastNode;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.IsClusterLastNode, value, () => this.IsLastNode);
            }
        }

        public bool ClusterInstallation
        {
            get
            {
                return UserPrefs.IsClusterInstallation;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.IsClusterInstallation, value, () => this.ClusterInstallation);
            }
        }

        public ClusterGroup CurrentGroup
        {
            get
            {
                return UserPrefs.CurrentGroup;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.CurrentGroup, value, () => this.CurrentGroup);
            }
        }

        /// <summary>
        /// Canceled, Result and CurrentState use the ref overload because they have local backing
        /// fields.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return _canceled;
            }
            set
            {
                OnPropertyChanged(ref _canceled, value, () => this.Canceled);
            }
        }

        public OperationResult Result
        {
            get
            {
                return _result;
            }
            set
            {
                OnPropertyChanged(ref _result, value, () => this.Result);
                // Copies _result, not value, so the environment gets whatever the field holds
                // after the base call; this runs on every set, even when the value is unchanged.
                InstallationEnvironment.InstallResult = _result;
            }
        }

        public InstallationState CurrentState
        {
            get
            {
                return _currentState;
            }
            set
            {
                OnPropertyChanged(ref _currentState, value, () => this.CurrentState);
            }
        }

        /// <summary>
        /// Passes UserPrefs.ConfigureLater through in the same way as the other preference-backed
        /// properties.
        /// </summary>
        public bool ConfigureLater
        {
            get
            {
                return UserPrefs.ConfigureLater;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.ConfigureLater, value, () => this.ConfigureLater);
            }
        }

        /// <summary>
        /// Gets/sets the option for reserve network ports on the firewall
        /// </summary>
        public bool ConfigureFirewall
        {
            get
            {
                return UserPrefs.ConfigureFirewall;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.ConfigureFirewall, value, () => this.ConfigureFirewall);
            }
        }

        /// <summary>
        /// Gets/sets the license server port
        /// </summary>
        public long? LSPort
        {
            get
            {
                return UserPrefs.LSPort;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.LSPort, value, () => this.LSPort);
            }
        }

        /// <summary>
        /// Gets/sets the vendor daemon port
        /// </summary>
        public long? VDPort
        {
            get
            {
                return UserPrefs.VDPort;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.VDPort, value, () => this.VDPort);
            }
        }

        /// <summary>
        /// Gets/sets the License Administration Console port
        /// </summary>
        public long? LACPort
        {
            get
            {
                return UserPrefs.LACPort;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.LACPort, value, () => this.LACPort);
            }
        }

        /// <summary>
        /// Gets/sets the Web and Licensing Password Change Utility port
        /// </summary>
        public long? WSLPort
        {
            get
            {
                return UserPrefs.WSLPort;
            }
            set
            {
                OnPropertyChanged(() => UserPrefs.WSLPort, value, () => this.WSLPort);
            }
        }

        public void Dispose()
        {
            // Dispose(true) marks the object disposed, and SuppressFinalize stops the garbage
            // collector from running a finalizer on this object.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag is set only on an explicit Dispose call, and only once; a second call
            // changes nothing.
            if (disposing && !_disposed)
            {
                _disposed = true;
            }
        }
    }
}
