/*
 * Builds the configuration wizard's page list from the installation environment, with every page
 * sharing the one data model given at construction. A step page heads the list and gets the port
 * and cluster page and the renewal page as children, depending on the upgrade source and on
 * whether the renewal option is already set. Progress and finish pages always end the list.
 * Initialize runs the base setup, then refreshes the current page.
 */
using System.Collections.Generic;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.UI.Common.DataModels;
using Unity;
using System.Runtime.CompilerServices;

namespace Licensing.UI.Common.ViewModels
{
    public class ConfigurationMainViewModel : MainWindowViewModel
    {
        /// <summary>
        /// Shared by every page created in CreatePages, so a value entered on one page is seen by
        /// the others.
        /// </summary>
        BaseDataModel _dataModel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfigurationMainViewModel(IUnityContainer container, BaseDataModel dataModel, string shortApplicationNameWithVersion)
            : base(container, shortApplicationNameWithVersion)
        {
            _dataModel = dataModel;
        }

        protected override IEnumerable<WizardPage> CreatePages()
        {
            Log.TraceInfo("Creating pages");
            // Example: a fresh install with the renewal option unset yields step, configuration,
            // renewals, progress and finish. An upgrade from LAC_WITH_SLS with the option unset
            // yields step, renewals, progress and finish.
            var pageList = new List<WizardPage>();

            // Upgrades from LAC_WITH_SLS that already have the renewal option set get no configuration
            // pages at all, only progress and finish.
            if (InstallationEnvironment.UpgradeFrom != UpgradeFrom.LAC_WITH_SLS || !InstallationEnvironment.SARenewalOptionConfigured)
            {
                WizardPage configurationStepPage = new ConfigurationStepPageViewModel(this, _dataModel);
                pageList.Add(configurationStepPage);

                // Port and cluster settings are offered only when not upgrading from LAC_WITH_SLS.
                if (InstallationEnvironment.UpgradeFrom != UpgradeFrom.LAC_WITH_SLS)
                {
                    WizardPage configurationSubpage = new ConfigurationPageViewModel(this, _dataModel, configurationStepPage);
                    pageList.Add(configurationSubpage);
                    // Each subpage is added to the flat list and also registered as a child of the
                    // step page that heads it.
                    configurationStepPage.AddChildPage(configurationSubpage);
                }

                // The renewal page appears only while no renewal option has been configured yet.
                if (!InstallationEnvironment.SARenewalOptionConfigured)
                {
                    WizardPage configSARenewalsSubpage = new ConfigSARenewalsPageViewModel(this, _dataModel, configurationStepPage);
                    pageList.Add(configSARenewalsSubpage);
                    configurationStepPage.AddChildPage(configSARenewalsSubpage);
                }
            }

            pageList.Add(new ProgressPageViewModel(this, _dataModel));
            pageList.Add(new FinishPageViewModel(this, _dataModel));

            return pageList;
        }

        public override void Initialize()
        {
            base.Initialize();
            RefreshPage();
        }

    }
}
