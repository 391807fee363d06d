namespace SOLNOTEC.SDK.Device
{
   /// <summary>
   /// Property, action, event and attribute ids of CPLLCSDKDeviceCover (the standard Crestron entry: the entry block of
   /// SOLNOTECCons) and CPLLCSDKDeviceEventList (its tile properties, as CPLLCSDKDeviceFan's, bound by CPLLCSDKUIX).
   /// </summary>
   public static class SOLNOTECDefinition
   {
      #region Properties
      // licence / availability, and the one set true once: as CPLLCSDKDeviceLight's propAvailable / propOnline
      public const string PropertyIsEnabled = SOLNOTECCons.cIsReady;
      public const string PropertyIsAvailable = SOLNOTECCons.cIsOnline;

      /// <summary>
      /// Cover entry ids come from SOLNOTECCons, so the entity and the constants share one source.
      /// </summary>
      public const string PropertyCoverEntryState = SOLNOTECCons.ceState;
      public const string PropertyCoverEntryStates = SOLNOTECCons.ceSupportedStates;
      public const string PropertyEntryError = SOLNOTECCons.ceError;

      // the event list's tile: markup, icon and labels as CPLLCSDKDeviceFan's (the tile binds UITileOnly / Label_ST)
      public const string PropertyChangeMainIcon = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_UI;
      /// <summary>
      /// These share the ids of SDKExtensionProperties' _prop_UI_MOVE, _prop_UI_FB and _prop_FB.
      /// PropertyChangeMainIcon shares _prop_UI's. Writes through either name reach the same
      /// property.
      /// </summary>
      public const string PropertyChangeIcon = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_ICON;
      public const string PropertyChangeText = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_BUTTON_FEEDBACK;
      public const string PropertyChangeLabel = SOLNOTEC.SDK.Extension.Constants.Required.CPLLCSDKConstantsRequired.PROPERTY_NAME_FEEDBACK_BUTTON;
      public const string PropertyChangeSensorLabel = "Title";        // the title, as CPLLCSDKDeviceButtonList's
      public const string PropertyChangeMainFooter = "Footer";        // "<b>Disabled</b>" while disabled
      #endregion

      #region Actions
      public const string ActionOpen = SOLNOTECCons.ceOpen;
      public const string ActionClose = SOLNOTECCons.ceClose;
      public const string ActionToggle = SOLNOTECCons.ceToggle;
      /// <summary>
      /// The only action id not taken from SOLNOTECCons.
      /// </summary>
      public const string ActionChanges = "changes";
      #endregion

      #region Events
      public const string EventOpened = SOLNOTECCons.ceOpened;
      public const string EventOpening = SOLNOTECCons.ceOpening;
      public const string EventClosing = SOLNOTECCons.ceClosing;
      public const string EventClosed = SOLNOTECCons.ceClosed;
      #endregion

      #region Attributes
      // the icon of the event list's tile, as CPLLCIO.addControlsClose words it
      public const string AttributeIconFilename = SOLNOTECCons.cUiCloseIcon;
      /// <summary>
      /// Label and placeholder text shown for the icon attribute above.
      /// </summary>
      public const string LabelAttrIconClose = "Close SVG Icon";
      public const string PlaceHolderAttrIconClose = "Assigned icon for Close";
      // the last raised event, kept over restarts (SOLNOTECCons.cs* style)
      public const string SavedLastRaisedEvent = "savedLastEvent";
      #endregion
   }
}
