/*
 * Keeps the installer's user preferences in Burn engine variables rather than in the base class.
 * Each overridden getter seeds its variable from the base value when the variable is not yet
 * defined, then answers from the engine; setters write straight to the engine. The constructor
 * stores the bootstrapper application before calling Init, because Init assigns cluster defaults
 * through these same overrides and needs the engine reference in place.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Licensing.Common;
using System.IO;

namespace Licensing.Bootstrapper
{
    public class BootstrapperUserPreferences : UserPreferences
    {
        private BootstrapperApplication _BootstrapperApp;

        public BootstrapperUserPreferences(BootstrapperApplication bootstrapperApp)
        {
            this._BootstrapperApp = bootstrapperApp;
            Init();
        }

        private void Init()
        {
            this.ClusterGroupName = string.Empty;

            // On a failover cluster node the installation is marked as clustered, and when a
            // shared drive is known the current group and install folder are tied to that drive.
            if (InstallationEnvironment.FailoverCluster.IsCluster)
            {
                this.IsClusterInstallation = true;

                if(!String.IsNullOrEmpty(InstallationEnvironment.FailoverCluster.SharedDrive))
                {
                    this.CurrentGroup = InstallationEnvironment.FailoverCluster.GetAssociatedGroup(InstallationEnvironment.FailoverCluster.SharedDrive);

                    this.ClusterGroupName = string.Empty;

                    // For example, a shared drive of S:\ gives S:\Obrotro, which puts the files on
                    // cluster storage instead of the Program Files default the setter falls back
                    // to.
                    this.InstallLocation = Path.Combine(InstallationEnvironment.FailoverCluster.SharedDrive, "Obrotro");
                    Log.TraceInfo("InstallLocation :{0} {1}",this.InstallLocation,InstallationEnvironment.FailoverCluster.SharedDrive);
                }
            }
        }

        /// <summary>
        /// Logs only the install location, and logs the stored value without FormatString
        /// expansion.
        /// </summary>
        private void printAllBurnVariables()
        {
            if (this._BootstrapperApp.Engine.StringVariables.Contains(InputArgumentProperty.InstallLocation))
            {
                Log.TraceInfo("{0}:{1}", InputArgumentProperty.InstallLocation, this._BootstrapperApp.Engine.StringVariables[InputArgumentProperty.InstallLocation]);
            }
        }

        public override string InstallLocation
        {            
            get
            {
                // The stored value may hold Burn variable references. It is kept unexpanded, and
                // FormatString resolves it on every read.
                if (!this._BootstrapperApp.Engine.StringVariables.Contains(InputArgumentProperty.InstallLocation))
                {
                    this._BootstrapperApp.Engine.StringVariables[InputArgumentProperty.InstallLocation] = base.InstallLocation;
                }

                return this._BootstrapperApp.Engine.FormatString(this._BootstrapperApp.Engine.StringVariables[InputArgumentProperty.InstallLocation]);
            }

            set
            {
                // A null or empty value resets the variable to ProgramFilesX86\Obrotro rather than
                // clearing it.
                if (!String.IsNullOrEmpty(value))
                    this._BootstrapperApp.Engine.StringVariables[InputArgumentProperty.InstallLocation] = value;
                else
                    this._BootstrapperApp.Engine.StringVariables[InputArgumentProperty.InstallLocation] = Path.Combine(InstallationEnvironment.ProgramFilesX86, "Obrotro");
            }
        }

        public override bool IsClusterInstallation
        {
            get
            {
                if (!this._BootstrapperApp.Engine.NumericVariables.Contains(InputArgumentProperty.IsCluster))
                {
                    this._BootstrapperApp.Engine.NumericVariables[InputArgumentProperty.IsCluster] = (base.IsClusterInstallation) ? 1 : 0;
                }
                // Only exactly 1 counts as true; 0, 2 or any other number reads as false.
                if (this._BootstrapperApp.Engine.NumericVariables[InputArgumentProperty.IsCluster] == 1)
                   return true;
                else
                   return false;
            }
            set
            {
                this._BootstrapperApp.Engine.NumericVariables[InputArgumentProperty.IsCluster] = (value) ? 1 : 0;
            }   
        }

        public override string ClusterGroupName
        {
            get
            {
                if (!this._BootstrapperApp.Engine.StringVariables.Contains(InputArgumentProperty.ClusterGroupName))
                {
                    this._BootstrapperApp.Engine.StringVariables[InputArgumentProperty.ClusterGroupName] = base.ClusterGroupName;
                }

                // Unlike InstallLocation, the group name is returned as stored, without
                // FormatString.
                return this._BootstrapperApp.Engine.StringVariables[InputArgumentProperty.ClusterGroupName];
            }

            set
            {
                this._BootstrapperApp.Engine.StringVariables[InputArgumentProperty.ClusterGroupName] = value;
            }
        }

        public override bool IsClusterLastNode
        {            
            get
            {
                //if variable is not defined then return base value
                if(!this._BootstrapperApp.Engine.StringVariables.Contains("REGISTER_CTX_LS_CLUSTERING"))
                {
                    return base.IsClusterLastNode;
                }
                // The match is case-insensitive, so yes, YES or Yes read as true and any other
                // text reads as false.
                if(String.Compare( this._BootstrapperApp.Engine.StringVariables["REGISTER_CTX_LS_CLUSTERING"], "yes", true)!=0)
                   return false;
                else
                    return true;
            }
            set
            {
                //dont update if cluster installation is false
                if (this.IsClusterInstallation)
                {
                    this._BootstrapperApp.Engine.StringVariables["REGISTER_CTX_LS_CLUSTERING"] = value ? "yes" : "no";
                }
            }
        }        
    }
}
