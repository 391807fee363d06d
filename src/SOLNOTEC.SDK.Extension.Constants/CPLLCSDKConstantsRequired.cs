using System;


namespace SOLNOTEC.SDK.Extension.Constants {
  /**
   * @class CPLLCSDKConstantsSecure
   * @brief The text helpers the SDK devices call on their log text.
   */
  public static class CPLLCSDKConstantsSecure {
    /// <summary>
    /// The label a device puts in front of its log notes ("SDKDevice", "CPLLCSDKDevice"). The labels are kept as
    /// plain text in this source, so it hands the text on as it is (none for none).
    /// </summary>
    public static string Secure(this string text) {
      // Null becomes string.Empty and any other text is returned unchanged, so callers can put the
      // label straight into log text without a null check.
      return text ?? string.Empty;
    }
  }
}

namespace SOLNOTEC.SDK.Extension.Constants.Required {
  /**
   * @class CPLLCSDKConstantsRequired
   * @brief The property and value names an SDK device (CPLLCSDKDeviceRelay) requires of its owner: the tile the
   * CPLLCSDKUIX header binds (icon {UITileOnly}, status {Label_ST}) and the names CPLLCSDKDeviceFan gives the same parts.
   */
  public static class CPLLCSDKConstantsRequired {
    #region Property names

    /// <summary>
    /// The type of the enable / disable extension (its actions and events are named after it).
    /// </summary>
    public const string PROPERTY_NAME_ENABLE = "Enable";

    /// <summary>
    /// The licence state the device shows (true until the licence changes), as CPLLCSDKDeviceButtonList names it.
    /// </summary>
    public const string PROPERTY_NAME_LICENSED = "IsLicensed";

    /// <summary>
    /// The ui definition (the CPLLCSDKUIX markup of the tile and its page), as CPLLCSDKDeviceFan's.
    /// </summary>
    public const string PROPERTY_NAME_UI = "UITile";

    /// <summary>
    /// The tile's icon: emptied while enabled, the off icon while disabled (CPLLCSDKDeviceFan's UITileOnly).
    /// </summary>
    public const string PROPERTY_NAME_ICON = "UITileOnly";

    /// <summary>
    /// The toggle's state icon: the same tile icon.
    /// </summary>
    public const string PROPERTY_NAME_CONTROL_BUTTON = PROPERTY_NAME_ICON;

    /// <summary>
    /// The toggle's feedback text (CPLLCSDKDeviceFan's Label_FD).
    /// </summary>
    public const string PROPERTY_NAME_CONTROL_BUTTON_FEEDBACK = "Label_FD";

    /// <summary>
    /// The tile's status: the toggle's feedback text, "Disabled" while disabled (CPLLCSDKDeviceFan's Label_ST).
    /// </summary>
    public const string PROPERTY_NAME_FEEDBACK_BUTTON = "Label_ST";

    /// <summary>
    /// The device's cover type (the settings' coverType), as CPLLCSDKDeviceFan's.
    /// </summary>
    public const string PROPERTY_NAME_CONTROL_COVER_TYPE = "CoverType";

    #endregion

    #region Property values

    /// <summary>
    /// The tile icon of a disabled relay: the off icon of the relay devices (Outlet, Switch).
    /// </summary>
    public const string PROPERTY_VALUE_OFF = "power-off";

    #endregion
  }
}
