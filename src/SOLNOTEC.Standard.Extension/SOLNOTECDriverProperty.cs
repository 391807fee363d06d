namespace SOLNOTEC.Standard.Extension
{
    /// <summary>
    /// The property names CPLLCSDKDeviceButton writes on its owner: the tile the CPLLCSDKUIX header binds
    /// (icon {UITileOnly}, status {Label_ST}) under the names CPLLCSDKDeviceFan gives the same parts.
    /// </summary>
    public static class SOLNOTECDriverProperty
    {
        /// <summary>Whether the button is shown (a flag, true once established).</summary>
        public const string CPLLCSDK_VISIBLE = "IsVisible";

        /// <summary>The ui definition (the CPLLCSDKUIX markup), as CPLLCSDKDeviceFan's.</summary>
        public const string UI = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_UI;

        /// <summary>The hiding attribute text: empty while enabled, aria-hidden while disabled.</summary>
        public const string VISIBLE = "Visible";

        /// <summary>The button's text, "--" while disabled (CPLLCSDKDeviceFan's Label_FD).</summary>
        public const string CURRENTTEXT = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_BUTTON_FEEDBACK;

        /// <summary>The tile's status: the same text (CPLLCSDKDeviceFan's Label_ST).</summary>
        public const string PARENT_CURRENTTEXT = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_FEEDBACK_BUTTON;

        /// <summary>The tile's icon: the button's (close) icon.</summary>
        public const string ICONCLOSE = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_ICON;

        /// <summary>The device's cover type, as CPLLCSDKDeviceFan's.</summary>
        public const string COVERTYPE = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_COVER_TYPE;
    }
}
