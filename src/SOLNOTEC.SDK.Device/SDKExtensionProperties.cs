namespace SOLNOTEC.SDK.Device {
    /// <summary>
    /// Property ids and values of CPLLCSDKDeviceTriState: the licence flag (as CPLLCSDKDeviceButtonList's) and its tile
    /// properties, named as CPLLCSDKDeviceFan's (the tile binds UITileOnly / Label_ST).
    /// </summary>
    public static class SDKExtensionProperties {
        /// <summary>
        /// The only bool property here, created by establishProperties. All the others are strings.
        /// </summary>
        public const string prop_License_Valid = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_LICENSED;
        public const string _prop_UI = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_UI;// the UI markup
        public const string _prop_UI_MOVE = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_ICON;// the state's icon (onStateChanged's first value)
        public const string _prop_UI_FB = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_BUTTON_FEEDBACK;// the state's feedback
        /// <summary>
        /// Gets the same value as _prop_UI_FB, except on pin unlock, which writes only this one.
        /// </summary>
        public const string _prop_FB = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_FEEDBACK_BUTTON;
        public const string _prop_UI_CoverValue = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_COVER_TYPE;
        public const string _prop_UI_DISABLED = "UIDisabled";    // empty while enabled
        public const string _prop_UI_BODY_DISABLED = "disabled"; // its value while disabled
        public const string _prop_UI_MOVE_START = "Disabled";    // the page id, and the feedback shown while disabled
    }
}
