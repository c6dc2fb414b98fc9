/*
 * Describes a bundle by its codes, name, version and a RelatedOperation. Packages is not per
 * instance: it returns the shared InstallationEnvironment list, so every Bundle reports the same
 * components.
 */
using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Licensing.Common;

namespace Licensing.Bootstrapper
{
    public class Bundle
    {
        public string ProductCode {get;set;}

        public string UpgradeCode { get; set; }

        public string Name {get;set;}

        public Version Version { get; set; }

        public RelatedOperation Operation { get; set; }

        public IList<IInstallableComponent> Packages
        {
            get
            {                
                    return InstallationEnvironment.AvailableInstallableComponents;                            
            }
        }
        
    }
}
