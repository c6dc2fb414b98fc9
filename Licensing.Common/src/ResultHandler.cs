/*
 * Keeps the last reported OperationResult with its format arguments and turns it into user text
 * when asked. SetResult overwrites both the result and the arguments and traces the change.
 * Message maps the result to an ErrorStrings resource name through GetResourceName, looks up that
 * text and fills in the arguments. InstallationEnvironment holds a single instance for the run, so
 * a later SetResult replaces an earlier one.
 */
using System.Globalization;
using Licensing.Common.Resources;

namespace Licensing.Common
{
    /// <summary>
    /// Holds the outcome of the last step that reported one, and its text for the user.
    /// </summary>
    public class ResultHandler
    {
        /// <summary>
        /// Never null, because SetResult swaps a null array for an empty one, so Message can safely
        /// test its Length.
        /// </summary>
        private object[] _args = new object[0];

        public OperationResult Result { get; private set; } = OperationResult.None;

        /// <summary>
        /// The ErrorStrings text of the result, filled with the arguments given to SetResult.
        /// </summary>
        public string Message
        {
            get
            {
                // ErrorStrings.Culture picks the language of the text, while the arguments below
                // are formatted with the current culture.
                string text = ErrorStrings.ResourceManager.GetString(GetResourceName(Result), ErrorStrings.Culture);
                // Without arguments the text is returned as it is, so braces in it are not parsed.
                // For example, SetResult(OperationResult.LSPortInUse, 27000) looks up
                // Error_LSPortInUse and puts 27000 into its first placeholder.
                return _args.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, _args);
            }
        }

        public void SetResult(OperationResult result, params object[] args)
        {
            Result = result;
            // An explicit null passed as the params array arrives here as null rather than as an
            // empty array, hence the replacement.
            _args = args ?? new object[0];
            Log.TraceInfo("Result set to {0}", result);
        }

        /// <summary>
        /// Several results share one text, such as UpgradeFailed and UpgradeError both giving
        /// Error_Upgrade, so the message alone cannot tell them apart.
        /// </summary>
        private static string GetResourceName(OperationResult result)
        {
            switch (result)
            {
                case OperationResult.Success: return "OperationSuccess";
                case OperationResult.Cancel: return "OperationCancel";
                case OperationResult.InvalidDrive: return "Error_InvalidDrive";
                case OperationResult.InvalidPath: return "Error_InvalidPath";
                case OperationResult.OutOfSpace: return "Error_NotEnoughSpace";
                case OperationResult.Framework35OrHigher:
                case OperationResult.FailedToEnableFramework: return "Error_35Enable";
                case OperationResult.ProductNotInstalled: return "Error_UninstallWithoutInstall";
                case OperationResult.RepairNotSupported: return "Error_RepairNotSupported";
                case OperationResult.AdminPrivilegeRequired: return "Error_PrivilegeUserRequired";
                case OperationResult.NewerVersionInstalled: return "Error_NewerVersionInstalled";
                case OperationResult.OperatingSystemNotSupported: return "Error_OSNotSupported";
                case OperationResult.InvalidClusterDrive: return "Warning_NonSharedDrive";
                case OperationResult.InstallFailure: return "Error_Install";
                case OperationResult.UpgradeFailed:
                case OperationResult.UpgradeError: return "Error_Upgrade";
                case OperationResult.UninstallFailed: return "Error_Uninstall";
                case OperationResult.UninstallClusterFailed: return "Error_ClusterDeregistration";
                case OperationResult.MsiMissing: return "Error_MSIMissing";
                case OperationResult.AnotherInstallationInProgess: return "Error_AnotherInstallationInProgress";
                // File access problems and both configuration file problems are shown with the
                // same file-access text.
                case OperationResult.CannotAccessFile:
                case OperationResult.ConfFileLocationNotFound:
                case OperationResult.InvalidConfFile: return "Error_CannotAccessFile";
                case OperationResult.SingleInstanceError: return "Error_AppMultiInstance";
                case OperationResult.LSPortInUse: return "Error_LSPortInUse";
                case OperationResult.LACPortInUse: return "Error_LACPortInUse";
                case OperationResult.VDPortInUse: return "Error_VDPortInUse";
                case OperationResult.WSLPortInUse: return "Error_WSLPortInUse";
                case OperationResult.LSPortInvalid: return "Error_LSPortInvalid";
                case OperationResult.LACPortInvalid: return "Error_LACPortInvalid";
                case OperationResult.VDPortInvalid: return "Error_VDPortInvalid";
                case OperationResult.WSLPortInvalid: return "Error_WSLPortInvalid";
                case OperationResult.SamePortsValue: return "Error_SamePort";
                case OperationResult.FirewallExceptionFailure: return "Error_FirewallExceptionAdd";
                case OperationResult.AdminGroupAddFailure: return "Error_FailedDefaultAdminGroupInstall";
                case OperationResult.LicensingServiceStartFailure: return "Error_ObrotroLicensingStart";
                case OperationResult.SupportServiceStartFailure: return "Error_SupportServiceStart";
                case OperationResult.WSLServiceStartFailure: return "Error_WebServicesStart";
                case OperationResult.CertHashCreationFailure: return "Error_CertHashCreation";
                case OperationResult.ClusterConfigurationFailure: return "Error_ClusterConfigure";
                case OperationResult.RegistryReadFailure: return "Error_ReadingRegistry";
                case OperationResult.UnknownErrorDuringInstallation: return "Error_UnknownInstall";
                case OperationResult.LmadminUnknowError: return "Error_UnknownLmadmin";
                case OperationResult.AlreadyConfigured: return "Warning_LSPCTAlreadyExecuted";
                case OperationResult.IncorrectArgs: return "Error_CmdLineArguments";
                case OperationResult.InvalidClustergroup: return "Error_ClusterGroup";
                case OperationResult.Exception: return "Error_Exception";
                // None, the starting value of Result, ends up here, as does any result not listed
                // above. So a handler that was never set reports the OperationFailure text.
                default: return "OperationFailure";
            }
        }
    }
}
