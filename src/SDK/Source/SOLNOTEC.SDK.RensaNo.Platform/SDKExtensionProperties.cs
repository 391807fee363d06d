namespace SOLNOTEC.SDK.Device {
    /// <summary>
    /// Property ids and values of CPLLCSDKDeviceTriState: the licence flag (as CPLLCSDKDeviceButtonList's) and its tile
    /// properties, named as CPLLCSDKDeviceFan's (the tile binds UITileOnly / Label_ST).
    /// </summary>
    public static class SDKExtensionProperties {
        public const string prop_License_Valid = "IsLicensed";
        public const string _prop_UI = "UITile";                 // the UI markup
        public const string _prop_UI_MOVE = "UITileOnly";        // the state's icon (onStateChanged's first value)
        public const string _prop_UI_FB = "Label_FD";            // the state's feedback
        public const string _prop_FB = "Label_ST";
        public const string _prop_UI_CoverValue = "CoverType";
        public const string _prop_UI_DISABLED = "UIDisabled";    // empty while enabled
        public const string _prop_UI_BODY_DISABLED = "disabled"; // its value while disabled
        public const string _prop_UI_MOVE_START = "Disabled";    // the page id, and the feedback shown while disabled
    }
}
