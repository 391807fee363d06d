/*
 * Combines the states of a list of signals into one Active output using And, Or or Xor, and
 * publishes that output as owner properties, paired true/false events and callbacks. The
 * constructor builds the screen, PIN, prompts and signal-list components, plus enable/disable when
 * settings ask for it. The owner drives a setup sequence through the public methods: attributes,
 * properties, actions and events are established, then Link wires the component callbacks and
 * pushes the first UI. A signal change flows from the signal list through
 * signalStateChangedCallback into triggerFinalSignal, which recomputes Active and refreshes icon,
 * status and feedback. An optional saved-state replay and the enable/disable markup builders
 * complete the UI.
 */
using SOLNOTEC.SDK.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
    public partial class CPLLCSDKDeviceLogic : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Console output is gated on the owner's testing flag, and a missing owner counts as
        /// testing. Link hands the raw _onConsole to the components, so they get the delegate
        /// whatever the flag says.
        /// </summary>
        public Action<String> onConsole { get { return (_owner?.isTesting ?? true) ? _onConsole : null; } set { _onConsole = value; } } private Action<String> _onConsole;
        public Action<String, Exception> onException;
        public Action addAttributes;
        public Action<Boolean> onOutputChanged;
        public Action<Int32, Boolean> onSignalChanged;
        public SOLNOTECLogicType Logic { get; private set; } = SOLNOTECLogicType.Or;
        public Boolean Active { get; private set; } = false;
        internal SOLNOTECBaseDevice _baseDevice { get; set; }
        internal ICPLLCOwner _owner { get; set; }
        internal CPLLCSDKDeviceSettings _settingsSDKDevice { get; set; }
        private CPLLCSDKExtensionUIScreen screenUI { get; set; } = null;
        private CPLLCSDKExtensionUIEnableDisable enableUI { get; set; } = null;
        private CPLLCSDKExtensionUIPinCode pinUI { get; set; } = null;
        private CPLLCSDKExtensionUIPrompts promptsUI { get; set; } = null;
        private CPLLCSDKExtensionUISignalList signalListUI { get; set; } = null;
        private String _uiIconOpen { get; set; } = String.Empty;
        private String _uiIconClose { get; set; } = String.Empty;
        private Boolean isRestored { get; set; } = false;
        private SOLNOTECTimer savestateTimer { get; set; } = null;

        /// <summary>
        /// number goes only to the signal list and defaults to its cMaximum.
        /// </summary>
        public CPLLCSDKDeviceLogic(ICPLLCOwner owner, SOLNOTECBaseDevice device, SOLNOTECLogicType logic, Int32 number = CPLLCSDKExtensionUISignalList.cMaximum)
        {
            try
            {
                _baseDevice = device;
                _owner = owner;

                _settingsSDKDevice = owner.Settings;
                Logic = logic;

                // enableUI stays null unless the settings ask for enable/disable. Every later use
                // is null-conditional, or falls back to showing the device.
                if (_settingsSDKDevice.hasEnableDisable)
                {
                    enableUI = new CPLLCSDKExtensionUIEnableDisable(_owner, _nameEnableProperty, 0);
                }

                screenUI = new CPLLCSDKExtensionUIScreen(_owner, _baseDevice, _settingsSDKDevice, 10);
                pinUI = new CPLLCSDKExtensionUIPinCode(_owner, _baseDevice, _settingsSDKDevice, 20);
                promptsUI = new CPLLCSDKExtensionUIPrompts(_owner, _baseDevice, _settingsSDKDevice, 30, false);
                signalListUI = new CPLLCSDKExtensionUISignalList(_owner, _settingsSDKDevice.coverType, 100, number);
            }
            catch (Exception ex)
            {
                onException?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic failed!", ex);
            }
        }

        /// <summary>
        /// Each member is null-checked because the timer exists only after a saved-state restore,
        /// and a failed constructor can leave components unset.
        /// </summary>
        public void Dispose()
        {
            savestateTimer?.Dispose();
            enableUI?.Dispose();
            screenUI?.Dispose();
            pinUI?.Dispose();
            promptsUI?.Dispose();
            signalListUI?.Dispose();
        }

        /// <summary>
        /// Link adds the current onException to each component with +=, so onException must be set
        /// before Link is called. Calling Link again adds every handler a second time.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> Link() " + nameof(_owner.isTesting) + "=" + _settingsSDKDevice.isTesting);
                if (enableUI != null)
                {
                    enableUI.onConsole = _onConsole;
                    enableUI.onException += onException;
                    enableUI.onValueChanged += enableDisableCallback;
                }
                else
                    // if we do not have an EnableDisable, display the device by default
                    enableDisableUI(true);

                screenUI.onConsole = _onConsole;
                screenUI.onException += onException;

                promptsUI.onConsole = _onConsole;
                promptsUI.onException += onException;

                pinUI.onConsole = _onConsole;
                pinUI.onException += onException;
                pinUI.Link(_settingsSDKDevice.isTesting);
                pinUI.onPinLocked += pinLockedCallback;
                pinUI.onPinUnLocked += pinUnLockedCallback;

                signalListUI.onConsole = _onConsole;
                signalListUI.onException += onException;
                signalListUI.Link(_settingsSDKDevice.isTesting);
                // Unlike the += subscriptions above, this assignment replaces any earlier
                // signal-state handler.
                signalListUI.onStateChanged = signalStateChangedCallback;

                // Initialization runs first so that updateUI finds isInitialized set and only
                // refreshes the PIN component.
                updateUIInitialize();
                updateUI();
            }
            catch (Exception ex)
            {
                onException?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.Link() failed!", ex);
            }
        }

        public void licenseStateChanged(Boolean state)
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> licenseStateChanged(" + state + ")");

            ((SOLNOTECProperty<Boolean>)_owner.Properties[_nameInitializedProperty]).Value = state;// on license change, re-run the Device>> initialized logic
        }

        /// <summary>
        /// Attribute registration is bracketed by beginExtension and endExtension. func is applied
        /// only at endExtension, after the subclass hook addAttributes has added its items.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(_className + " -" + _baseDevice.Name + " Device>> " + nameof(establishAttributes) + "(function) " + nameof(_settingsSDKDevice.isTesting) + "=" + _owner.isTesting + " " + nameof(_settingsSDKDevice.hasUi) + "=" + _settingsSDKDevice.hasUi);

                _owner.beginExtension(true);

                screenUI.establishAttributes();
                pinUI.establishAttributes();
                promptsUI.establishAttributes();

                // The defaults come from the settings icons. RetrieveAttributes falls back to the
                // same values when the user leaves the field empty.
                _owner.nd.addString(_nameOpenIconProperty, "", "Optional:(default)=\"user-\" + Logic the user can override it to any NOUN property list " + Logic, _settingsSDKDevice.iconOpen, false, false);
                _owner.nd.addString(_nameCloseIconProperty, "", "Optional:(default)=\"-user\" + Logic the user can override it to any NOUN property list " + Logic, _settingsSDKDevice.iconClose, false, false);

                signalListUI.establishAttributes();

                enableUI?.establishAttributes();

                // Code to establish any subclass attributes
                addAttributes?.Invoke();
                _owner.endExtension(func);
            }
            catch (Exception ex)
            {
                onException?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.establishAttributes() failed!", ex);
            }
        }

        /// <summary>
        /// The order matters: the icons must be read before triggerFinalSignal, because
        /// updateActiveUI publishes _uiIconOpen or _uiIconClose.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.RetrieveAttributes()");

            pinUI?.retrieveAttributes();
            // With no PIN component this comparison yields false, not null.
            _settingsSDKDevice.hasPin = pinUI?.hasPinCode == true;
            screenUI?.retrieveAttributes();
            promptsUI?.retrieveAttributes();

            _uiIconOpen = _owner.nd.getString(_nameOpenIconProperty);
            _uiIconClose = _owner.nd.getString(_nameCloseIconProperty);
            if (String.IsNullOrEmpty(_uiIconOpen)) _uiIconOpen = _settingsSDKDevice.iconOpen;
            if (String.IsNullOrEmpty(_uiIconClose)) _uiIconClose = _settingsSDKDevice.iconClose;

            signalListUI.retrieveAttributes();

            // Recomputes Active from the retrieved signals without firing events or
            // onOutputChanged. The icon and status properties are still refreshed.
            triggerFinalSignal(false);

            enableUI?.retrieveAttributes();

            // Applied last, so the enable state decides the UI markup and hide flag after the
            // signal state has been shown.
            if (enableUI != null) enableDisableUI(enableUI.State);
            else enableDisableUI(true); // if we do not have an EnableDisable, display the device by default
        }

        /// <summary>
        /// Creates the Initialized flag, which starts true, and six string properties. The UI,
        /// icon, status, feedback, title and hide writes elsewhere all cast to these entries, so
        /// this must run before them.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.establishProperties()");

                _owner.Base.establishPropertiesUI();
                _owner.Base.establishPropertiesMain();

                _owner.Properties[_nameInitializedProperty] = new SOLNOTECProperty<Boolean>(_owner, _nameInitializedProperty, null, null, null, null, false, true, false, null, null) { Value = true };
                foreach (String name in new[] { _nameUIProperty, _nameIconProperty, _nameStatusProperty, _nameFeedbackProperty, _nameTitleProperty, _nameHideProperty })
                    _owner.Properties[name] = new SOLNOTECProperty<String>(_owner, name, null, null, null, null, false, true, false, null, null);

                enableUI?.establishProperties();

                pinUI?.establishProperties();

                signalListUI?.establishProperties();
            }
            catch (Exception ex)
            {
                onException?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.establishProperties()", ex);
            }
        }

        public void establishActions()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.?establishActions()");

            enableUI?.establishActions();
            pinUI?.establishActions();
            signalListUI?.establishActions();

            // The handler only logs, so the show-screen action has no further effect here.
            SOLNOTECAction.UI(_owner, _nameSetShowScreenAction).onExecuted += screenActionCallback;
        }

        public void setSignal(Int32 index, Boolean state)
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(setSignal) + "(" + index + "," + state + ")");

            // Out-of-range indexes are ignored without an error. For example, with three signals,
            // index 3 or -1 returns at once.
            if (index < 0 || index >= signalListUI.Signals.Count) return;
            if (state)
                signalListUI.Signals[index].raise();
            else 
                signalListUI.Signals[index].lower();
        }

        public void establishEvents()
        {
            try
            {
                onConsole?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.establishEvents()");

                enableUI?.establishEvents();

                pinUI?.establishEvents();

                // Removing before re-adding means a repeated establishEvents replaces the
                // true/false events rather than keeping stale ones.
                SOLNOTECEvent.Remove(_owner, _NameEventTrueEvent);
                SOLNOTECEvent.Remove(_owner, _NameEventFalseEvent);
                _owner.Events[_NameEventTrueEvent] = new SOLNOTECEvent(_owner, _NameEventTrueEvent, "To sense change in device Signals{true}, In Device Proxy, connect a logic change (change:13) to an event start (fb:XX)", true);
                _owner.Events[_NameEventFalseEvent] = new SOLNOTECEvent(_owner, _NameEventFalseEvent, "To sense change in device Signals{false}, In Device Proxy, connect a logic change (change:13) to an event start (fb:XX)", true);
            }
            catch (Exception ex)
            {
                onException?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.establishEvents()", ex);
            }
        }

        private void triggerFinalEvents()
        {
            // Only one of the pair fires, chosen by the current Active. For example, Active false
            // triggers the false event.
            String eventName = Active == true ? _NameEventTrueEvent : _NameEventFalseEvent;
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + "CPLLCSDKDeviceLogic.triggerFinalEvents() Event - " + eventName);
            // Before establishEvents has created the events, this lookup fails and nothing fires.
            if (_owner.Events.ContainsKey(eventName))
                _owner.Events[eventName].Trigger();
        }

        private void triggerFinalSignal(Boolean trigger)
        {
            // Only the signals in Used take part. An empty list leaves newActive false whatever
            // the Logic.
            List<Boolean> internalStates = signalListUI.Used.Select(x => x.State).ToList();
            Boolean newActive = false;
            if (internalStates.Count > 0)
                switch (Logic)
                {
                    case SOLNOTECLogicType.And:
                        newActive = internalStates.All(x => x == true);
                        break;
                    case SOLNOTECLogicType.Or:
                        newActive = internalStates.Any(x => x == true);
                        break;
                    case SOLNOTECLogicType.Xor:
                        newActive = internalStates.Count(x => x == true) % 2 == 1;
                        break;
                }
            // The change test uses the old Active, so it must come before the assignment.
            Boolean foundChanged = (newActive != Active);
            Active = newActive;
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + "CPLLCSDKDeviceLogic.triggerFinalSignal() Logic=" + Logic + ",Count=" + internalStates.Count + ",Active=" + Active + ",Changed=" + foundChanged +",trigger=" + trigger);
            updateActiveUI();
            // The UI always reflects the new value. Events and onOutputChanged fire only when the
            // value changed and the caller asked for triggering, which RetrieveAttributes does
            // not.
            if (foundChanged && trigger)
            {
                triggerFinalEvents();
                onOutputChanged?.Invoke(Active);
            }
        }

        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.handleInitialization()");

                updateActiveUI();

                // Runs after the active UI is published, so a saved-state replay fires the event
                // matching what the UI already shows.
                restoreSavestate();
            }
            catch (Exception ex)
            {
                onException?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.handleInitialization()", ex);
            }
        }

        private void restoreSavestate()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(restoreSavestate) + "(function) " + nameof(_settingsSDKDevice.useSaveState) + "=" + _settingsSDKDevice.useSaveState + " " + nameof(isRestored) + "=" + isRestored);
            // isRestored is set before the timer is created, so the replay is scheduled at most
            // once per instance even if initialization repeats.
            if (!_settingsSDKDevice.useSaveState || isRestored) return;

            isRestored = true;
            savestateTimer = new SOLNOTECTimer(savestateCallback, 5, false);
        }

        private void savestateCallback()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(savestateCallback) + "(function) " + nameof(_owner.isLicensed) + "=" + _owner.isLicensed + " " + nameof(_owner.isEnabled) + "=" + _owner.isEnabled);

            // An unlicensed or disabled owner skips the replay entirely, and it is not retried
            // because isRestored is already true.
            if (!_owner.isLicensed || !_owner.isEnabled) return;

            // triggerFinalEvents is called directly, not through triggerFinalSignal, so the
            // current state's event fires even though nothing changed. onOutputChanged is not
            // invoked.
            triggerFinalEvents();
        }

        private void updateActiveUI()
        {
            // Icon and status follow Active. True publishes _uiIconOpen and _valueActiveState;
            // false publishes _uiIconClose and _valueInactiveState.
            String icon = Active == true ? _uiIconOpen : _uiIconClose;
            String activeState = Active == true ? _valueActiveState : _valueInactiveState;
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.updateActiveUI() icon=" + icon + " state=" + activeState);
            // The four writes share one batched update, so listeners see icon, feedback, status
            // and title change together.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<String>)_owner.Properties[_nameIconProperty]).Value = icon;
                ((SOLNOTECProperty<String>)_owner.Properties[_nameFeedbackProperty]).Value = activeState;
                ((SOLNOTECProperty<String>)_owner.Properties[_nameStatusProperty]).Value = activeState;
                ((SOLNOTECProperty<String>)_owner.Properties[_nameTitleProperty]).Value = _settingsSDKDevice.uiTitle;
            }
        }

        public void update()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.update()");
            updateUI();
        }

        /// <summary>
        /// Sets isInitialized at the end, which stops updateUI from repeating this work.
        /// updateActiveUI runs after the batch closes and opens its own batch.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(updateUIInitialize) + "(function) " + nameof(_settingsSDKDevice.uiTitle) + " = " + _settingsSDKDevice.uiTitle);

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<String>)_owner.Properties[_nameTitleProperty]).Value = _settingsSDKDevice.uiTitle;

                enableUI?.initializeUI();
                pinUI?.initializeUI();
                signalListUI?.initializeUI();
            }

            updateActiveUI();

            _owner.isInitialized = true;
        }

        public void updateUI()
        {
            try
            {
                onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(updateUI) + "(function) " + nameof(_owner.Base._hasError) + "=" + _owner.Base._hasError + " " + nameof(_owner.initializing) + "=" + _owner.initializing + " " + nameof(_owner.isLicensed) + "=" + _owner.isLicensed + " " + nameof(_owner.isEnabled) + "=" + _owner.isEnabled);

                // Errors, an initialization in progress or a missing license suppress all UI work.
                // isEnabled is logged but not tested.
                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) return;

                if (!_owner.isInitialized)
                    updateUIInitialize();

                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    pinUI?.updateUI(true);
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.updateUI() failed!", ex);
            }
        }

        /// <summary>
        /// Called by the enable/disable component. The new state switches between the full markup
        /// and the stripped disabled page.
        /// </summary>
        private void enableDisableCallback(Boolean state)
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(enableDisableCallback) + "(" + state + ") - full-enable/disable");
            enableDisableUI(state);
        }

        private void pinLockedCallback()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(pinLockedCallback) + "(function)");
            // Keeps the settings PIN flag in step with the PIN component. enableDevice reads that
            // flag the next time it builds the header.
            _settingsSDKDevice.hasPin = pinUI.hasPinCode;
            updateActiveUI();
        }

        private void pinUnLockedCallback()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(pinUnLockedCallback) + "(function)");
            _settingsSDKDevice.hasPin = pinUI.hasPinCode;
            updateActiveUI();
        }

        private void signalStateChangedCallback(Int32 index, Boolean state)
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(signalStateChangedCallback) + "(" + index + "," + state + ")");
            // Any signal change extends the PIN component's timer before the change is processed.
            pinUI?.timerExtend();
            // Subscribers see the single signal change before the combined output is recomputed
            // and any output event fires.
            onSignalChanged?.Invoke(index, state);
            triggerFinalSignal(true);
        }

        private void screenActionCallback(String id, IDictionary<String, DriverEntityValue> args)
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> action " + nameof(screenActionCallback) + "(" + nameof(_settingsSDKDevice.hasClick) + "=" + _settingsSDKDevice.hasClick + ")");
        }

        /// <summary>
        /// Enabling clears hide, feedback and status, then updateActiveUI rewrites feedback and
        /// status with the active state. Disabling sets hide to "true" and feedback and status to
        /// "false", and leaves the active icon untouched.
        /// </summary>
        public void enableDisableUI(Boolean state)
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>>" + nameof(enableDisableUI) + "(" + state + ")");
            // The markup is built before the batch opens, so its console output comes before the
            // property writes.
            String enableDisable = state == true ? enableDevice() : disableDevice();
            String hideDevice = state == true ? String.Empty : "true";
            String showDevice = state == true ? String.Empty : "false";
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<String>)_owner.Properties[_nameUIProperty]).Value = enableDisable;
                ((SOLNOTECProperty<String>)_owner.Properties[_nameHideProperty]).Value = hideDevice;
                ((SOLNOTECProperty<String>)_owner.Properties[_nameFeedbackProperty]).Value = showDevice;
                ((SOLNOTECProperty<String>)_owner.Properties[_nameStatusProperty]).Value = showDevice;
            }
            if (state)
                updateActiveUI();
        }

        private String enableDevice()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic>>" + nameof(enableDevice) + "(enable NONCLASSPROP)" + " " + nameof(_settingsSDKDevice.hasHome) + "=" + _settingsSDKDevice.hasHome + " " + nameof(_settingsSDKDevice.hasRoom) + "=" + _settingsSDKDevice.hasRoom + " " + nameof(_settingsSDKDevice.hasClick) + "=" + _settingsSDKDevice.hasClick + " " + nameof(_settingsSDKDevice.hasTileOnly) + "=" + _settingsSDKDevice.hasTileOnly + " " + nameof(_settingsSDKDevice.hasPin) + "=" + _settingsSDKDevice.hasPin);
            // Tile-only also forces the click flag on in the header. For example, hasClick false
            // with hasTileOnly true passes true for click.
            Boolean tileOnly = _settingsSDKDevice.hasTileOnly;
            return CPLLCSDKUIX.uiHeader(_settingsSDKDevice.hasHome, _settingsSDKDevice.hasRoom, _settingsSDKDevice.hasClick | tileOnly, tileOnly, _settingsSDKDevice.hasPin)
                + CPLLCSDKUIX.uiPageBegin(_resourceHomePage, true)
                + pinUI?.createUI(15)
                + createUIControls()
                + CPLLCSDKUIX.uiPageEnd()
                + CPLLCSDKUIX.uiFooter(String.Empty);
        }

        private String createUIControls()
        {
            // A missing signal list counts as zero signals, which yields no controls.
            Int32 count = (signalListUI?.Count).GetValueOrDefault(0);
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " CPLLCSDKDeviceLogic.createUIControls() count=" + count);
            // A single signal is emitted on its own. Two or more are wrapped in a control group,
            // and createUI gets a different argument inside it.
            if (count == 1)
                return signalListUI.createUI(12);
            else if (count > 1)
                return CPLLCSDKUIX.uiControlGroupBegin(_resourceSignalGroupVisible, 12) + signalListUI.createUI(15) + CPLLCSDKUIX.uiControlGroupEnd(12);
            return String.Empty;
        }

        /// <summary>
        /// The disabled page keeps only the home and room header flags, with an empty page and no
        /// PIN or signal controls.
        /// </summary>
        private String disableDevice()
        {
            onConsole?.Invoke(_className + " - " + _baseDevice.Name + " Device>> " + nameof(disableDevice) + "(disable NONCLASSPROP)");
            return CPLLCSDKUIX.uiHeader(_settingsSDKDevice.hasHome, _settingsSDKDevice.hasRoom)
                + CPLLCSDKUIX.uiPageBegin(_resourceHomePage, true)
                + CPLLCSDKUIX.uiPageEnd()
                + CPLLCSDKUIX.uiFooter(String.Empty);
        }
    }
}
