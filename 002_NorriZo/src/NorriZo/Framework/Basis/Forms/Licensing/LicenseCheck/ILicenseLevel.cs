namespace NorriZo.Framework.Basis.Forms.Licensing.LicenseCheck
{
    /// <summary>
    /// The licence levels of a product; the program that uses FormLicense hands it in.
    /// </summary>
    public interface ILicenseLevel
    {
        int CurrentLicenseLevel { set; }

        string GetLizensStufe(int lizenzStufe);
    }
}
