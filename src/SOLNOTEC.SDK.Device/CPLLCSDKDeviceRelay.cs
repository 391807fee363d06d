/*
 * Wraps a relay device in a set of UI extensions (screen, PIN code, toggle, and an optional
 * enable/disable control) and exposes them to the owner's entity model. The constructor builds the
 * extensions. The owner is then expected to call the establish methods to register attributes,
 * properties, actions and events, RetrieveAttributes to read stored values back, and Link to wire
 * callbacks and paint the first UI. Device state reaches the UI through update and updateUI.
 * Toggle value changes go back to the device through setClose or setOpen. All property writes go
 * through the owner's Properties table and are grouped with batched updates.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Extension.Constants;
using SOLNOTEC.SDK.Extension.Constants.Required;
using Crestron.DeviceDrivers.SDK.EntityModel;


namespace SOLNOTEC.SDK.Device {
  /**
   * @class CPLLCSDKDeviceRelay
   * @brief A SDK device function wrapper class for a simple relay control/feedback interface.
   */
  public class CPLLCSDKDeviceRelay : ICPLLCDevice, ICPLLCDeviceExtension {
    /// <summary>
    /// Console called back method ///
    /// </summary>
    private Action<string> _onConsole;
    /// <summary>
    /// Console output is gated by the owner: the getter returns the callback only while the owner
    /// reports testing, or when no owner is set (the null check falls back to true); otherwise
    /// callers invoking onConsole get null and log nothing.
    /// </summary>
    public Action<string> onConsole {
      get { return (owner_?.isTesting ?? true) ? _onConsole : null; }
      set { _onConsole = value; }
    }
    /// <summary>
    /// Exception back to driver ///
    /// </summary>
    public Action<string, Exception> onException;

    /// <summary>
    /// Add attributes back to driver ///
    /// </summary>
    public Action addAttributes;

    #region Properties

    /// <summary>
    /// Instance the base device class.
    /// </summary>
    private SOLNOTECRelayDevice device_;

    /// <summary>
    /// Instance the ICPLLCOwner interface.
    /// </summary>
    private ICPLLCOwner owner_;

    /// <summary>
    /// Instance the device settings class.
    /// </summary>
    private CPLLCSDKDeviceSettings settings_;

    /// <summary>
    /// The relay device.
    /// </summary>
    internal SOLNOTECRelayDevice Device {
      get { return device_; }
      set { device_ = value; }
    }

    /// <summary>
    /// The owner interface.
    /// </summary>
    internal ICPLLCOwner Owner {
      get { return owner_; }
      set { owner_ = value; }
    }

    /// <summary>
    /// The device settings.
    /// </summary>
    internal CPLLCSDKDeviceSettings Settings {
      get { return settings_; }
      set { settings_ = value; }
    }

    #region UI Extension

    /// <summary>
    /// Instance the UI Screen extension
    /// </summary>
    private CPLLCSDKExtensionUIScreen uiScreen_;

    /// <summary>
    /// Instance the UI Enable/Disable extension
    /// </summary>
    private CPLLCSDKExtensionUIEnableDisable uiEnable_;

    /// <summary>
    /// Instance the UI PIN Code extension
    /// </summary>
    private CPLLCSDKExtensionUIPinCode uiPin_;

    /// <summary>
    /// Instance the UI Toggle extension
    /// </summary>
    private CPLLCSDKExtensionUIToggle uiToggle_;


    /// <summary>
    /// Enable/disable button
    /// </summary>
    private CPLLCSDKUIXButton uiDisableButton_;

    /// <summary>
    /// Enable/disable button
    /// </summary>
    private CPLLCSDKUIXButton uiEnableButton_;

    #endregion

    #endregion

    /// <summary>
    /// The constructor instantiates all classes to initialize the device and then
    /// prepare for attribute retrieval during initialize by the entity model.
    /// </summary>
    public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device) {
      // Settings are read from the owner first because the close/open buttons and every extension
      // below are built from them; an exception here is reported through onException, which is
      // only non-null if a handler was attached before this point.
      try {

        device_ = device;
        owner_ = owner;
        settings_ = owner_.Settings;

        #region Implement or Remove per Implementation

        // The two buttons are handed to the toggle extension below, with the close button in the
        // disable slot and the open button in the enable slot.
        uiDisableButton_ = CPLLCSDKUIX.closeButton(settings_);
        uiEnableButton_ = CPLLCSDKUIX.openButton(settings_);

        //! Check device requirements ///
        if (settings_.hasEnableDisable) {
          uiEnable_ = new CPLLCSDKExtensionUIEnableDisable(owner_, CPLLCSDKConstantsRequired.PROPERTY_NAME_ENABLE, 0);
        }

        uiScreen_ = new CPLLCSDKExtensionUIScreen(owner_, Device, settings_, 10);
        uiPin_ = new CPLLCSDKExtensionUIPinCode(owner_, Device, settings_, 20);
        uiToggle_ = new CPLLCSDKExtensionUIToggle(owner_, Device, settings_, 100, uiDisableButton_, uiEnableButton_, false);

        #endregion

      }

      #region Catch statement

      catch (Exception e) {
        onException?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " Exception.", e);
      }

      #endregion

    }

    /// <summary>
    /// Dispose of any allocated memory ///
    /// </summary>
    public void Dispose() {
      uiEnable_?.Dispose();
      uiScreen_?.Dispose();
      uiPin_?.Dispose();
      uiToggle_?.Dispose();
    }

    private bool uiEnableState_ = false;

    /// <summary>
    /// Handlers must be attached before each extension's Link call so that callbacks raised while
    /// linking are not lost; extensions receive the raw _onConsole field, not the gated property,
    /// so their logging does not depend on the owner's testing state.
    /// </summary>
    public void Link() {
      try {

        onConsole?.Invoke("CPLLCSDKDevice".Secure() + ": " + Device.Name + ": Linking. testing state " + settings_.isTesting + ".");

        if (uiEnable_ != null) {
          uiEnable_.onConsole = _onConsole;
          uiEnable_.onException += onException;
          uiEnable_.onValueChanged += onEnableValueChanged;
        }
        else {
          // With no enable/disable extension the UI is always shown enabled; this relies on
          // establishProperties having already created the UI, icon and feedback string
          // properties.
          enableDisableUI(true);
        }

        uiScreen_.onConsole = _onConsole;
        uiScreen_.onException += onException;

        uiPin_.onConsole = _onConsole;
        uiPin_.onException += onException;
        uiPin_.Link(settings_.isTesting);
        uiPin_.onPinLocked += onPinLocked;
        uiPin_.onPinUnLocked += onPinUnLocked;

        uiToggle_.onConsole = _onConsole;
        uiToggle_.onException += onException;
        uiToggle_.onButtonPressed += onToggleButtonPressed;
        uiToggle_.onStateChanged += onToggleStateChanged;
        uiToggle_.onValueChanged += onToggleValueChanged;
        uiToggle_.Link(settings_.isTesting);

        //! Set initial values ///
        uiToggle_.setValue(Device.isOn);

        //! Initialize UI ///
        updateUIInitialize();
        updateUI();
      }
      catch (Exception e) {
        onException?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " Link.", e);
      }
    }
    /// <summary>
    /// Expects establishProperties to have created the licensed entry as a bool property; updateUI
    /// returns early while this value is false.
    /// </summary>
    public void licenseStateChanged(bool state) {
      (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_LICENSED] as SOLNOTECProperty<bool>).Value = state;
    }
    public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func) {
      try {

        onConsole?.Invoke(string.Format("{0}: {1}: Establish attributes. is testing {2}, has UI {3}.", "CPLLCSDKDevice".Secure(),
          Device.Name, owner_.isTesting, settings_.hasUi));

        // Every extension's attributes are added between beginExtension and endExtension;
        // endExtension receives the configuration callback, so attributes added after it would not
        // be applied.
        owner_.beginExtension(true, false);
        uiScreen_.establishAttributes();
        uiPin_.establishAttributes();
        uiToggle_.establishAttributes();
        uiEnable_?.establishAttributes();
        
        if (settings_.promptPolling) {
          owner_.pollingExtension();
        }
        // The driver's own attributes are added last, after the extensions and optional polling
        // prompt but still inside the extension bracket.
        addAttributes?.Invoke();
        owner_.endExtension(func);
      }
      catch (Exception e) {
        onException?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " Establish failed.", e);
      }
    }
    public void RetrieveAttributes() {
      onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " Retrieve attributes.");
      // The PIN extension is read first so that settings_.hasPin is current before the header UI,
      // which passes hasPin to the layout, is rebuilt by enableDisableUI below.
      uiPin_?.retrieveAttributes();
      settings_.hasPin = uiPin_?.hasPinCode ?? false;
      uiScreen_?.retrieveAttributes();
      uiToggle_.retrieveAttributes();
      uiEnable_?.retrieveAttributes();
      // Applies the stored enable state to the UI; when the extension is absent the UI stays as
      // Link set it.
      if (uiEnable_ != null) {
        enableDisableUI(uiEnable_.State);
      }
    }
    public void establishProperties() {
      try {
        onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Establish properties.");
        owner_.Base.establishPropertiesUI();
        owner_.Base.establishPropertiesMain();
        // Creates the five string properties that enableDisableUI, updateUIInitialize and the
        // toggle callbacks later cast and write; all are built with the same constructor arguments
        // and no initial value.
        foreach (string name in new[] { CPLLCSDKConstantsRequired.PROPERTY_NAME_UI, CPLLCSDKConstantsRequired.PROPERTY_NAME_ICON, CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_BUTTON_FEEDBACK, CPLLCSDKConstantsRequired.PROPERTY_NAME_FEEDBACK_BUTTON, CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_COVER_TYPE })
          owner_.Properties[name] = new SOLNOTECProperty<string>(owner_, name, null, null, null, null, false, true, false, null, null);
        // The licensed flag starts true, so updateUI is not blocked before licenseStateChanged is
        // first called.
        owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_LICENSED] = new SOLNOTECProperty<bool>(owner_, CPLLCSDKConstantsRequired.PROPERTY_NAME_LICENSED, null, null, null, null, false, true, false, null, null) {
          Value = true
        };
        uiEnable_?.establishProperties();
        uiPin_?.establishProperties();
        uiToggle_?.establishProperties();
      }
      catch (Exception e) {
        onException?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Establish properties.", e);
      }
    }
    public void establishActions() {
      onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Establish actions.");
      uiEnable_?.establishActions();
      uiPin_?.establishActions();
      uiToggle_?.establishActions();
    }
    public void establishEvents() {
      try {
        onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Establish events.");
        uiEnable_?.establishEvents();
        uiPin_?.establishEvents();
        // Enable and PIN events are always registered; the toggle's events are only registered
        // when the settings enable events.
        if (!settings_.hasEvents) {
          return;
        }
        uiToggle_?.establishEvents();
      }
      catch (Exception e) {
        onException?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Establish events.", e);
      }
    }
    public void handleInitialization() {
      try {
        onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Handle Initialize.");
        // Polling starts here rather than in Link, once the entity model has finished
        // initialization.
        owner_.startPolling();
      }
      catch (Exception e) {
        onException?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Handle Initialize.", e);
      }
    }
    /// <summary>
    /// Enabled gives the full control page, an empty icon and the toggle's current feedback.
    /// Disabled gives an empty page, the off icon and the literal "Disabled" in both feedback
    /// fields. The four writes share one batched update.
    /// </summary>
    public void enableDisableUI(bool state) {
      onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Enable/Disable UI.");
      string ui = state ? uiHeader() : uiClosed();
      string icon = state ? string.Empty : CPLLCSDKConstantsRequired.PROPERTY_VALUE_OFF;
      string fb = state ? uiToggle_.getFB() : "Disabled";
      using (owner_.Base.PropertyChangeTracker.StartBatchedUpdate(false)) {
        (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_UI] as SOLNOTECProperty<string>).Value = ui;
        (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_ICON] as SOLNOTECProperty<string>).Value = icon;
        (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_BUTTON_FEEDBACK] as SOLNOTECProperty<string>).Value = fb;
        (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_FEEDBACK_BUTTON] as SOLNOTECProperty<string>).Value = fb;
      }

      onConsole?.Invoke("SDKDevice".Secure() + ": " + " UI: " + ui + ": End.");
    }

    private string uiHeader() {
      onConsole?.Invoke(string.Format("{0}: {1} UI: {2}, {3}, {4}, {5}, {6}.", "CPLLCSDKDevice".Secure(), Device.Name,
        settings_.hasHome, settings_.hasRoom, settings_.hasClick, settings_.hasTileOnly, settings_.hasPin));
      // If an extension is null its createUI call yields null, and C# string concatenation treats
      // that as an empty string, so the page is still built without that section.
      return CPLLCSDKUIX.uiHeader(settings_.hasHome, settings_.hasRoom, settings_.hasClick, settings_.hasTileOnly, settings_.hasPin) +
        CPLLCSDKUIX.uiPageBegin("pian_rel_control_page", true) +
        uiPin_?.createUI(15) + 
        CPLLCSDKUIX.uiControlGroupBegin("Open/<span style='color:red'>Close</span>", 12) + 
        uiToggle_?.createUI(15) + 
        CPLLCSDKUIX.uiControlGroupEnd(12) + 
        CPLLCSDKUIX.uiPageEnd() +
        CPLLCSDKUIX.uiFooter(string.Empty);
    }

    private string uiClosed() {
      onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " UI: Closed.");
      // The closed page passes only the home and room flags to the header and has no controls
      // between page begin and end.
      return CPLLCSDKUIX.uiHeader(settings_.hasHome, settings_.hasRoom) +
        CPLLCSDKUIX.uiPageBegin("pian_rel_control_page", true) +
        CPLLCSDKUIX.uiPageEnd() +
        CPLLCSDKUIX.uiFooter(string.Empty);
    }

    /// <summary>
    /// Pushes the device's on state into the toggle first, so the following updateUI refreshes from
    /// the new value.
    /// </summary>
    public void update() {
      try {
        onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Update = " + Device.isOn.ToString() + ".");
        uiToggle_?.setValue(Device.isOn);
        updateUI();
      }
      catch (Exception e) {
        onException?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " Update failed.", e);
      }
    }

    /// <summary>
    /// This is called after the configuration has been restored. We only need to initialize the UI once as the
    /// configuration restore is actually writing the properties prior to getting to this point.
    /// </summary>
    public void updateUIInitialize() {
      onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " UI: icon = " + settings_.iconClose + "/" + settings_.uiClose);
      onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " UI: icon = " + settings_.iconOpen + "/" + settings_.uiOpen);
      // The cover type and each extension's initial UI are written in one batch; setting
      // isInitialized afterwards makes updateUI skip this step while the flag stays set.
      using (owner_.Base.PropertyChangeTracker.StartBatchedUpdate(false)) {
        (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_COVER_TYPE] as SOLNOTECProperty<string>).Value = settings_.coverType;
        uiEnable_?.initializeUI();
        uiPin_?.initializeUI();
        uiToggle_?.initializeUI();
      }
      owner_.isInitialized = true;
    }
    public void updateUI() {
      try {
        onConsole?.Invoke(string.Format("{0}: {1}: Update UI. has error = {2}, initializing = {3}, licensed = {4}, enabled = {5}, is on = {6}.",
          "CPLLCSDKDevice".Secure(), Device.Name, owner_.Base._hasError, owner_.initializing, owner_.isLicensed, owner_.isEnabled, Device.isOn));
        // Nothing is painted while the base reports an error, the owner is still initializing, or
        // the device is unlicensed; for example, after licenseStateChanged(false) every updateUI
        // call returns here.
        if (owner_.Base._hasError || owner_.initializing || !owner_.isLicensed) {
          return;
        }
        // Lazy first-time initialization covers the case where updateUI runs before Link has
        // called updateUIInitialize.
        if (!owner_.isInitialized) {
          updateUIInitialize();
        }

        onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " UI: Close feedback = " + settings_.uiCloseFeedback + "/" + settings_.uiOpenFeedback);
        using (owner_.Base.PropertyChangeTracker.StartBatchedUpdate(false)) {
          uiPin_?.updateUI(true, true);
          uiToggle_?.updateUI(true, true);
        }
      }
      catch (Exception e) {
        onException?.Invoke("SDKDevice".Secure() + ": " + Device.Name + " Update UI failed.", e);
      }
    }
    void onEnableValueChanged(bool b) {
      onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": Enable/Disable value changed, " + b + ".");
      enableDisableUI(b);
    }

    /**
     * @fn void onPinLocked()
     * @brief A simple PIN locked event back from UI PIN extension to update the UI
     */
    void onPinLocked() {
      onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": onPinLocked book me ;).");
      // The flag is refreshed from the PIN extension because the header layout depends on it. When
      // neither close nor open is configured, locking forces the toggle value to true and
      // unlocking forces it to false.
      settings_.hasPin = uiPin_.hasPinCode;
      if (!settings_.hasClose && !settings_.hasOpen) {
        uiToggle_.Value = true;
      }
      uiToggle_?.resetUi();
    }

    /**
     * @fn void onPinUnLocked()
     * @brief A simple PIN unlocked event back from UI PIN extension to update the UI
     */
    void onPinUnLocked() {
      onConsole?.Invoke("SDKDevice".Secure() + ": " + Device.Name + ": onPinUnLocked.");
      (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_FEEDBACK_BUTTON] as SOLNOTECProperty<string>).Value = uiToggle_.getLabel();
      settings_.hasPin = uiPin_.hasPinCode;
      if (!settings_.hasClose && !settings_.hasOpen) {
        uiToggle_.Value = false;
      }
      uiToggle_.resetUi();
    }

    /**
     * @fn void onToggleButtonPressed()
     * @brief Touch/button pressed extend the pin validity unlock
     */
    void onToggleButtonPressed() {
      // Each toggle press extends the PIN unlock timer, so an active user stays unlocked.
      uiPin_?.timerExtend();
    }


    /**
     * @fn void onToggleStateChanged(string state, string fb)
     * @brief State change update to the field
     * @param state State name to display to do action
     * @param fb Feedback value
     */
    void onToggleStateChanged(string state, string fb) {
      onConsole?.Invoke(string.Format("{0}: {1}: Toggle state changed, device is {2}.", "CPLLCSDKDevice".Secure(), Device.Name, settings_.isDevice));
      // The control button gets the action name, and both feedback properties get the same
      // feedback text, in one batched update.
      using (owner_.Base.PropertyChangeTracker.StartBatchedUpdate(false)) {
        (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_BUTTON] as SOLNOTECProperty<string>).Value = state;
        (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_BUTTON_FEEDBACK] as SOLNOTECProperty<string>).Value = fb;
        (owner_.Properties[CPLLCSDKConstantsRequired.PROPERTY_NAME_FEEDBACK_BUTTON] as SOLNOTECProperty<string>).Value = fb;
      }
    }

    /**
     * @fn void onToggleValueChanged(bool b)
     * @brief The device value has changed
     * @param b The value
     */
    void onToggleValueChanged(bool b) {
      onConsole?.Invoke(string.Format("{0}: {1}: Toggle value changed {2}, device is {3}.", "CPLLCSDKDevice".Secure(), Device.Name, b, settings_.isDevice));
      // The toggle only drives the hardware when the settings mark this as a device. True calls
      // setClose and false calls setOpen, so a toggle value of true closes the relay.
      if (!settings_.isDevice) {
        return;
      }
      if (b) {
        Device.setClose();
      }
      else {
        Device.setOpen();
      }
    }
  }
}
