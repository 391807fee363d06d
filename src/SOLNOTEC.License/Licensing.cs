/*
 * Holds fixed file-system locations, flag file names and marker strings for licensing, plus a
 * plain record that ties a SKU to its key, identifier and version.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
namespace SOLNOTEC.License
{
	public static class SOLNOTECLicensePaths
	{
		/// <summary>
		/// cExtensions, cForce and cDebug are subfolders of this root path.
		/// </summary>
		public const string cRoot = "/user/Data/ThirdParty/SOLNOTEC";
		public const string cExtensions = "/user/Data/ThirdParty/SOLNOTEC/extensions";
		public const string cForce = "/user/Data/ThirdParty/SOLNOTEC/force";
		public const string cDebug = "/user/Data/ThirdParty/SOLNOTEC/debug";
		public const string cDevelopment = "SOLNOTEC.Development.flag";
		public const string cSiteSku = "SOLNOTEC.SOLNOTEC.Site";
		public const string cAll = "ALL";
		public const char cSep = '~';
		public const string cBadKey = "INVALID";
	}
	public struct SkuKey
	{
		public string sku;
		public string key;
		public string id;
		public string version;
		public bool isEntry;
	}
}
