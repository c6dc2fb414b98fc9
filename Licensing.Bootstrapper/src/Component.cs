/*
 * Holds the details of one bundle package in the common component shape, filled once from Burn's
 * WixPackageProperties. The identity and size fields are fixed at construction. CurrentState and
 * Operation can be changed only from inside this assembly, while RequestedState can be set by any
 * caller. The feature list is created empty with the object, and callers fill it through the
 * Features property.
 */
namespace Licensing.Bootstrapper
{    
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Licensing.Common;

    internal class Component : IInstallableComponent
    {
        #region Data Members

        /// <summary>
        /// The field is readonly, so the list object never changes, but its contents do. Features
        /// hands out this same list, so anything added through the property lands here.
        /// </summary>
        private readonly List<IComponentFeature> features = new List<IComponentFeature>();

        #endregion

        #region Constructor

        public Component(WixPackageProperties pkgProperty)
        {
            // Every value is copied straight from the package properties with no checks. A null
            // display name or description therefore stays null.
            this.ID = pkgProperty.Package;
            this.Name = pkgProperty.DisplayName;
            this.Description = pkgProperty.Description;
            this.ComponentSize = pkgProperty.PackageSize;            
            this.InstalledSize = pkgProperty.InstalledSize;
            // For example, a PackageType of "MSI" gives ComponentType.MSI, while "msi" gives
            // UNKNOWN.
            this.CompType = GetComponentType(pkgProperty.PackageType);
        }

        #endregion

        /// <summary>
        /// Matches the package type exactly, case included. Any other string, null among them, maps
        /// to UNKNOWN.
        /// </summary>
        private ComponentType GetComponentType(string packageType)
        {
            switch (packageType)
            {
                case "MSI":
                    return ComponentType.MSI;
                case "MSP":
                    return ComponentType.MSP;
                case "MSU":
                    return ComponentType.MSU;
                case "EXE":
                    return ComponentType.EXE;
                default:
                    return ComponentType.UNKNOWN;
            }
        }

        #region IInstallableComponent Members

        //Id
        public string ID
        {
            get;
            private set;
        }

        // Name
        public string Name
        {
            get;
            private set;
        }

        // Description
        public string Description
        {
            get;
            private set;
        }

        // ComponentSize
        public long ComponentSize
        {
            get;
            private set;
        }

        // InstalledSize
        public long InstalledSize
        {
            get;
            private set;
        }

        // CompType
        public ComponentType CompType
        {
            get;
            private set;
        }

		/// <summary>
		/// Never assigned, so it stays null.
		/// </summary>
		public string Version
		{
			get;
			private set;
		}

		// CurrentState
		public ComponentState CurrentState
        {
            get;
            // Only code in this assembly can set this, presumably from the engine's detected
            // package state, through ToComponentState.
            internal set;
        }

        // RequestedState
        public ComponentRequestState RequestedState
        {
            get;
            // Any caller can set this, unlike CurrentState and Operation.
            set;
        }

        // Operation
        public RelatedComponentOperation Operation
        {
            get;
            internal set;
        }

        // Features
        public IList<IComponentFeature> Features
        {
            get
            {
                return this.features;
            }
        }

        #endregion
    }
}
