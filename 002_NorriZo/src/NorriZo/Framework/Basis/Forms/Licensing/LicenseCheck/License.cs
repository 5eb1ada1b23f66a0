/*
 * A serializable license record that FormLicense reads from and writes to its XML license file.
 */
namespace NorriZo.Framework.Basis.Forms.Licensing.LicenseCheck
{
    using System.Xml.Serialization;

    public class License
    {
        public string CompanyName { get; set; }

        public int LicenseCount { get; set; }

        public string LicenseSN { get; set; }

        public int LicenseLevel { get; set; }
    }
}
