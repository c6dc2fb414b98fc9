/*
 * Maps the bootstrapper application data XML document onto plain objects for XmlSerializer. The
 * root type BootstrapperApplicationData sits in the WiX namespace and holds one condition element
 * and one bundle-properties element, plus repeated prerequisite, package and payload elements.
 * Each of those element types exposes its XML attributes as properties. Most attributes, including
 * flag-like ones such as Vital, Permanent or Compressed, stay raw strings for callers to
 * interpret, while the size attributes are parsed into numbers.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Licensing.Bootstrapper
{
    /// <summary>
    /// The XmlRoot name only matters when this type is deserialized on its own; as a child of
    /// BootstrapperApplicationData, the XmlElement name on the parent's property decides which
    /// element is matched.
    /// </summary>
    [XmlRootAttribute("WixBalCondition")]
    public class WixBalCondition
    {
       [XmlAttribute("Condition")]
       public string Condition { get; set; }

       [XmlAttribute("Message")]
       public string Message { get; set; }
    }


       [XmlRootAttribute("WixBundleProperties")]
        public class WixBundleProperties
        {
           [XmlAttribute("DisplayName")]
           public string DisplayName { get; set; }

           [XmlAttribute("Id")]
           public string Id { get; set; }   

           [XmlAttribute("Compressed")]
           public string Compressed { get; set; }

           [XmlAttribute("LogPathVariable")]
           public string LogPathVariable { get; set; }

           [XmlAttribute("UpgradeCode")]
           public string UpgradeCode { get; set; }

           [XmlAttribute("PerMachine")]
           public string PerMachine { get; set; }
        }

       [XmlRootAttribute("WixMbaPrereqInformation")]
       public class WixMbaPrereqInformation
       {
           [XmlAttribute("PackageId")]
           public string PackageId { get; set; }

           [XmlAttribute("LicenseUrl")]
           public string LicenseUrl { get; set; }
       }

       [XmlRootAttribute("WixPackageProperties")]
       public class WixPackageProperties
       {
           [XmlAttribute("Package")]
           public string Package { get; set; }

           [XmlAttribute("Vital")]
           public string Vital { get; set; }

           [XmlAttribute("DisplayName")]
           public string DisplayName { get; set; }

           [XmlAttribute("Description")]
           public string Description { get; set; }

           /// <summary>
           /// XmlSerializer parses this as a 64-bit integer, so a non-numeric attribute value makes
           /// Deserialize throw, while an absent attribute leaves the default 0.
           /// </summary>
           [XmlAttribute("DownloadSize")]
           public long DownloadSize { get; set; }

           [XmlAttribute("PackageSize")]
           public long PackageSize { get; set; }            

           [XmlAttribute("InstalledSize")]
           public long InstalledSize { get; set; }

           [XmlAttribute("PackageType")]
           public string PackageType { get; set; }

           [XmlAttribute("Permanent")]
           public string Permanent { get; set; }   

           [XmlAttribute("LogPathVariable")]
           public string LogPathVariable { get; set; }

           [XmlAttribute("RollbackLogPathVariable")]
           public string RollbackLogPathVariable { get; set; }

           [XmlAttribute("DisplayInternalUI")]
           public string DisplayInternalUI { get; set; }

           [XmlAttribute("Compressed")]
           public string Compressed { get; set; }
       }

       [XmlRootAttribute("WixPayloadProperties")]
       public class WixPayloadProperties
       {
           [XmlAttribute("Payload")]
           public string Payload { get; set; }

           [XmlAttribute("Package")]
           public string Package { get; set; }

           [XmlAttribute("Container")]
           public string Container { get; set; }

           [XmlAttribute("Name")]
           public string Name { get; set; }

           /// <summary>
           /// Unlike the package sizes, a payload size is read as a 32-bit int, so the attribute
           /// value must fit in that range to parse.
           /// </summary>
           [XmlAttribute("Size")]
           public int Size { get; set; }

           [XmlAttribute("LayoutOnly")]
           public string LayoutOnly { get; set; }
       }

       /// <summary>
       /// Child elements declared without their own namespace are matched in this root namespace,
       /// so the input document must use it for them as well.
       /// </summary>
       [XmlRootAttribute("BootstrapperApplicationData", Namespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData")]
    public class BootstrapperApplicationData
    {
        [XmlElement("WixBalCondition")]
        public WixBalCondition WixBalCondition { get; set; }

        [XmlElement("WixBundleProperties")]
        public WixBundleProperties WixBundleProperties { get; set; }

        /// <summary>
        /// With no wrapping element, each repeated WixMbaPrereqInformation sibling becomes one
        /// entry in this array, in document order; the package and payload arrays below work the
        /// same way.
        /// </summary>
        [XmlElement("WixMbaPrereqInformation")]
        public WixMbaPrereqInformation[] WixMbaPrereqInformation { get; set; }

        [XmlElement("WixPackageProperties")]
        public WixPackageProperties[] WixPackageProperties { get; set; }

        [XmlElement("WixPayloadProperties")]
        public WixPayloadProperties[] WixPayloadProperties { get; set; }
    }    
}
