using SOLNOTEC.SDK.Extension.Constants.Required;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The property ids CPLLCSDKDeviceListRelays writes on its owner: the licence flag and the tile the CPLLCSDKUIX
    /// header binds (icon {UITileOnly}, status {Label_ST}), under the names CPLLCSDKDeviceFan gives the same parts.
    /// </summary>
    public static class CPLLCIDs
    {
        /// <summary>The licence state (true until the licence changes).</summary>
        public const string propertyIsLicensed = CPLLCSDKConstantsRequired.PROPERTY_NAME_LICENSED;

        /// <summary>The ui definition (the CPLLCSDKUIX markup of the tile and its page).</summary>
        public const string propertyUx = CPLLCSDKConstantsRequired.PROPERTY_NAME_UI;

        /// <summary>The tile's icon: the settings' close icon (or the HVAC's).</summary>
        public const string propertyIconStatus = CPLLCSDKConstantsRequired.PROPERTY_NAME_ICON;

        /// <summary>The tile's status: "n relay(s) on out of m available".</summary>
        public const string propertyStatus = CPLLCSDKConstantsRequired.PROPERTY_NAME_FEEDBACK_BUTTON;

        /// <summary>The same text as feedback.</summary>
        public const string propertyText = CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_BUTTON_FEEDBACK;

        /// <summary>The title (the settings' uiTitle), as CPLLCSDKDeviceButtonList names it.</summary>
        public const string propertyTitle = "Title";

        /// <summary>The page's sub header text: the not configured note while disabled.</summary>
        public const string propertySubheaderText = "SubheaderText";
    }
}
