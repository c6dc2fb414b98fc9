/*
 * Holds string constants naming the licensing-related services and the licensing WMI provider, so
 * that code can refer to them by a single shared name.
 */
namespace Licensing.Common
{
    /// <summary>
    /// Licensing service names
    /// </summary>
    public sealed class LicensingService
    {
        public const string ObrotroLicensing = "Obrotro Licensing";
        public const string WebServicesForLicensing = "ObrotroWebServicesForLicensing";
        public const string ObrotroSupportService = "GalretiaLSPortSvc";

        public const string ObrotroWMI = "Obrotro_GTLicensingProv";
    }
}
