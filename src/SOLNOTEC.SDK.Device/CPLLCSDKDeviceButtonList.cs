/*
 * Combines a button-list extension with screen, pin-code and optional enable/disable extensions
 * into one device object that the owner drives. The constructor builds the parts, and the owner
 * then calls establishAttributes, establishProperties, establishActions and establishEvents to
 * register each part. Link wires the parts' callbacks back into this class, and RetrieveAttributes
 * reads the configured values. handleInitialization publishes the icon and label and schedules a
 * one-time state restore. All parts share Owner.Properties, and the casts on its keys ("ui",
 * "icon", "_label", "Label", "Title", "Process", "IsLicensed") need those entries to exist before
 * any UI update runs.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceButtonList : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Backing store for onConsole. Link hands this field straight to the child extensions, so
        /// they get the delegate even when the onConsole getter would hide it.
        /// </summary>
        private Action<string> _onConsole;

        /// <summary>
        /// Receives a context message and the caught exception from every method here that wraps
        /// its work in try/catch. Link also adds it to each child extension's exception event.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Invoked inside establishAttributes after all built-in attributes and before
        /// Owner.endExtension, so callers can add their own attributes to the same extension block.
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// Raised with the button index after the list reports a press and the pin-code timer has
        /// been extended.
        /// </summary>
        public Action<int> onButtonPressed;

        /// <summary>
        /// Forwarded unchanged from the list's repeat callback as (index, times).
        /// </summary>
        public Action<int, int> onButtonRepeat;

        public Action<string> onConsole
        {
            get
            {
                // Logging works only while testing: with no Owner the default is true and the
                // delegate is returned, but Owner.isTesting == false yields null, so every
                // onConsole?.Invoke in this class does nothing.
                return (Owner?.isTesting ?? true) ? _onConsole : null;
            }
            set
            {
                _onConsole = value;
            }
        }

        /// <summary>
        /// The pass-through properties below read and write the list extension. Getters return null
        /// (or false/0) and setters are ignored while _list is null.
        /// </summary>
        public string[] Parameters
        {
            get
            {
                return _list?.Parameters;
            }
            set
            {
                if (_list != null)
                {
                    _list.Parameters = value;
                }
            }
        }

        public string Example
        {
            get
            {
                return _list?.Example;
            }
            set
            {
                if (_list != null)
                {
                    _list.Example = value;
                }
            }
        }

        public List<string[]> Values
        {
            get
            {
                return _list?.Values;
            }
        }

        public bool fromDevice
        {
            get
            {
                return _list != null && _list.fromDevice;
            }
            set
            {
                if (_list != null)
                {
                    _list.fromDevice = value;
                }
            }
        }

        public int Repeat
        {
            get
            {
                // Returns 0 when no list exists, so callers cannot tell "no list" apart from a
                // configured value of 0.
                return _list?.Repeat ?? 0;
            }
            set
            {
                if (_list != null)
                {
                    _list.Repeat = value;
                }
            }
        }

        public string RepeatName
        {
            get
            {
                return _list?.RepeatName;
            }
            set
            {
                if (_list != null)
                {
                    _list.RepeatName = value;
                }
            }
        }

        internal SOLNOTECListButtonsDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        internal ICPLLCOwner Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        internal CPLLCSDKDeviceSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        private CPLLCSDKExtensionUIScreen Screen
        {
            get { return _screen; }
            set { _screen = value; }
        }

        private CPLLCSDKExtensionUIEnableDisable EnableDisable
        {
            get { return _enableDisable; }
            set { _enableDisable = value; }
        }

        private CPLLCSDKExtensionUIPinCode PinCode
        {
            get { return _pinCode; }
            set { _pinCode = value; }
        }

        /// <summary>
        /// Protected so a derived class can reach the list it builds by overriding newList.
        /// </summary>
        protected CPLLCSDKExtensionUIButtonList _list { get; set; }

        private SOLNOTECListButtonsDevice _device;

        private ICPLLCOwner _owner;

        private CPLLCSDKDeviceSettings _settings;

        private CPLLCSDKExtensionUIScreen _screen;

        private CPLLCSDKExtensionUIEnableDisable _enableDisable;

        private CPLLCSDKExtensionUIPinCode _pinCode;

        public CPLLCSDKDeviceButtonList(
          ICPLLCOwner owner,
          SOLNOTECListButtonsDevice device,
          string item,
          int number = CPLLCSDKExtensionUIButtonList.cMaximum)
        {
            // Checked outside the try block, so a blank item throws to the caller instead of going
            // to onException.
            if (string.IsNullOrWhiteSpace(item))
            {
                throw new ArgumentException("item can not be null or empty", nameof(item));
            }

            try
            {
                Device = device;
                Owner = owner;
                // A null owner throws here, inside the try, and is routed to the catch.
                Settings = owner.Settings;

                // EnableDisable stays null when the setting is off. Link and RetrieveAttributes
                // then treat the UI as permanently enabled.
                if (Settings.hasEnableDisable)
                {
                    EnableDisable = new CPLLCSDKExtensionUIEnableDisable(Owner, "PowerIco");
                }

                Screen = new CPLLCSDKExtensionUIScreen(Owner, Device, Settings, 10);
                PinCode = new CPLLCSDKExtensionUIPinCode(Owner, Device, Settings, 20);
                // newList is virtual and runs from this constructor, so an override executes
                // before a derived class's constructor body and sees only the fields that are
                // already set.
                _list = newList(item, number);
            }
            catch (Exception ex)
            {
                onException?.Invoke("Error CPLLCSDKDeviceButtonList.CTR on device class : " + Device.Name + " ", ex);
            }
        }

        /// <summary>
        /// Configured icon and label read in RetrieveAttributes. processPlatformValues uses them
        /// only as fallbacks for what the list reports.
        /// </summary>
        private string _icon = string.Empty;

        private string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        private string _label = string.Empty;

        private string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        /// <summary>
        /// Makes sure the room restore is scheduled at most once per instance, however often
        /// handleInitialization runs.
        /// </summary>
        private bool _restoreStarted;

        private bool RestoreStarted
        {
            get { return _restoreStarted; }
            set { _restoreStarted = value; }
        }

        private SOLNOTECTimer _restoreTimer;

        private SOLNOTECTimer RestoreTimer
        {
            get { return _restoreTimer; }
            set { _restoreTimer = value; }
        }

        /// <summary>
        /// Builds the list with the owner's cover type, 100 and the caller's item and count.
        /// Override to supply a different list extension.
        /// </summary>
        protected virtual CPLLCSDKExtensionUIButtonList newList(
          string item,
          int number)
        {
            onConsole?.Invoke($"at {Device.Name} -> newList( {item} , {number} )");
            return new CPLLCSDKExtensionUIButtonList(Owner, Settings.coverType, 100, item, number);
        }

        /// <summary>
        /// Each part is disposed with ?. because EnableDisable and RestoreTimer may never have been
        /// created.
        /// </summary>
        public void Dispose()
        {
            RestoreTimer?.Dispose();
            EnableDisable?.Dispose();
            Screen?.Dispose();
            PinCode?.Dispose();
            _list?.Dispose();
        }

        /// <summary>
        /// Calling Link twice adds the += handlers (exceptions, enable/disable, pin lock) a second
        /// time, while the = assignments for the button callbacks are simply replaced.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke($"at {Device.Name} -> Link {Settings.isTesting}");

                if (EnableDisable != null)
                {
                    EnableDisable.onConsole = _onConsole;
                    EnableDisable.onException += onException;
                    EnableDisable.onValueChanged += EnableDisable_onValueChanged;
                }
                else
                {
                    // Without an enable/disable part, the full UI is built right away.
                    enableDisableUI(true);
                }

                Screen.onConsole = _onConsole;
                Screen.onException += onException;
                PinCode.onConsole = _onConsole;
                PinCode.onException += onException;
                // PinCode is linked before its lock events are subscribed, so a lock change raised
                // during its Link does not reach this class.
                PinCode.Link(Settings.isTesting);
                PinCode.onPinLocked += PinCode_onPinLocked;
                PinCode.onPinUnLocked += PinCode_onPinUnLocked;
                _list.onConsole = _onConsole;
                _list.onException += onException;
                _list.Link(Settings.isTesting);
                _list.onButtonPressed = Buttons_onButtonPressed;
                _list.onButtonRepeat = Buttons_onButtonRepeat;
                _list.onStateChanged = Buttons_onStateChanged;

                // Initialization runs first and sets Owner.isInitialized, so updateUI will not run
                // it a second time.
                updateUIInitialize();
                updateUI();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Error CPLLCSDKDeviceButtonList.Link on device class : " + Device.Name + " ", ex);
            }
        }

        /// <summary>
        /// Casts the "IsLicensed" entry, which establishProperties creates. Calling this earlier
        /// throws on the missing key.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            onConsole?.Invoke($"at {Device.Name} -> licenseStateChanged {state}");
            ((SOLNOTECProperty<bool>)Owner.Properties["IsLicensed"]).Value = state;
        }

        /// <summary>
        /// Every attribute must be added between Owner.beginExtension and Owner.endExtension, and
        /// func is passed only to endExtension. The icon attribute defaults to Settings.iconClose
        /// and the label defaults to empty.
        /// </summary>
        public void establishAttributes(
          DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"at {Device.Name} {Owner.isTesting} establishAttributes {Settings.hasUi}");
                Owner.beginExtension(true);
                Screen.establishAttributes();
                PinCode.establishAttributes();
                Owner.nd.addString("icon", "SDK : icon for device", "Icon to be used on the user interface", Settings.iconClose);
                Owner.nd.addString("label", "SDK : label for device", "Label to be used on the user interface", string.Empty);
                _list.establishAttributes();
                EnableDisable?.establishAttributes();

                if (addAttributes != null)
                {
                    addAttributes();
                }

                Owner.endExtension(func);
            }
            catch (Exception ex)
            {
                onException?.Invoke("Error CPLLCSDKDeviceButtonList.establishAttributes on device class : " + Device.Name + " ", ex);
            }
        }

        /// <summary>
        /// Must follow establishAttributes, because it reads the "icon" and "label" values through
        /// Owner.nd. Settings.hasPin is refreshed before enableDisableUI because enableUI passes it
        /// into the UI header.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"at {Device.Name} -> RetrieveAttributes");
            PinCode?.retrieveAttributes();
            Settings.hasPin = PinCode?.hasPinCode ?? false;
            Screen?.retrieveAttributes();
            Icon = Owner.nd.getString("icon");
            Label = Owner.nd.getString("label");

            // With an empty configured icon, for example, Icon becomes Settings.iconClose, so
            // processPlatformValues always has a fallback icon.
            if (string.IsNullOrEmpty(Icon))
            {
                Icon = Settings.iconClose;
            }

            _list.retrieveAttributes();
            EnableDisable?.retrieveAttributes();

            if (EnableDisable != null)
            {
                enableDisableUI(EnableDisable.State);
            }
            else
            {
                enableDisableUI(true);
            }
        }

        /// <summary>
        /// Creates the string properties that the UI methods cast later, and "IsLicensed" starting
        /// at true, before the child parts add theirs.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke($"at {Device.Name} -> establishProperties");
                Owner.Base.establishPropertiesUI();
                Owner.Base.establishPropertiesMain();
                foreach (string name in new[] { "_label", "Label", "Title", "Process" })
                    Owner.Properties[name] = new SOLNOTECProperty<string>(Owner, name, null, null, null, null, false, true, false, null, null);
                Owner.Properties["IsLicensed"] = new SOLNOTECProperty<bool>(Owner, "IsLicensed", null, null, null, null, false, true, false, null, null)
                {
                    Value = true
                };
                EnableDisable?.establishProperties();
                PinCode?.establishProperties();
                _list?.establishProperties();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Error CPLLCSDKDeviceButtonList.establishProperties on device class : " + Device.Name + " ", ex);
            }
        }

        public void establishActions()
        {
            onConsole?.Invoke($"at {Device.Name} -> establishActions");
            EnableDisable?.establishActions();
            PinCode?.establishActions();
            _list?.establishActions();
            // The "next" action is always registered, but its handler does nothing unless
            // Settings.hasClick is set.
            SOLNOTECAction.UI(Owner, "next").onExecuted += Next_onExecuted;
        }

        public void setItems(IEnumerable<string[]> items)
        {
            onConsole?.Invoke($"at {Device.Name} -> setItems");
            _list?.setItems(items);
        }

        public void press(int index)
        {
            onConsole?.Invoke($"at {Device.Name} -> press ({index})");
            _list?.press(index);
        }

        /// <summary>
        /// Out-of-range or missing data returns an empty array instead of throwing: with 3 rows,
        /// index 3 or -1 gives new string[0].
        /// </summary>
        public string[] getValues(int index)
        {
            onConsole?.Invoke($"at {Device.Name} -> press ({index})");
            List<string[]> values = _list?.Values;
            return values == null || index < 0 || index >= values.Count ? new string[0] : values[index];
        }

        public void establishEvents()
        {
            try
            {
                onConsole?.Invoke($"at {Device.Name} -> establishEvents");
                EnableDisable?.establishEvents();
                PinCode?.establishEvents();

                // With hasEvents off, only the list's events are skipped. The enable/disable and
                // pin-code events above are still established.
                if (!Settings.hasEvents)
                {
                    return;
                }

                _list?.establishEvents();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Error CPLLCSDKDeviceButtonList.establishEvents on device class : " + Device.Name + " ", ex);
            }
        }

        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke($"at {Device.Name} -> handleInitialization");
                processPlatformValues();
                handleRoomRestore();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Error CPLLCSDKDeviceButtonList.handleInitialization on device class : " + Device.Name + " ", ex);
            }
        }

        /// <summary>
        /// Runs only when save-state is enabled, a list exists and no restore was scheduled.
        /// Instead of restoring immediately, it creates a SOLNOTECTimer with 5.0 that later calls
        /// handleRoomRestoreDelayed.
        /// </summary>
        private void handleRoomRestore()
        {
            onConsole?.Invoke($"at {Device.Name} -> handleRoomRestore -> {Settings.useSaveState} {RestoreStarted}");
            if (!Settings.useSaveState || RestoreStarted || _list == null)
            {
                return;
            }

            RestoreStarted = true;
            RestoreTimer = new SOLNOTECTimer(handleRoomRestoreDelayed, 5.0, false, false);
        }

        private void handleRoomRestoreDelayed()
        {
            onConsole?.Invoke($"at {Device.Name} -> handleRoomRestore2");
            _list?.restore();
        }

        /// <summary>
        /// The list's current icon and label take precedence, and the configured Icon and Label
        /// fill in when those are empty. For example, list label "" and Label "Hall" give "Hall"
        /// for _label and Label. Title comes from getTitle and so always uses the configured Label,
        /// never the list's label.
        /// </summary>
        private void processPlatformValues()
        {
            string icon = _list?.getIcon();
            string label = _list?.getLabel();
            if (string.IsNullOrEmpty(icon))
            {
                icon = Icon;
            }

            if (string.IsNullOrEmpty(label))
            {
                label = Label;
            }

            onConsole?.Invoke($"at {Device.Name} -> processPlatformValues -> {icon} {label}");
            // The four property writes are batched so they are published together.
            using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)Owner.Properties["icon"]).Value = icon;
                ((SOLNOTECProperty<string>)Owner.Properties["_label"]).Value = label;
                ((SOLNOTECProperty<string>)Owner.Properties["Label"]).Value = label;
                ((SOLNOTECProperty<string>)Owner.Properties["Title"]).Value = getTitle();
            }
        }

        private string getTitle()
        {
            // An empty configured label falls back to Settings.uiTitle.
            return string.IsNullOrEmpty(Label) ? Settings.uiTitle : Label;
        }

        /// <summary>
        /// When disabled, it publishes the reduced UI, "process enable" in Process and "Not
        /// Available" as the label. When enabled, it publishes the full UI and the configured
        /// Label, then processPlatformValues overwrites the label with the list's value if it has
        /// one.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke($"at {Device.Name} -> enableDisableUI ( {state} )");
            string ui = state ? enableUI() : disableUI();
            string process = state ? string.Empty : "process enable";
            string label = state ? Label : "Not Available";
            using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)Owner.Properties["ui"]).Value = ui;
                ((SOLNOTECProperty<string>)Owner.Properties["Process"]).Value = process;
                ((SOLNOTECProperty<string>)Owner.Properties["_label"]).Value = label;
                ((SOLNOTECProperty<string>)Owner.Properties["Label"]).Value = label;
            }

            // Stops here when disabled, so processPlatformValues does not replace the "Not
            // Available" label.
            if (!state)
            {
                return;
            }

            processPlatformValues();
        }

        private string enableUI()
        {
            onConsole?.Invoke($"at {Device.Name} -> enableUI {Settings.hasHome} {Settings.hasRoom} {Settings.hasClick} {Settings.hasTileOnly} {Settings.hasPin}");
            // Builds the full page: the header shaped by the Settings flags, the pin-code block,
            // and the list inside the "macroProcess" control group. In C#, concatenating a null
            // PinCode or _list result adds an empty string.
            return CPLLCSDKUIX.uiHeader(Settings.hasHome, Settings.hasRoom, Settings.hasClick, Settings.hasTileOnly, Settings.hasPin) + CPLLCSDKUIX.uiPageBegin("macroPower", true) + PinCode?.createUI(15) + CPLLCSDKUIX.uiControlGroupBegin("macroProcess", 12) + _list?.createUI(15) + CPLLCSDKUIX.uiControlGroupEnd(12) + CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter();
        }

        private string disableUI()
        {
            onConsole?.Invoke($"at {Device.Name} -> enableUI");
            // The disabled page has only a header with home/room flags and an empty "macroPower"
            // page, with no pin or list controls.
            return CPLLCSDKUIX.uiHeader(Settings.hasHome, Settings.hasRoom) + CPLLCSDKUIX.uiPageBegin("macroPower", true) + CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter();
        }

        public void update()
        {
            onConsole?.Invoke($"at {Device.Name} -> Update");
            updateUI();
        }

        /// <summary>
        /// Title is first set to Settings.uiTitle, then processPlatformValues replaces it with the
        /// configured Label when that is not empty.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke($"at {Device.Name} -> updateUIInitialize {Settings.uiTitle}");

            using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)Owner.Properties["Title"]).Value = Settings.uiTitle;
                EnableDisable?.initializeUI();
                PinCode?.initializeUI();
                _list?.initializeUI();
            }
            processPlatformValues();
            Owner.isInitialized = true;
        }

        /// <summary>
        /// Does nothing while the owner has an error, is initializing or is unlicensed. Otherwise
        /// it runs initialization once if still needed and refreshes only the pin-code UI.
        /// </summary>
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"at {Device.Name} -> updateUI {Owner.Base._hasError} {Owner.initializing} {Owner.isLicensed} {Owner.isEnabled}");

                // Because of this check, a license change alone does not redraw; updateUI has to
                // be called again after licenseStateChanged(true).
                if (Owner.Base._hasError || Owner.initializing || !Owner.isLicensed)
                {
                    return;
                }

                if (!Owner.isInitialized)
                {
                    updateUIInitialize();
                }

                using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    PinCode?.updateUI();
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("Error CPLLCSDKDeviceButtonList.UpdateUI on device class : " + Device.Name + " ", ex);
            }
        }

        private void EnableDisable_onValueChanged(bool b)
        {
            onConsole?.Invoke($"at {Device.Name} -> enableDisable_onValueChanged {b}");
            enableDisableUI(b);
        }

        private void PinCode_onPinLocked()
        {
            onConsole?.Invoke($"at {Device.Name} -> CPLLCSDKDeviceButtonList_onPinLocked");
            // The lock and unlock handlers both copy the pin state into Settings and republish the
            // icon and label, since the list's values may depend on it.
            Settings.hasPin = PinCode.hasPinCode;
            processPlatformValues();
        }

        private void PinCode_onPinUnLocked()
        {
            onConsole?.Invoke($"at {Device.Name} -> CPLLCSDKDeviceButtonList_onPinUnLocked");
            Settings.hasPin = PinCode.hasPinCode;
            processPlatformValues();
        }

        private void Buttons_onButtonPressed(int index)
        {
            onConsole?.Invoke($"at {Device.Name} -> Buttons_onButtonPressed {index}");
            // Each press extends the pin-code timer before the press is passed on.
            PinCode?.timerExtend();
            onButtonPressed?.Invoke(index);
        }

        private void Buttons_onButtonRepeat(int index, int times)
        {
            onConsole?.Invoke($"at {Device.Name} -> Buttons_onButtonRepeat {index} {times}");
            onButtonRepeat?.Invoke(index, times);
        }

        private void Buttons_onStateChanged(string icon, string text)
        {
            onConsole?.Invoke($"at {Device.Name} -> Buttons_onStateChanged {icon} {text}");
            // The icon and text arguments are only logged. The published values are read again
            // from the list through processPlatformValues.
            processPlatformValues();
        }

        private void Next_onExecuted(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole?.Invoke($"at {Device.Name} -> next {Settings.hasClick}");

            // Advancing is allowed only when click mode is enabled. Otherwise the action is
            // ignored.
            if (!Settings.hasClick)
            {
                return;
            }

            _list?.next();
        }
    }
}
