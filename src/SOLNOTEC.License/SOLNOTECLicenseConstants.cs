namespace SOLNOTEC.License
{
    /// <summary>
    /// Licence folders and names, as SOLNOTECLicensePaths holds them
    /// </summary>
    public static partial class SOLNOTECLicenseFiles
    {
        /// <summary>
        /// These are aliases of SOLNOTECLicensePaths, so a change there reaches every name built
        /// here.
        /// </summary>
        const string kSitesVar = SOLNOTECLicensePaths.cRoot;
        const string kBin = SOLNOTECLicensePaths.cExtensions;
        const string kVar = SOLNOTECLicensePaths.cForce;
        const string kSites = SOLNOTECLicensePaths.cDebug;
        const string SITE = SOLNOTECLicensePaths.cSiteSku;
        const string SQD = SOLNOTECLicensePaths.cAll;
        const string BAD_KEY = SOLNOTECLicensePaths.cBadKey;
        const string EXT = "*";   // entry files carry no extension
    }

    public partial class LicenseKey
    {
        /// <summary>
        /// These are the same aliases as in SOLNOTECLicenseFiles, but without BAD_KEY.
        /// </summary>
        const string kSitesVar = SOLNOTECLicensePaths.cRoot;
        const string kBin = SOLNOTECLicensePaths.cExtensions;
        const string kVar = SOLNOTECLicensePaths.cForce;
        const string kSites = SOLNOTECLicensePaths.cDebug;
        const string SITE = SOLNOTECLicensePaths.cSiteSku;
        const string SQD = SOLNOTECLicensePaths.cAll;
        const string EXT = "*";   // entry files carry no extension
    }

    public static partial class SOLNOTECLicenseKey
    {
        const string _SOLNOTEC_ = "~SOLNOTEC~";   // salt of the key hash
    }
}
