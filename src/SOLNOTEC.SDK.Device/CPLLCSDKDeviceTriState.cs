/*
 * Adapts a tri-state cover device to the Crestron entity model by combining enable/disable,
 * screen, pin-code and tri-state UI extensions around one owner entity. The constructor builds the
 * extensions, Link subscribes to their events, and the establish methods register attributes,
 * properties, actions and events on the owner, with the extensions called in a set order. User
 * input travels from the tri-state extension's events to open, close, stop and tilt calls on the
 * device. Device changes come back through update and updateUI into owner properties. The owner's
 * Properties dictionary is shared state: establishProperties must create its entries before any
 * handler casts them and writes to them.
 */
using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device {
    public class CPLLCSDKDeviceTriState :
        ICPLLCDevice,
        ICPLLCDeviceExtension,
        IDisposable {
        /// <summary>
        /// Takes the settings from the owner, then builds close, open and stop buttons from them
        /// and hands all three to the tri-state extension. The enable/disable extension is created
        /// only when settings.hasEnableDisable is set, so extEnableDisable stays null otherwise,
        /// and every later use of it is null-guarded. Exceptions are caught and reported through
        /// onException instead of being thrown to the caller.
        /// </summary>
        public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECTriStateDevice device) {
            try {
                edTriState = device;
                ownerEntity = owner;
                settings = owner.Settings;

                var bc = SOLNOTEC.SDK.Extension.CPLLCSDKUIX.closeButton(settings);
                var bo = SOLNOTEC.SDK.Extension.CPLLCSDKUIX.openButton(settings);
                var bs = SOLNOTEC.SDK.Extension.CPLLCSDKUIX.stopButton(edTriState, settings);
                if (settings.hasEnableDisable) {
                    extEnableDisable = new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIEnableDisable(
                        ownerEntity,
                        _name,
                        0
                    );
                }
                extScreen = new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIScreen(
                    ownerEntity,
                    edTriState,
                    settings,
                    10
                );
                extPinCode = new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIPinCode(
                    ownerEntity,
                    edTriState,
                    settings,
                    20
                );
                extTriState = new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUITriState(
                    ownerEntity,
                    edTriState,
                    settings,
                    100,
                    bc,
                    bo,
                    bs
                );
            } catch (Exception ex) {
                if (onException != null) { onException($"{_name} - CPLLCSDKDeviceTriState(Exception)", ex); }
            }
        }

        private const string Hdr = "CPLLCSDKDeviceTriState";
        private string _name => edTriState.Name;

        private Action<string> _onConsole;
        public Action<string> onConsole {
            // Logging passes through only while the owner is in testing mode. When there is no
            // owner the null-coalescing default of true lets logging pass. For example, with
            // isTesting false the getter returns null and every "if (onConsole != null)" guard
            // skips its message.
            get { return (ownerEntity?.isTesting ?? true) ? _onConsole : null; }
            set { _onConsole = value; }
        }
        public Action<string, Exception> onException;
        public Action addAttributes;
        internal SOLNOTEC.BaseClass.SOLNOTECTriStateDevice edTriState { get; set; }
        internal ICPLLCOwner ownerEntity { get; set; }
        internal CPLLCSDKDeviceSettings settings { get; set; }
        private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIScreen extScreen;
        private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIEnableDisable extEnableDisable;
        private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIPinCode extPinCode;
        private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUITriState extTriState;
        public void Dispose() {
            // Releases the extensions built in the constructor. The null-conditional calls cover
            // extEnableDisable, which is never created when the settings have no enable/disable
            // option.
            if (onConsole != null) { onConsole($"{_name} - Dispose()"); }
            extEnableDisable?.Dispose();
            extScreen?.Dispose();
            extPinCode?.Dispose();
            extTriState?.Dispose();
        }

        private bool isLinked = false;
        private long asWillCat = 0;
        private SOLNOTEC.Support.SOLNOTECTimer wcTimer;
        public void Link() {
            try {
                if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - Link - Initialize (isTesting={settings.isTesting}, isOn={edTriState.isOn})"); }
                // With an enable/disable extension, its value changes decide whether the UI is
                // enabled. Without one, the enabled UI is rendered once, right here.
                if (extEnableDisable != null) {
                    extEnableDisable.onConsole = _onConsole;
                    extEnableDisable.onException += onException;
                    extEnableDisable.onValueChanged += wssEnableDisable_onValueChanged;
                } else {
                    enableDisableUI(true);
                }
                extScreen.onConsole = _onConsole;
                extScreen.onException += onException;

                extPinCode.onConsole = _onConsole;
                extPinCode.onException += onException;
                // The pin extension is linked before the tri-state extension. This means lock
                // state exists before the tri-state UI starts taking presses.
                extPinCode.Link(settings.isTesting);
                extPinCode.onPinLocked += wssPinCode_Locked;
                extPinCode.onPinUnLocked += wssPinCode_UnLocked;

                extTriState.onConsole = _onConsole;
                extTriState.onException += onException;
                // Both overloads of wssRensaNo_Open are subscribed, and the compiler picks one by
                // each event's delegate type. The parameterless one only extends the pin timer.
                // The bool one drives the device open or closed.
                extTriState.onButtonPressed += wssRensaNo_Open;
                extTriState.onStopPressed += wssRensaNo_Stop;
                extTriState.onStateChanged += wssRensaNo_StateChanged;
                extTriState.onValueChanged += wssRensaNo_Open;
                extTriState.onTiltPressed += wssRensaNo_Tilt;
                extTriState.Link(settings.isTesting);
                // Pushes the device's current on/off value into the tri-state extension so the
                // first feedback matches the device.
                extTriState.setValue(edTriState.isOn);
            } catch (Exception ex) {
                if (onException != null) { onException($"{_name} - Link(Exception)", ex); }
            }
        }

        /// <summary>
        /// Writes through a cast of the stored property. This relies on establishProperties having
        /// put a SOLNOTECProperty&lt;bool&gt; under prop_License_Valid first.
        /// </summary>
        public void licenseStateChanged(bool state) {
            if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - licenseStateChanged - state={state}"); }
            ((SOLNOTECProperty<bool>)ownerEntity.Properties[SDKExtensionProperties.prop_License_Valid]).Value = state;
        }
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func) {
            try {
                if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - establishAttributes - (isTesting={ownerEntity.isTesting})"); }
                // Extension attributes are registered between beginExtension and endExtension, and
                // endExtension receives func. Any attributes the caller adds through addAttributes
                // land after the four extensions, inside the same bracket.
                ownerEntity.beginExtension(true, false);
                extEnableDisable?.establishAttributes();
                extScreen?.establishAttributes();
                extPinCode?.establishAttributes();
                extTriState?.establishAttributes();
                addAttributes?.Invoke();
                ownerEntity.endExtension(func);
            } catch (Exception ex) {
                if (onException != null) { onException($"{_name} - establishAttributes(Exception)", ex); }
            }
        }
        public void establishProperties() {
            try {
                ownerEntity.Base.establishPropertiesUI();
                ownerEntity.Base.establishPropertiesMain();
                // The license property starts as true. licenseStateChanged overwrites it later.
                ownerEntity.Properties[SDKExtensionProperties.prop_License_Valid] = new SOLNOTECProperty<bool>(
                    owner: ownerEntity,
                    name: SDKExtensionProperties.prop_License_Valid
                ) {
                    Value = true
                };
                // Creates the six string properties that enableDisableUI, the pin handlers and
                // wssRensaNo_StateChanged later cast to SOLNOTECProperty<string>. If any entry is
                // missing, those casts fail.
                foreach (string name in new[] { SDKExtensionProperties._prop_UI, SDKExtensionProperties._prop_UI_DISABLED, SDKExtensionProperties._prop_UI_FB, SDKExtensionProperties._prop_FB, SDKExtensionProperties._prop_UI_MOVE, SDKExtensionProperties._prop_UI_CoverValue })
                    ownerEntity.Properties[name] = new SOLNOTECProperty<string>(ownerEntity, name);
                extEnableDisable?.establishProperties();
                extPinCode?.establishProperties();
                // The screen extension registers its actions here, during property setup. It is
                // not called from establishActions.
                extScreen?.establishActions();
                extTriState?.establishProperties();

            } catch (Exception ex) {
                if (onException != null) { onException($"{_name} - establishProperties(Exception)", ex); }
            }
        }

        public void RetrieveAttributes() {
            if (onConsole != null) { onConsole($"{_name} - RetrieveAttributes"); }

            extPinCode?.retrieveAttributes();
            // Copies the pin extension's result into settings.hasPin, falling back to false when
            // there is no pin extension. SOLNOTEC_UI reads this flag when it builds the header.
            settings.hasPin = extPinCode?.hasPinCode ?? false;
            extScreen?.retrieveAttributes();
            extTriState.retrieveAttributes();
            extEnableDisable?.retrieveAttributes();
            if (extEnableDisable != null) {
                // Re-renders the UI from the enable/disable state just retrieved, so a stored
                // disabled state is shown at once.
                enableDisableUI(extEnableDisable.State);
            }
        }

        public void establishActions() {
            if (onConsole != null) { onConsole($"{_name} - establishActions"); }
            // Starts the owner's action section before the extensions add theirs. Only
            // enable/disable, pin and tri-state take part.
            ownerEntity.beginActions(string.Empty);

            extEnableDisable?.establishActions();
            extPinCode?.establishActions();
            extTriState?.establishActions();
        }

        public void establishEvents() {
            if (onConsole != null) { onConsole($"{_name} - establishEvents"); }
            // Starts the owner's event section the same way. The screen extension contributes no
            // events.
            ownerEntity.beginEvents(string.Empty);

            extEnableDisable?.establishEvents();
            extPinCode?.establishEvents();
            extTriState?.establishEvents();
        }

        public void handleInitialization() {
            try {
                if (onConsole != null) { onConsole($"{_name} - handleInitialization"); }
            } catch (Exception ex) {
                if (onException != null) { onException($"{_name} - handleInitialization", ex); }
            }
        }

        public void enableDisableUI(bool state) {
            if (onConsole != null) { onConsole($"{_name} - enableDisableUI"); }
            // true selects the full UI, an empty disabled status and the tri-state feedback. false
            // selects the bare header/page markup, the body-disabled marker and the move-start
            // value used as feedback.
            string ui = (state) ? SOLNOTEC_UI() : SOLNOTEC_UI_disabled();
            string uiStatus = (state) ? string.Empty : SDKExtensionProperties._prop_UI_BODY_DISABLED;
            string uiFB = (state) ? extTriState.getFB() : SDKExtensionProperties._prop_UI_MOVE_START;
            // The four property writes are grouped in one batched update, and the using block ends
            // the batch. Both _prop_UI_FB and _prop_FB receive the same feedback string.
            using (var c = ownerEntity.Base.PropertyChangeTracker.StartBatchedUpdate(false)) {
                ((SOLNOTECProperty<string>)ownerEntity.Properties[SDKExtensionProperties._prop_UI]).Value = ui;
                ((SOLNOTECProperty<string>)ownerEntity.Properties[SDKExtensionProperties._prop_UI_DISABLED]).Value = uiStatus;
                ((SOLNOTECProperty<string>)ownerEntity.Properties[SDKExtensionProperties._prop_UI_FB]).Value = uiFB;
                ((SOLNOTECProperty<string>)ownerEntity.Properties[SDKExtensionProperties._prop_FB]).Value = uiFB;
            }
            if (onConsole != null) { onConsole($"enableDisableUI - Enabled ({ui})"); }
        }
        private string SOLNOTEC_UI() {
            if (onConsole != null) { onConsole($"{_name} - SOLNOTEC_UI"); }
            // Assembles the enabled markup: header flags, a page, the pin controls, and a "Move"
            // control group holding the tri-state controls. A null extension adds nothing, because
            // C# treats a null operand in string concatenation as empty. For example, with
            // extPinCode null the group follows the page start directly.
            return (
                CPLLCSDKUIX.uiHeader(settings.hasHome, settings.hasRoom, settings.hasClick, settings.hasTileOnly, settings.hasPin) +
                CPLLCSDKUIX.uiPageBegin(SDKExtensionProperties._prop_UI_MOVE_START, true) +
                    extPinCode?.createUI(15) +                                                                      // Pin
                CPLLCSDKUIX.uiControlGroupBegin("Move", 12) +                                                              // Move
                    extTriState?.createUI(15) +                                                                     // Triad
                CPLLCSDKUIX.uiControlGroupEnd(12) +                                                                        // Move 
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter()
            );
        }
        private string SOLNOTEC_UI_disabled() {
            if (onConsole != null) { onConsole($"{_name} - SOLNOTEC_UI_disabled"); }
            // The disabled markup passes only the home and room flags to the header and leaves the
            // page empty, so no controls are offered.
            return (
                CPLLCSDKUIX.uiHeader(settings.hasHome, settings.hasRoom) +
                CPLLCSDKUIX.uiPageBegin(SDKExtensionProperties._prop_UI_MOVE_START, true) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter()
            );
        }

        public void update() {
            try {
                if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - update - (isOn={edTriState.isOn})"); }
                // Sends the device's current on/off value to the tri-state extension before the UI
                // refresh, so the refresh draws the new state.
                extTriState?.setValue(edTriState.isOn);
                updateUI();
            } catch (Exception ex) {
                if (onException != null) { onException($"{_name} - update(Exception)", ex); }
            }
        }
        public void updateUIInitialize() {
            if (onConsole != null) {
                onConsole($"{_name} - updateUIInitialize - \r\nFB={settings.iconClose}, UI={settings.uiClose}");
                onConsole($"{_name} - updateUIInitialize - \r\nFB={settings.iconOpen}, UI={settings.uiOpen}");
            }
            using (var b = ownerEntity.Base.PropertyChangeTracker.StartBatchedUpdate(false)) {
                ((SOLNOTECProperty<string>)ownerEntity.Properties[SDKExtensionProperties._prop_UI_CoverValue]).Value = settings.coverType;
                extEnableDisable?.initializeUI();
                extTriState?.initializeUI();
                extPinCode?.initializeUI();
            }
            // Marks the owner initialized, so later updateUI calls skip this step.
            ownerEntity.isInitialized = true;
        }
        public void updateUI() {
            try {
                if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - updateUI - (Error: {ownerEntity.Base._hasError} - initialize: {ownerEntity.initializing}, isLicensed: {ownerEntity.isLicensed}, isEnabled: {ownerEntity.isEnabled}, isOn: {edTriState.isOn})"); }
                // Nothing is pushed while the owner reports an error, is still initializing or is
                // unlicensed. The first call that passes these checks also runs
                // updateUIInitialize.
                if (ownerEntity.Base._hasError || ownerEntity.initializing || !ownerEntity.isLicensed) {
                    return;
                }
                if (!ownerEntity.isInitialized) {
                    updateUIInitialize();
                }
                if (onConsole != null) { onConsole($"{_name} - updateUI - \r\nFB={settings.uiCloseFeedback}, UI={settings.uiOpenFeedback}"); }
                using (var c = ownerEntity.Base.PropertyChangeTracker.StartBatchedUpdate(false)) {
                    // Pin and tri-state refresh together in one batch, the pin extension first.
                    extPinCode?.updateUI(true, true);
                    extTriState?.updateUI(true, true);
                }
            } catch (Exception ex) {
                if (onException != null) { onException($"{_name} - updateUI(Exception)", ex); }
            }
        }
        private void wssEnableDisable_onValueChanged(bool state) {
            if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - extEnableDisable_onValueChanged - state={state}"); }
            enableDisableUI(state);
        }
        private void wssPinCode_Locked() {
            if (onConsole != null) { onConsole($"{_name} - wssPinCode_Locked"); }
            // Refreshes settings.hasPin from the pin extension and resets the tri-state UI so it
            // reflects the locked state.
            settings.hasPin = extPinCode.hasPinCode;
            extTriState?.resetUi();
        }
        private void wssPinCode_UnLocked() {
            if (onConsole != null) { onConsole($"{_name} - wssPinCode_UnLocked"); }
            ((SOLNOTECProperty<string>)ownerEntity.Properties[SDKExtensionProperties._prop_FB]).Value = extTriState.getFB();
            settings.hasPin = extPinCode.hasPinCode;
            extTriState?.resetUi();
        }
        private void wssRensaNo_Open() {
            if (onConsole != null) { onConsole($"{_name} - wssRensaNo_Open"); }
            // A button press or value change only extends the pin extension's timer here. The
            // device is driven from the bool overload.
            extPinCode?.timerExtend();
        }
        private void wssRensaNo_Stop() {
            if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - wssRensaNo_Stop (isDevice={settings.isDevice}, hasStop={edTriState.hasStop})"); }
            // Stop is ignored when the device has no stop. It reaches the device only when
            // settings.isDevice is set.
            if (!edTriState.hasStop) { return; }
            if (settings.isDevice) { edTriState?.setStop(); }
        }
        /// <summary>
        /// The icon goes to the move property. The second argument goes to both feedback
        /// properties, so they always carry the same value, inside one batch.
        /// </summary>
        private void wssRensaNo_StateChanged(string icon, string fb) {
            if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - wssRensaNo_StateChanged - new={icon}, old={fb}, isDevice={settings.isDevice}, cValue={extTriState.Value}"); }
            using (var b = ownerEntity.Base.PropertyChangeTracker.StartBatchedUpdate(false)) {

                ((SOLNOTECProperty<string>)ownerEntity.Properties[SDKExtensionProperties._prop_UI_MOVE]).Value = icon;
                ((SOLNOTECProperty<string>)ownerEntity.Properties[SDKExtensionProperties._prop_UI_FB]).Value = fb;
                ((SOLNOTECProperty<string>)ownerEntity.Properties[SDKExtensionProperties._prop_FB]).Value = fb;

            }
        }
        private void wssRensaNo_Open(bool state) {
            if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - wssRensaNo_Open - {state}, isDevice={settings.isDevice}"); }
            // Acts only when settings.isDevice is set. true calls setClose and false calls
            // setOpen, so a value change of true closes the cover.
            if (!settings.isDevice) { return; }
            if (state) {
                edTriState.setClose();
            } else {
                edTriState.setOpen();
            }
        }
        private void wssRensaNo_Tilt(bool state) {
            if (onConsole != null) { onConsole($"{Hdr} - {edTriState.Name} - wssRensaNo_Tilt - {state}"); }
            // Unlike open, close and stop, tilt has no isDevice check. true calls setTiltOpen and
            // false calls setTiltClose.
            if (state == true) {
                edTriState.setTiltOpen();
            } else {
                edTriState.setTiltClose();
            }
        }
    }
}
