/*
 * Drives a list of relays, optionally tied to an HVAC sensor, behind screen, PIN, prompts,
 * enable/disable, list and HVAC UI extensions. The constructor builds the extensions and sizes the
 * relay and timer arrays. Link wires their callbacks, and the establish methods register
 * attributes, properties, actions and events. RetrieveAttributes reads the configuration back,
 * including whether HVAC control is on and which 1-based relay slots it drives. List commands run
 * on the thread pool and switch relays, or cycle them off and back on through a per-slot timer.
 * update applies the HVAC setpoints to the relays and then refreshes rows and status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListRelays : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        public const string ioCycle = "cycleSeconds";

        public const string ioSensor = "sensorOn";

        public const string ioLow = "lowRelay";

        public const string ioHigh = "highRelay";

        /// <summary>
        /// Backing field. Reads through onConsole are gated on owner.isTesting, but Link hands this
        /// raw field to the extensions.
        /// </summary>
        private Action<string> _onConsole;

        /// <summary>
        /// Shared by every try/catch here and added to each extension's handler in Link. Set it
        /// before Link, because Link copies its value at that moment.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Called inside establishAttributes between the prompts attributes and transition_seconds,
        /// so extra attributes are registered at that point.
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// Raised after a list command has run and the UI was refreshed, with the slot index and
        /// command string. It is raised even when the string matches no command.
        /// </summary>
        public Action<int, string> onCommand;

        private SOLNOTECBaseDevice _device;

        private ICPLLCOwner _owner;

        private CPLLCSDKDeviceSettings _settings;

        private CPLLCSDKExtensionUIScreen _ui_screen;

        private CPLLCSDKExtensionUIEnableDisable _ui_enableDisable;

        private CPLLCSDKExtensionUIPinCode _ui_pinCode;

        private CPLLCSDKExtensionUIPrompts _ui_prompts;

        private CPLLCSDKExtensionUIListRelays _ui_list;

        private CPLLCSDKExtensionUIHVAC _ui_hvac;

        /// <summary>
        /// Guards _timers and _timer. Thread-pool commands, timer callbacks and HVAC checks all
        /// touch them.
        /// </summary>
        private readonly object _timerLock = new object();

        /// <summary>
        /// Serializes checkHvac, so concurrent updates cannot interleave the reads and writes of
        /// _lastLow and _lastHigh.
        /// </summary>
        private readonly object _hvacLock = new object();

        /// <summary>
        /// Slot i holds the relay shown at list row i. HVAC settings address the same slots
        /// 1-based, with 0 meaning none. Slots stay null until setRelay fills them.
        /// </summary>
        private SOLNOTECRelayDevice[] _relays;

        /// <summary>
        /// Parallel to _relays: the pending cycle timer for each slot, or null when no cycle is
        /// pending.
        /// </summary>
        private SOLNOTECTimer[] _timers;

        private CPLLCHVACDevice _hvac;

        /// <summary>
        /// True only when a sensor was given and set_hvac_relays is on. It is set in
        /// RetrieveAttributes, so calls made before that see false.
        /// </summary>
        private bool _hasHvac;

        /// <summary>
        /// Off time used by the cycle command. RetrieveAttributes keeps it within 1 to 300, falling
        /// back to 5.
        /// </summary>
        private int _cycleSeconds = 5;

        /// <summary>
        /// 1-based slot switched for the heating side, or 0 for none. _indexHigh does the same for
        /// the cooling side.
        /// </summary>
        private int _indexLow;

        private int _indexHigh;

        /// <summary>
        /// has_low from the previous checkHvac pass. It lets setState switch the relay off once
        /// when heating stops being part of the mode.
        /// </summary>
        private bool _lastLow;

        private bool _lastHigh;

        /// <summary>
        /// Delayed update scheduled by refreshTimer after an HVAC button press.
        /// </summary>
        private SOLNOTECTimer _timer;

        public CPLLCSDKDeviceListRelays(ICPLLCOwner owner, SOLNOTECBaseDevice device, string item, int number = CPLLCSDKExtensionUIListRelays.cMaximum, CPLLCHVACDevice sensor = null)
        {
            // A blank item is thrown before the try, so it reaches the caller instead of
            // onException.
            if (String.IsNullOrWhiteSpace(item))
                throw new ArgumentException("CPLLCSDKDeviceListRelays: item is missing!", nameof(item));
            try
            {
                this.device = device;
                this.owner = owner;
                this.settings = owner.Settings;
                this._hvac = sensor;
                // Without this switch, the rest of the class treats the UI as permanently enabled.
                if (this.settings.hasEnableDisable)
                    this.ui_enableDisable = new CPLLCSDKExtensionUIEnableDisable(this.owner, "enable_disable_switch");
                this.ui_screen = new CPLLCSDKExtensionUIScreen(this.owner, this.device, this.settings, 10);
                this.ui_pinCode = new CPLLCSDKExtensionUIPinCode(this.owner, this.device, this.settings, 20);
                this.ui_prompts = new CPLLCSDKExtensionUIPrompts(this.owner, this.device, this.settings, 30, false);
                this.ui_list = new CPLLCSDKExtensionUIListRelays(this.owner, this.settings.coverType, 100, item, number);
                // Relay count is number clamped to 0..cLimit. For example, if cLimit were 8,
                // number 12 gives 8 slots, and a negative number gives an empty array.
                this._relays = new SOLNOTECRelayDevice[Math.Max(0, Math.Min(number, CPLLCSDKExtensionUIListRelays.cLimit))];
                this._timers = new SOLNOTECTimer[this._relays.Length];
                // The HVAC extension exists only when a sensor is passed. A null ui_hvac skips
                // every HVAC branch below.
                if (this._hvac != null)
                    this.ui_hvac = new CPLLCSDKExtensionUIHVAC(this.owner, this._hvac, this.settings, 40, false);
            }
            catch (Exception e)
            {
                this.onException?.Invoke("CPLLCSDKDeviceListRelays: '" + this.device.Name + "' called Constructor() and cost more than expected!", e);
            }
        }

        public Action<string> onConsole
        {
            // Returns the delegate when owner is null or isTesting is true, and null otherwise, so
            // log lines here are written only in testing mode.
            get => this.owner?.isTesting ?? true ? this._onConsole : null;
            set => this._onConsole = value;
        }

        internal SOLNOTECBaseDevice device { get => this._device; set => this._device = value; }

        internal ICPLLCOwner owner { get => this._owner; set => this._owner = value; }

        internal CPLLCSDKDeviceSettings settings { get => this._settings; set => this._settings = value; }

        private CPLLCSDKExtensionUIScreen ui_screen { get => this._ui_screen; set => this._ui_screen = value; }

        private CPLLCSDKExtensionUIEnableDisable ui_enableDisable { get => this._ui_enableDisable; set => this._ui_enableDisable = value; }

        private CPLLCSDKExtensionUIPinCode ui_pinCode { get => this._ui_pinCode; set => this._ui_pinCode = value; }

        private CPLLCSDKExtensionUIPrompts ui_prompts { get => this._ui_prompts; set => this._ui_prompts = value; }

        private CPLLCSDKExtensionUIListRelays ui_list { get => this._ui_list; set => this._ui_list = value; }

        private CPLLCSDKExtensionUIHVAC ui_hvac { get => this._ui_hvac; set => this._ui_hvac = value; }

        public CPLLCSDKExtensionUIListRelays List { get => this.ui_list; }

        /// <summary>
        /// Disposes the pending cycle timers, then the delayed update timer, then each extension.
        /// Null entries are skipped.
        /// </summary>
        public void Dispose()
        {
            foreach (SOLNOTECTimer timer in this._timers)
                timer?.Dispose();
            this._timer?.Dispose();
            this.ui_enableDisable?.Dispose();
            this.ui_screen?.Dispose();
            this.ui_pinCode?.Dispose();
            this.ui_prompts?.Dispose();
            this.ui_list?.Dispose();
            this.ui_hvac?.Dispose();
        }

        /// <summary>
        /// Wires extension callbacks after construction, then initializes and refreshes the UI. It
        /// copies the current onConsole and onException values, so those must be set first.
        /// </summary>
        public void Link()
        {
            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: Is linking '{this.device.Name}' with 'isTesting=' {this.settings.isTesting}");
                if (this.ui_enableDisable != null)
                {
                    // The raw field is passed, so extensions get the delegate regardless of the
                    // isTesting gate in onConsole.
                    this.ui_enableDisable.onConsole = this._onConsole;
                    this.ui_enableDisable.onException += this.onException;
                    this.ui_enableDisable.onValueChanged += this.updateEnableDisableState;
                }
                else
                {
                    // With no enable/disable switch, the full layout is applied straight away.
                    this.enableDisableUI(true);
                }
                this.ui_screen.onConsole = this._onConsole;
                this.ui_screen.onException += this.onException;
                this.ui_pinCode.onConsole = this._onConsole;
                this.ui_pinCode.onException += this.onException;
                this.ui_pinCode.Link(this.settings.isTesting);
                this.ui_pinCode.onPinLocked += this.updatePinLock;
                this.ui_pinCode.onPinUnLocked += this.updatePinUnlock;
                this.ui_prompts.onConsole = this._onConsole;
                this.ui_prompts.onException += this.onException;
                this.ui_list.onConsole = this._onConsole;
                // Plain assignment here replaces any handler the list extension already had,
                // unlike the += used above.
                this.ui_list.onException = this.onException;
                // Row commands from the list UI are routed to ListCommand.
                this.ui_list.onCommand = this.ListCommand;
                this.ui_list.Link(this.settings.isTesting);
                if (this.ui_hvac != null)
                {
                    this.ui_hvac.onConsole = this._onConsole;
                    this.ui_hvac.onException = this.onException;
                    // An HVAC button press extends the PIN timeout and schedules a delayed update.
                    this.ui_hvac.onButtonPressed = this.ui_pinCode_onExtend;
                    this.ui_hvac.Link(this.settings.isTesting);
                }
                this.updateUIInitialize();
                this.updateUI();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' called Link() and cost more than expected!", e);
            }
        }

        /// <summary>
        /// Writes the license flag into the property created in establishProperties. If that entry
        /// is not a SOLNOTECProperty&lt;bool&gt;, the cast or the Value assignment fails.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in licenseStateChanged({state})");
            ((SOLNOTECProperty<bool>)this.owner.Properties[CPLLCIDs.propertyIsLicensed]).Value = state;
        }

        /// <summary>
        /// Registers all configuration attributes inside a beginExtension/endExtension pair, which
        /// is finally given func. Failures go to onException.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in establishAttributes(device={this.owner.isTesting}, ui={this.settings.hasUi})");
                this.owner.beginExtension(true);
                this.ui_screen.establishAttributes();
                this.ui_pinCode.establishAttributes();
                this.ui_prompts.establishAttributes();
                this.addAttributes?.Invoke();
                // The arguments 5, 1 and 300 line up with the fallback and cap that
                // RetrieveAttributes applies when reading this value back.
                this.owner.nd.addNumber("transition_seconds", "transition_seconds_name", "transition_seconds_description", 5, 1, 300, false, false);
                this.ui_list.establishAttributes();
                // HVAC attributes appear only when a sensor was given. Index values run from 0 to
                // the relay count, with 0 meaning no relay; getRelayIndex enforces the same range
                // on read.
                if (this.ui_hvac != null)
                {
                    this.owner.nd.addBoolean("set_hvac_relays", "set_hvac_relays_name", "set_hvac_relays_description", false, false, false);
                    this.owner.nd.addNumber("index_hvac_low", "index_hvac_low_name", ioLabel("low"), 0, 0, this._relays.Length, false, false);
                    this.owner.nd.addNumber("index_hvac_high", "index_hvac_high_name", ioLabel("high"), 0, 0, this._relays.Length, false, false);
                    this.ui_hvac.establishAttributes();
                }
                this.ui_enableDisable?.establishAttributes();
                this.owner.endExtension(func);
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' called establishAttributes() and cost more than expected!", e);
            }
        }

        /// <summary>
        /// Reads configuration back, so the keys must already be registered by establishAttributes.
        /// It is the only place _hasHvac, _indexLow, _indexHigh and _cycleSeconds take configured
        /// values.
        /// </summary>
        public void RetrieveAttributes()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in RetrieveAttributes()");
            this.ui_pinCode?.retrieveAttributes();
            // hasPin tracks whether a PIN is configured and feeds the header built in
            // UXInnerEnabled.
            this.settings.hasPin = this.ui_pinCode?.hasPinCode ?? false;
            this.ui_screen?.retrieveAttributes();
            this.ui_prompts?.retrieveAttributes();
            int cycleSeconds = (int)this.owner.nd.getLong("transition_seconds");
            // For example, 0 or a negative value gives 5, 45 stays 45, and 900 is capped to 300.
            this._cycleSeconds = cycleSeconds < 1 ? 5 : Math.Min(cycleSeconds, 300);
            if (this.ui_hvac != null)
            {
                this._hasHvac = this.owner.nd.getBool("set_hvac_relays");
                this._indexLow = getRelayIndex("index_hvac_low");
                this._indexHigh = getRelayIndex("index_hvac_high");
                this.ui_hvac.retrieveAttributes();
            }
            // Default names are cleared and re-applied before ui_list.retrieveAttributes, so a
            // slot that is no longer an HVAC relay loses the HVAC name. For example,
            // index_hvac_low 2 names list row 1.
            this.ui_list.clearDefaultNames();
            if (this._hasHvac)
            {
                if (this._indexLow > 0)
                    this.ui_list.setDefaultName(this._indexLow - 1, "index_hvac_low_name");
                if (this._indexHigh > 0)
                    this.ui_list.setDefaultName(this._indexHigh - 1, "index_hvac_high_name");
            }
            this.ui_list.retrieveAttributes();
            // Pushes current relay states to the rows once configuration is loaded.
            this.checkRelays();
            this.ui_enableDisable?.retrieveAttributes();
            // The layout follows the stored switch state, or stays enabled when there is no
            // switch.
            if (this.ui_enableDisable != null)
                this.enableDisableUI(this.ui_enableDisable.State);
            else
                this.enableDisableUI(true);
        }

        /// <summary>
        /// Builds the description text for the HVAC index attributes. With no relays it uses the
        /// list's item name. Otherwise it joins the first row label, " to ", and the last word of
        /// the last row label, so "Relay 1" and "Relay 4" would give "Relay 1 to 4".
        /// </summary>
        private string ioLabel(string item)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in ioLabel()");
            string relays = this._relays.Length < 1 ? this.ui_list.Item : this.ui_list.ioLabel(0) + " to " + this.ui_list.ioLabel(this._relays.Length - 1).Split(' ').Last();
            return "Select device relay that is controlled by the " + relays + " " + item + " overriding schedule.";
        }

        /// <summary>
        /// Reads a 1-based slot setting; values outside 1..relay count become 0. For example, 5
        /// with four relays gives 0, and later code treats 0 as no relay.
        /// </summary>
        private int getRelayIndex(string item)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in getRelayIndex({item})");
            int index = (int)this.owner.nd.getLong(item);
            if (index >= 1 && index <= this._relays.Length)
                return index;
            else
                return 0;
        }

        /// <summary>
        /// Creates the base properties, the license flag (initially true) and six string properties
        /// that the update methods later cast and write. Each extension then adds its own.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in establishProperties()");
                this.owner.Base.establishPropertiesUI();
                this.owner.Base.establishPropertiesMain();
                this.owner.Properties[CPLLCIDs.propertyIsLicensed] = new SOLNOTECProperty<bool>(
                    owner: this.owner,
                    name: CPLLCIDs.propertyIsLicensed,
                    range: null, avail: null, units: null, typeref: null,
                    prog: false, ui: true, refresh: false, itemTypeRef: null)
                { Value = true };
                foreach (string name in new[] { CPLLCIDs.propertyUx, CPLLCIDs.propertyIconStatus, CPLLCIDs.propertyStatus, CPLLCIDs.propertyText, CPLLCIDs.propertyTitle, CPLLCIDs.propertySubheaderText })
                    this.owner.Properties[name] = new SOLNOTECProperty<string>(this.owner, name, null, null, null, null, false, true, false, null, null);
                this.ui_enableDisable?.establishProperties();
                this.ui_pinCode?.establishProperties();
                this.ui_list?.establishProperties();
                this.ui_hvac?.establishProperties();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in establishProperties()", e);
            }
        }

        /// <summary>
        /// HVAC actions are registered only when _hasHvac is true, so RetrieveAttributes must
        /// already have run for them to appear.
        /// </summary>
        public void establishActions()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in establishActions() with hasHvac = {this._hasHvac}");
            this.ui_enableDisable?.establishActions();
            this.ui_pinCode?.establishActions();
            this.ui_list?.establishActions();
            if (this._hasHvac)
                this.ui_hvac?.establishActions();
        }

        /// <summary>
        /// Attaches a relay to a slot and ignores out-of-range indexes. It then pushes the relay's
        /// state to its row and refreshes the status text. Passing null empties the slot, but the
        /// row keeps its previous state because checkRelay skips null.
        /// </summary>
        public void setRelay(int index, SOLNOTECRelayDevice relay)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in setRelay(Index={index}, Name='{relay?.Name}')");
            if (index < 0 || index >= this._relays.Length)
                return;
            this._relays[index] = relay;
            this.checkRelay(index);
            this.updateStatus();
        }

        /// <summary>
        /// Handles a row command from the list UI. Every command extends the PIN timeout, even when
        /// it is then dropped because the slot is empty or settings.isDevice is false. The work is
        /// queued on the thread pool, so the UI callback returns without waiting for the relay.
        /// </summary>
        private void ListCommand(int index, string item)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in ListCommand() with 'index'={index} & 'item'={item} and isDevice={this.settings.isDevice}");
            this.ui_pinCode?.timerExtend();
            SOLNOTECRelayDevice control = (index >= 0 && index < this._relays.Length) ? this._relays[index] : null;
            if (control == null || !this.settings.isDevice)
                return;
            ThreadPool.QueueUserWorkItem(delegate
            {
                this.executeCommand(index, control, item);
            });
        }

        /// <summary>
        /// Runs on a pool thread. On, off and toggle first cancel any pending cycle on that slot,
        /// so a later timer cannot undo them. After the switch the whole UI is refreshed and
        /// onCommand is raised, even for unknown strings. Exceptions go to onException instead of
        /// escaping the pool thread.
        /// </summary>
        private void executeCommand(int index, SOLNOTECRelayDevice control, string item)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in executeCommand(Index={index}, item={item})");
            try
            {
                switch (item)
                {
                    case CPLLCSDKExtensionUIListRelays.cmdOn:
                        this.wakeAction(index);
                        control.setOn();
                        break;
                    case CPLLCSDKExtensionUIListRelays.cmdOff:
                        this.wakeAction(index);
                        control.setOff();
                        break;
                    case CPLLCSDKExtensionUIListRelays.cmdToggle:
                        this.wakeAction(index);
                        if (control.isOn)
                            control.setOff();
                        else
                            control.setOn();
                        break;
                    case CPLLCSDKExtensionUIListRelays.cmdCycle:
                        this.onCycle(index, control);
                        break;
                }
                this.update();
                this.onCommand?.Invoke(index, item);
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' called ListCommand() and cost more than expected!", e);
            }
        }

        /// <summary>
        /// Turns the relay off now and stores a timer, built with _cycleSeconds, whose callback
        /// turns it back on through setRelayOn. Another cycle or any on/off/toggle on the same slot
        /// first disposes the stored timer through wakeAction.
        /// </summary>
        private void onCycle(int index, SOLNOTECRelayDevice control)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in onCycle(Index={index}, seconds={this._cycleSeconds})");
            this.wakeAction(index);
            control.setOff();
            lock (this._timerLock)
                this._timers[index] = new SOLNOTECTimer(() =>
                {
                    setRelayOn(index, control);
                }, this._cycleSeconds, false);
        }

        /// <summary>
        /// Timer callback that ends a cycle. It clears the slot's timer, switches the relay on and
        /// refreshes the UI, reporting failures to onException.
        /// </summary>
        private void setRelayOn(int index, SOLNOTECRelayDevice control)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in setRelayOn(Index={index})");
            try
            {
                this.wakeAction(index);
                control.setOn();
                this.update();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' called setRelayOn() and cost more than expected!", e);
            }
        }

        /// <summary>
        /// Disposes and clears one slot's pending timer under _timerLock. index must be a valid
        /// 0-based slot.
        /// </summary>
        private void wakeAction(int index)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in wakeAction(Index={index})");
            lock (this._timerLock)
            {
                this._timers[index]?.Dispose();
                this._timers[index] = null;
            }
        }

        /// <summary>
        /// PIN and enable/disable events are always registered. List and HVAC events are registered
        /// only when settings.hasEvents is true, and HVAC events also need _hasHvac.
        /// </summary>
        public void establishEvents()
        {
            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in establishEvents()");
                this.ui_enableDisable?.establishEvents();
                this.ui_pinCode?.establishEvents();
                if (this.settings.hasEvents == false)
                    return;
                this.ui_list?.establishEvents();
                if (this._hasHvac)
                    this.ui_hvac?.establishEvents();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in establishEvents()", e);
            }
        }

        /// <summary>
        /// Acts only with HVAC control. It replaces any pending delayed update with a new timer,
        /// built with 1, that calls update, so repeated presses leave only one pending timer.
        /// </summary>
        private void refreshTimer()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in refreshTimer() with _hasHVAC={this._hasHvac}");
            if (!this._hasHvac)
                return;
            lock (this._timerLock)
            {
                this._timer?.Dispose();
                this._timer = new SOLNOTECTimer(update, 1, false);
            }
        }

        /// <summary>
        /// Switches the low (heat) and high (cool) relays from the sensor's mode, current
        /// temperature and setpoints. It skips everything when HVAC control is off, there is no
        /// sensor, isDevice is false, or the sensor is unavailable.
        /// </summary>
        private void checkHvac()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in checkHvac() with _hasHVAC={this._hasHvac} and isDevice={this.settings.isDevice}");
            try
            {
                if (!this._hasHvac || this._hvac == null || !this.settings.isDevice)
                    return;
                lock (this._hvacLock)
                {
                    // Mode is compared in lower case, with null treated as empty. Any mode other
                    // than heat, cool or auto leaves both sides inactive.
                    var mode = (this._hvac.currentMode ?? String.Empty).ToLower();
                    bool isDual = mode == "auto";
                    bool has_low = (mode == "heat" || mode == "auto") | isDual;
                    bool has_high = (mode == "cool" || mode == "auto") | isDual;
                    double tempCurrent = this._hvac.currentTemp;
                    // In auto both sides use the auto setpoint. With auto 21, current 22 turns the
                    // low relay off and the high relay on, and current 20 does the reverse.
                    double tempLow = isDual ? this._hvac.auto.value : this._hvac.heat.value;
                    double tempHigh = isDual ? this._hvac.auto.value : this._hvac.cool.value;
                    this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' mode={mode}, current temp={tempCurrent}, indexLow={this._indexLow}, lowerTemp={tempLow} & indexHigh={this._indexHigh}, upperTemp={tempHigh} & available={this._hvac.isAvailable}");
                    if (!this._hvac.isAvailable)
                        return;
                    // The low relay is on below its setpoint, off above it and unchanged when
                    // equal; with heat 20 and current 18 it turns on. The high relay mirrors this.
                    // The previous has flags are passed so a side that just left the mode is
                    // switched off once.
                    this.setState(this._indexLow, has_low, this._lastLow, (tempCurrent < tempLow), (tempCurrent > tempLow));
                    this.setState(this._indexHigh, has_high, this._lastHigh, (tempCurrent > tempHigh), (tempCurrent < tempHigh));
                    // Not reached when the sensor is unavailable, so the previous flags survive
                    // until the next available reading.
                    this._lastLow = has_low;
                    this._lastHigh = has_high;
                }
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' called checkHvac() and cost more than expected!", e);
            }
        }

        /// <summary>
        /// Picks a relay's target state. When its side is active, the target is on if lower, off if
        /// upper, and nothing if neither. When inactive, the target is off only if changed is true.
        /// index is 1-based, and 0 means no relay. The relay is switched only when the target
        /// differs from isOn, after cancelling any pending cycle on it.
        /// </summary>
        private void setState(int index, bool has, bool changed, bool lower, bool upper)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in setState(Index={index}, has={has}, changed={changed}, lower={lower},upper={upper})");
            if (index < 1)
                return;
            SOLNOTECRelayDevice control = this._relays[index - 1];
            if (control == null)
                return;
            bool? state = null;
            if (has)
            {
                if (lower)
                    state = true;
                else if (upper)
                    state = false;
            }
            else if (changed)
                state = false;

            if (!state.HasValue || control.isOn == state.Value)
                return;
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is calling action relay index={index} with state={state.Value}");
            this.wakeAction(index - 1);
            if (state.Value)
                control.setOn();
            else
                control.setOff();
        }

        /// <summary>
        /// Refreshes HVAC values when in use, then the relay rows and status text.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in handleInitialization() with _hasHVAC={this._hasHvac}");
                if (this._hasHvac)
                    this.ui_hvac?.updateDeviceValues();
                this.checkRelays();
                this.updateStatus();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in handleInitialization() with _hasHVAC={this._hasHvac}", e);
            }
        }
        /// <summary>
        /// Copies each attached relay's on and available state into its list row.
        /// </summary>
        private void checkRelays()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in checkRelays()");
            for (int index = 0; index < this._relays.Length; index++)
                this.checkRelay(index);
        }
        private void checkRelay(int index)
        {
            SOLNOTECRelayDevice relay = this._relays[index];
            if (relay != null)
                this.ui_list?.setState(index, relay.isOn, relay.isAvailable);
        }

        /// <summary>
        /// Builds status text such as "2 relay(s) on out of 4 available" from the list, or empty
        /// text with no rows. With HVAC control, the HVAC extension's label and icon replace it.
        /// The four properties are written in one batched update.
        /// </summary>
        private void updateStatus()
        {
            string label = this.ui_list == null || this.ui_list.Count == 0 ? String.Empty : $"{this.ui_list.countOn()} relay(s) on out of {this.ui_list.Count} available";
            string icon = this.settings.iconClose;
            if (this._hasHvac && this.ui_hvac != null)
            {
                label = this.ui_hvac.getLabel();
                icon = this.ui_hvac.getIcon();
            }
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in updateStatus(Icon={icon},Text={label})");
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIDs.propertyIconStatus]).Value = icon;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIDs.propertyStatus]).Value = label;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIDs.propertyText]).Value = label;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIDs.propertyTitle]).Value = this.settings.uiTitle;
            }
        }

        /// <summary>
        /// Switches between the full and empty layouts. Disabled sets the not-configured subheader
        /// and a warning status. Enabled clears them, and then updateStatus writes the real status.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in enableDisableUI({state})");
            string ui = state ? this.UXInnerEnabled() : this.UXInnerDisabled();
            string subheader = state ? String.Empty : "@TXT_NOT_CONFIGURED_EMPTY_@";
            string status = state ? String.Empty : "@ICO_Exclamation_yel@ ";
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIDs.propertyUx]).Value = ui;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIDs.propertySubheaderText]).Value = subheader;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIDs.propertyStatus]).Value = status;
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIDs.propertyText]).Value = status;
            }
            if (state)
                this.updateStatus();
        }

        private string UXInnerEnabled()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in UXDEnabled() with hasHome={this.settings.hasHome}, hasRoom={this.settings.hasRoom}, hasClick={this.settings.hasClick}, hasTileOnly={this.settings.hasTileOnly} & hasPin={this.settings.hasPin}");
            // Null extensions add nothing, because string concatenation treats null as empty. The
            // HVAC block is included only when _hasHvac is true.
            return CPLLCSDKUIX.uiHeader(this.settings.hasHome, this.settings.hasRoom, this.settings.hasClick, this.settings.hasTileOnly, this.settings.hasPin)
                + CPLLCSDKUIX.uiPageBegin("SOLNOTECListRelays", true)
                + this.ui_pinCode?.createUI(15)
                + (this._hasHvac ? this.ui_hvac?.createUI(12) : String.Empty)
                + this.ui_list?.createUI(12)
                + CPLLCSDKUIX.uiPageEnd()
                + CPLLCSDKUIX.uiFooter(this.ui_list?.createAlerts(6) ?? String.Empty);
        }

        private string UXInnerDisabled()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in UXInnerDisabled()");
            // Header without the click, tile or PIN options, and an empty page.
            return CPLLCSDKUIX.uiHeader(this.settings.hasHome, this.settings.hasRoom)
                + CPLLCSDKUIX.uiPageBegin("SOLNOTECListRelays", true)
                + CPLLCSDKUIX.uiPageEnd()
                + CPLLCSDKUIX.uiFooter(String.Empty);
        }

        /// <summary>
        /// Full refresh used after commands and timers. HVAC values are re-read and applied to the
        /// relays before the rows, UI and status are refreshed, so the rows show the switched
        /// states.
        /// </summary>
        public void update()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in update() with hasHvac={this._hasHvac}");
            if (this._hasHvac && this.ui_hvac != null)
            {
                this.ui_hvac.updateDeviceValues();
                this.checkHvac();
            }
            this.checkRelays();
            this.updateUI();
            this.updateStatus();
        }

        /// <summary>
        /// Sets the title and initializes each extension in one batch, then marks the owner
        /// initialized so updateUI does not repeat it.
        /// </summary>
        public void updateUIInitialize()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in updateUIInitialize() title=" + this.settings.uiTitle);
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)this.owner.Properties[CPLLCIDs.propertyTitle]).Value = this.settings.uiTitle;
                this.ui_enableDisable?.initializeUI();
                this.ui_pinCode?.initializeUI();
                this.ui_list?.initializeUI();
                if (this._hasHvac)
                    this.ui_hvac?.initializeUI();
            }
            this.checkRelays();
            this.updateStatus();
            this.owner.isInitialized = true;
        }

        public void updateUI()
        {
            try
            {
                this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in updateUI() with HasError={this.owner.Base._hasError}, initializing={this.owner.initializing}, isLicensed={this.owner.isLicensed}, isEnabled={this.owner.isEnabled}");
                // No UI work while the base reports an error, during initialization, or without a
                // license.
                if (this.owner.Base._hasError || this.owner.initializing || !this.owner.isLicensed)
                    return;
                if (!this.owner.isInitialized)
                    this.updateUIInitialize();
                using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    this.ui_pinCode?.updateUI();
                    if (this._hasHvac)
                        this.ui_hvac?.updateUI();
                }
                // Status text follows HVAC values only here; without HVAC, setRelay, update and
                // updateUIInitialize keep it current.
                if (this._hasHvac)
                    this.updateStatus();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' called updateUI() and cost more than expected!", e);
            }
        }

        private void updateEnableDisableState(bool state)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in updateEnableDisableState({state})");
            this.enableDisableUI(state);
        }

        /// <summary>
        /// Lock and unlock both re-read hasPinCode, so the settings flag tracks the PIN extension.
        /// </summary>
        private void updatePinLock()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in updatePinLock()");
            this.settings.hasPin = this.ui_pinCode.hasPinCode;
        }

        private void updatePinUnlock()
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceListRelays: '{this.device.Name}' is in updatePinUnlock()");
            this.settings.hasPin = this.ui_pinCode.hasPinCode;
        }

        /// <summary>
        /// HVAC button handler: extends the PIN timeout and schedules a delayed update, which runs
        /// checkHvac against the new setpoints.
        /// </summary>
        private void ui_pinCode_onExtend()
        {
            this.ui_pinCode?.timerExtend();
            this.refreshTimer();
        }
    }
}
