/*
 * Presents an HVAC device as a thermostat UI element, generic over the numeric setpoint type T.
 * Long selects whole-number handling and any other T uses floating-point. The setup methods run in
 * stages: save or restore the heat, cool and auto setpoints and the mode, then register the range
 * and setpoint properties, the actions, the events and the UI layout. setMode chooses the icon,
 * label and visible controls for a mode and raises the mode events. The setpoint handlers write a
 * value to the device, the saved store and the UI. updateDeviceValues copies the device state back
 * in and raises warmer or cooler events when the temperature crosses the active setpoint.
 */
#region

using System;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

#endregion

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// T must be a type that Convert.ChangeType can produce from a double or a long, because every
    /// setpoint read from the device or the saved store passes through it.
    /// </summary>
    public class CPLLCSDKExtensionUIThermostat<T> : CPLLCSDKExtensionUIBase, IThermostat
    {
        private Action _onHeatSetpointChanged;
        private Action _onCoolSetpointChanged;
        private Action _onAutoSetpointChanged;
        private Action _onSetpointChanged;
        /// <summary>
        /// Receives the lowercased mode, and only when setMode runs with trigger set to true.
        /// </summary>
        private Action<string> _onModeChanged;
        private int _totalIDs = 1;
        private T _Min;
        private T _Max;
        private T _Step;
        /// <summary>
        /// Holds the setpoint of the current mode, or the last value written by a setpoint handler;
        /// getDouble and getLong read it.
        /// </summary>
        private T _Value;
        private T _currentTemp;
        private CPLLCHVACDevice _device;
        private string _valueType;
        private string _icon;
        private string _label;
        private T _heat;
        private T _cool;
        private T _auto;
        private string _mode;
        /// <summary>
        /// Starts at 0, becomes 2 after triggerOn and 3 after triggerOff, so mode events fire only
        /// when the state changes.
        /// </summary>
        private int _triggered;
        /// <summary>
        /// Records which side of the setpoint the last event reported: 1 for warmer, -1 for cooler,
        /// 0 for none since the last mode change.
        /// </summary>
        private int _execution;
        /// <summary>
        /// The mode that _execution belongs to. It starts empty, so the first handleTemp with a
        /// mode resets _execution.
        /// </summary>
        private string _currentMode = string.Empty;

        public CPLLCSDKExtensionUIThermostat(ICPLLCOwner owner, CPLLCHVACDevice device, CPLLCSDKDeviceSettings settings,
            int id)
        {
            Owner = owner;
            Device = device;
            Settings = settings;
            setType(settings.coverType);
            instanceIndex = id;
            Prefix = "solnotec-sdk-thermostat";
            // Every private member reads the device through the device property, so a null device
            // fails in the first method that uses it.
            SetHVACDevice(device);
        }

        public Action onHeatSetpointChanged
        {
            get => _onHeatSetpointChanged;
            set => _onHeatSetpointChanged = value;
        }

        public Action onCoolSetpointChanged
        {
            get => _onCoolSetpointChanged;
            set => _onCoolSetpointChanged = value;
        }

        public Action onAutoSetpointChanged
        {
            get => _onAutoSetpointChanged;
            set => _onAutoSetpointChanged = value;
        }

        public Action onSetpointChanged
        {
            get => _onSetpointChanged;
            set => _onSetpointChanged = value;
        }
        
        public Action<string> onModeChanged
        {
            get => _onModeChanged;
            set => _onModeChanged = value;
        }

        public int totalIDs
        {
            get => _totalIDs;
            set => _totalIDs = value;
        }

        public T Min
        {
            get => _Min;
            set => _Min = value;
        }

        public T Max
        {
            get => _Max;
            set => _Max = value;
        }

        public T Step
        {
            get => _Step;
            set => _Step = value;
        }

        public T Value
        {
            get => _Value;
            set => _Value = value;
        }

        public T currentTemp
        {
            get => _currentTemp;
            set => _currentTemp = value;
        }

        private CPLLCHVACDevice device => _device;

        private void SetHVACDevice(CPLLCHVACDevice b)
        {
            _device = b;
        }

        private string valueType => _valueType;

        private void SetValueType(string b)
        {
            _valueType = b;
        }

        private string icon => _icon;

        private void SetIcon(string b)
        {
            _icon = b;
        }

        private string label => _label;

        private void SetLabel(string b)
        {
            _label = b;
        }

        private T heat => _heat;

        private void SetHeat(T b)
        {
            _heat = b;
        }

        private T cool => _cool;

        private void SetCool(T b)
        {
            _cool = b;
        }

        private T auto => _auto;

        private void SetAuto(T b)
        {
            _auto = b;
        }

        private string mode => _mode;

        private void SetMode(string b)
        {
            _mode = b;
        }

        private int triggered => _triggered;

        private void SetTriggered(int b)
        {
            _triggered = b;
        }

        private int execution => _execution;

        private void SetExecution(int b)
        {
            _execution = b;
        }

        private string currentMode => _currentMode;

        private void SetCurrentMode(string b)
        {
            _currentMode = b;
        }

        /// <summary>
        /// Each key includes Id, so each thermostat instance keeps its own saved values,
        /// properties, actions and events.
        /// </summary>
        private string heatString => $"heat:{Id}";

        private string coolString => $"cool:{Id}";

        private string autoString => $"auto:{Id}";

        private string modeString => $"mode:{Id}";

        private string heatChanged => $"heatSetpoint_Changed:{Id}";

        private string coolChanged => $"coolSetpoint_Changed:{Id}";

        private string heatSetpointString => $"heatSetpoint:{Id}";

        private string coolSetpointString => $"coolSetpoint:{Id}";

        private string autoSetpointString => $"autoSetpoint:{Id}";

        private string currentTempChanged => $"currentTemp_Changed:{Id}";

        private string currentModeString => $"currentMode:{Id}";

        private string heatVisibleString => $"heatVisible:{Id}";

        private string coolVisibleString => $"coolVisible:{Id}";

        private string execRequestString => $"execRequest:{Id}";

        private string iconString => $"icon:{Id}";

        private string iconIdString => $"iconId:{Id}";

        private string labelString => $"label:{Id}";

        private string valueTypeString => $"valueType:{Id}";

        private string heatActionString => $"heatAction:{Id}";

        private string coolActionString => $"coolAction:{Id}";

        private string autoChanged => $"autoSetpoint_Changed:{Id}";

        private string modeChanged => $"mode_Changed:{Id}";

        private string modeOffString => $"mode_Off:{Id}";

        private string warmerThanString => $"warmerThan:{Id}";

        private string coolerThanString => $"coolerThan:{Id}";

        public string getIcon()
        {
            return icon;
        }

        public string getLabel()
        {
            return label;
        }

        /// <summary>
        /// The setpoint handlers assign Value before calling this, so the device receives the value
        /// just handled.
        /// </summary>
        public double getDouble()
        {
            return Convert.ToDouble(Value);
        }

        public long getLong()
        {
            return Convert.ToInt64(Value);
        }

        /// <summary>
        /// Only long counts; an int or double T takes the floating-point paths and the
        /// "floating-point" value type.
        /// </summary>
        private bool isLong()
        {
            return typeof(T) == typeof(long);
        }

        /// <summary>
        /// Only logs; no state is released here.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"{Id}:{Type} is disposing ...");
        }

        /// <summary>
        /// Seeds the saved store with the device's current setpoints and mode. In long mode the
        /// (long) cast drops the fraction, so 21.7 is saved as 21.
        /// </summary>
        public override void establishAttributes()
        {
            var heat = device.heat.value;
            var cool = device.cool.value;
            var auto = device.auto.value;
            var mode = device.currentMode;
            onConsole?.Invoke(
                $@"{Id}:{Type} is establishing attributes:
heat: {heat}
cool: {cool}
auto: {auto}
mode: {mode}");
            if (isLong())
            {
                this.addSaved(heatString, (long) heat);
                this.addSaved(coolString, (long) cool);
                this.addSaved(autoString, (long) auto);
            }
            else
            {
                this.addSaved(heatString, heat);
                this.addSaved(coolString, cool);
                this.addSaved(autoString, auto);
            }

            this.addSaved(modeString, mode);
        }

        /// <summary>
        /// With useSaveState, the setpoints and mode come from the saved store and are pushed back
        /// into the device; otherwise they are copied from the device. The mode is applied with
        /// trigger false, so onModeChanged is not invoked, but triggerOn or triggerOff still run.
        /// </summary>
        public override void retrieveAttributes()
        {
            var useSaveState = Settings.useSaveState;
            var mode = useSaveState ? getSaved(modeString, string.Empty) : device.currentMode;
            onConsole?.Invoke(
                $@"{Id}:{Type} is retrieving attributes:
useSaveState: {useSaveState}
mode: {mode}");
            if (isLong())
            {
                // The device value is cast to long before ChangeType, which truncates: 21.9
                // becomes 21. The 0L argument matches the long values stored by
                // establishAttributes.
                SetHeat((T) Convert.ChangeType(useSaveState ? getSaved(heatString, 0L) : (long) device.heat.value, typeof(T)));
                SetCool((T) Convert.ChangeType(useSaveState ? getSaved(coolString, 0L) : (long) device.cool.value, typeof(T)));
                SetAuto((T) Convert.ChangeType(useSaveState ? getSaved(autoString, 0L) : (long) device.auto.value, typeof(T)));
            }
            else
            {
                SetHeat((T) Convert.ChangeType(useSaveState ? getSaved(heatString, 0.00) : device.heat.value, typeof(T)));
                SetCool((T) Convert.ChangeType(useSaveState ? getSaved(coolString, 0.00) : device.cool.value, typeof(T)));
                SetAuto((T) Convert.ChangeType(useSaveState ? getSaved(autoString, 0.00) : device.auto.value, typeof(T)));
            }

            if (useSaveState)
            {
                // Reads the heat, cool and auto properties that were just set from the saved
                // store.
                device.heat.value = Convert.ToDouble(heat);
                device.cool.value = Convert.ToDouble(cool);
                device.auto.value = Convert.ToDouble(auto);
                // Matches the saved mode against device.modes case-insensitively so the device
                // keeps its own spelling; a saved "heat" selects the key "Heat". With no match the
                // device mode stays unchanged, but setMode below still applies the saved mode
                // locally.
                var key = device.modes.Keys.FirstOrDefault(b =>
                    string.Equals(b, mode, StringComparison.OrdinalIgnoreCase));
                if (key != null) device.currentMode = key;
            }

            // With no saved mode the value is empty, and setMode returns without changing
            // anything.
            setMode(mode, false);
        }

        /// <summary>
        /// The two range properties are registered and filled by establishThermostatRange before
        /// the setpoint properties refer to them by key. The auto setpoint and the current
        /// temperature reuse the heat range. base.establishProperties runs before the current-mode
        /// property is added.
        /// </summary>
        public void establishProperties(SOLNOTECRange heat, SOLNOTECRange cool)
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is establishing Thermostat properties ...
heat: {heat}
cool: {cool}");
            addProperty<DriverEntityValueRange>(heatChanged);
            addProperty<DriverEntityValueRange>(coolChanged);
            establishThermostatRange(heat, cool);
            addProperty<string>(iconString);
            addProperty<string>(iconIdString);
            addProperty<string>(labelString);
            addProperty<T>(heatSetpointString, heatChanged);
            addProperty<T>(coolSetpointString, coolChanged);
            addProperty<T>(autoSetpointString, heatChanged);
            addProperty<bool>(heatVisibleString);
            addProperty<bool>(coolVisibleString);
            addProperty<bool>(execRequestString);
            addProperty<T>(currentTempChanged, heatChanged);
            addProperty<string>(valueTypeString);
            base.establishProperties();
            addProperty<string>(currentModeString);
        }

        /// <summary>
        /// In long mode, min, max and step are truncated by the casts, so a range of 15.5 to 30.5
        /// becomes 15 to 30. This method also sets valueType, which stays null until it runs and
        /// which establishActions passes to every action.
        /// </summary>
        private void establishThermostatRange(SOLNOTECRange heat, SOLNOTECRange cool)
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is establishing Thermostat ranges ...
heat: {heat}
cool: {cool}");
            if (isLong())
            {
                this.setProperty(heatChanged,
                    new DriverEntityValueRange((long) heat.min, (long) heat.max, (long) heat.step));
                this.setProperty(coolChanged,
                    new DriverEntityValueRange((long) cool.min, (long) cool.max, (long) cool.step));
                SetValueType("integer");
            }
            else
            {
                this.setProperty(heatChanged, new DriverEntityValueRange(heat.min, heat.max, heat.step));
                this.setProperty(coolChanged, new DriverEntityValueRange(cool.min, cool.max, cool.step));
                SetValueType("floating-point");
            }
        }

        /// <summary>
        /// Each sequence action is removed before it is added, so running this again follows the
        /// current mode list and single-setpoint flag. With modes heat and cool and single false,
        /// only the heat and cool actions exist. With single true, only the auto action exists. The
        /// three set actions are added every time, whatever the modes.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is establishing actions ...
useSingleSetPoint: {device.useSingleSetPoint}");
            var single = device.useSingleSetPoint;
            removeAction(heatActionString);
            if (device.modes.ContainsKey("heat") && !single)
                this.addSequenceAction<T>(heatActionString, "set_heat_setpoint", "set_heat_setpoint", handleHeatSetpoint, valueType,
                    heatChanged);
            removeAction(coolActionString);
            if (device.modes.ContainsKey("cool") && !single)
                this.addSequenceAction<T>(coolActionString, "set_cool_setpoint", "set_cool_setpoint", handleCoolSetpoint, valueType,
                    coolChanged);
            removeAction(autoChanged);
            if (device.modes.ContainsKey("auto") || single)
                this.addSequenceAction<T>(autoChanged, $"set_{(single ? string.Empty : "auto_")}setpoint", "set_auto_setpoint",
                    handleAutoSetpoint, valueType, heatChanged);
            this.addSetAction<T>(heatSetpointString, handleHeatSetpoint);
            this.addSetAction<T>(coolSetpointString, handleCoolSetpoint);
            this.addSetAction<T>(autoSetpointString, handleAutoSetpoint);
        }

        /// <summary>
        /// Does nothing while inactive. Value is set before the device write because getDouble
        /// reads Value. The property update and both callbacks share one batched update, and the
        /// general callback runs before the heat-specific one.
        /// </summary>
        protected virtual void handleHeatSetpoint(T value)
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is handling heat setpoint ...
value: {value}
isActive: {isActive}");
            if (!isActive) return;
            SetHeat(value);
            Value = value;
            device.heat.value = getDouble();
            this.storeSaved(heatString, heat);
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty(heatSetpointString, heat);
                onSetpointChanged?.Invoke();
                onHeatSetpointChanged?.Invoke();
            }
        }

        /// <summary>
        /// Same sequence as handleHeatSetpoint, applied to the cool setpoint and its callback.
        /// </summary>
        protected virtual void handleCoolSetpoint(T value)
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is handling cool setpoint ...
value: {value}
isActive: {isActive}");
            if (!isActive) return;
            SetCool(value);
            Value = value;
            device.cool.value = getDouble();
            this.storeSaved(coolString, cool);
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty(coolSetpointString, cool);
                onSetpointChanged?.Invoke();
                onCoolSetpointChanged?.Invoke();
            }
        }

        /// <summary>
        /// Same sequence as handleHeatSetpoint, applied to the auto setpoint, which single-setpoint
        /// devices use for every mode.
        /// </summary>
        protected virtual void handleAutoSetpoint(T value)
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is handling auto setpoint ...
value: {value}
isActive: {isActive}");
            if (!isActive) return;
            SetAuto(value);
            Value = value;
            device.auto.value = getDouble();
            this.storeSaved(autoString, auto);
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty(autoSetpointString, auto);
                onSetpointChanged?.Invoke();
                onAutoSetpointChanged?.Invoke();
            }
        }

        /// <summary>
        /// hasEvent becomes true only here; until then, handleTemp, triggerOn and triggerOff raise
        /// no events.
        /// </summary>
        public override void establishEvents()
        {
            onConsole?.Invoke($"{Id}:{Type} is establishing events ...");
            addEvent(modeChanged, "mode_changed");
            addEvent(modeOffString, "mode_off");
            addEvent(warmerThanString, "warmer_than_setpoint");
            addEvent(coolerThanString, "cooler_than_setpoint");
            hasEvent = true;
        }

        /// <summary>
        /// Example: mode cool, single false, cool 22. A temperature of 24 gives comp 1; if
        /// execution was 0, it becomes 1 and warmer_than_setpoint is raised. Another reading of 24
        /// returns early because comp equals execution.
        /// </summary>
        private void handleTemp()
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is handling temp.
mode: {mode}
currentTemp: {currentTemp}
execution: {execution}
hasCurrentTemp: {device.hasCurrentTemp}");
            if (!device.hasCurrentTemp) return;
            // A mode change resets execution, so the first crossing in the new mode raises an
            // event even if it is on the same side as before.
            if (mode != currentMode)
            {
                SetCurrentMode(mode);
                SetExecution(0);
            }
            var single = device.useSingleSetPoint;
            var pt = 0.00;
            switch (mode)
            {
                case "heat":
                case "dry":
                    pt = Convert.ToDouble(single ? auto : heat);
                    break;
                case "cool":
                    pt = Convert.ToDouble(single ? auto : cool);
                    break;
                case "auto":
                    pt = Convert.ToDouble(auto);
                    break;
                // fan_only, off, heat_cool and any unknown mode have no setpoint to compare, so no
                // event is raised and execution is kept.
                default:
                    return;
            }

            var temp = Convert.ToDouble(currentTemp);
            var comp = temp > pt ? 1 : temp < pt ? -1 : 0;
            // A temperature exactly at the setpoint leaves execution unchanged. With readings of
            // 24, 22 and 24 around a setpoint of 22, only the first 24 raises an event.
            if (comp == 0 || comp == execution) return;
            SetExecution(comp);
            if (hasEvent)
                raiseEvent(comp > 0 ? warmerThanString : coolerThanString);
        }

        /// <summary>
        /// Raises mode_changed only when the state changes to on. The initial state is 0, so the
        /// first call raises it, but switching from heat to cool does not raise it again. triggered
        /// is updated even when hasEvent is false.
        /// </summary>
        public void triggerOn()
        {
            onConsole?.Invoke($"{Id}:{Type} is triggering on ...");
            if (triggered != 2 && hasEvent)
                raiseEvent(modeChanged);
            SetTriggered(2);
        }

        /// <summary>
        /// Mirrors triggerOn: mode_off is raised once per change to the off state.
        /// </summary>
        public void triggerOff()
        {
            onConsole?.Invoke($"{Id}:{Type} is triggering off ...");
            if (triggered != 3 && hasEvent)
                raiseEvent(modeOffString);
            SetTriggered(3);
        }

        /// <summary>
        /// The first line starts at indent and every continuation line at indent + 3; only the last
        /// line ends with uiEndofLine(true). Each uiBound pairs a UI name with one of this
        /// instance's keys.
        /// </summary>
        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is creating UI:
indent: {indent}
type: {valueType}");
            return CPLLCSDKUIX.uiBeginOfLine("Thermostat", indent) +
                   CPLLCSDKUIX.uiId(Id) +
                   CPLLCSDKUIX.uiBound("Icon", iconString) +
                   CPLLCSDKUIX.uiBound("Invoke", labelString) +
                   CPLLCSDKUIX.uiEndofLine() +
                   CPLLCSDKUIX.uiBeginOfLine(indent + 3) +
                   CPLLCSDKUIX.uiBound("HeatSetpoint", heatSetpointString) +
                   CPLLCSDKUIX.uiBound("Trigger", heatVisibleString) +
                   CPLLCSDKUIX.uiEndofLine() +
                   CPLLCSDKUIX.uiBeginOfLine(indent + 3) +
                   CPLLCSDKUIX.uiBound("CoolSetpoint", coolSetpointString) +
                   CPLLCSDKUIX.uiBound("Label", coolVisibleString) +
                   CPLLCSDKUIX.uiEndofLine() +
                   CPLLCSDKUIX.uiBeginOfLine(indent + 3) +
                   CPLLCSDKUIX.uiBound("AutoSetpoint", autoSetpointString) +
                   CPLLCSDKUIX.uiBound("ExecRequest", execRequestString) +
                   CPLLCSDKUIX.uiEndofLine() +
                   CPLLCSDKUIX.uiBeginOfLine(indent + 3) +
                   CPLLCSDKUIX.uiBound("Throttle", currentTempChanged) +
                   CPLLCSDKUIX.uiBound("Max", currentModeString) +
                   CPLLCSDKUIX.uiBound("Step", valueTypeString) +
                   CPLLCSDKUIX.uiEndofLine() +
                   CPLLCSDKUIX.uiBeginOfLine(indent + 3) +
                   CPLLCSDKUIX.uiBound("Min", iconIdString) +
                   this.uiCommon() +
                   CPLLCSDKUIX.uiEndofLine(true);
        }

        /// <summary>
        /// The mode is lowercased before use; a null or empty mode changes nothing. Value follows
        /// the setpoint of the chosen mode, and modes without a setpoint leave Value as it was. The
        /// default label keeps the argument's original case, so "Eco" shows as "Eco" but is saved
        /// as "eco".
        /// </summary>
        public void setMode(string mode, bool trigger = true)
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is setting mode:
mode: {mode}
trigger: {trigger}");
            if (string.IsNullOrEmpty(mode)) return;
            var single = device.useSingleSetPoint;
            SetMode(mode.ToLower());
            switch (this.mode)
            {
                case "fan_only":
                    SetIcon("hvac-fan");
                    SetLabel("Fan");
                    _deviceModeChanged(false, false, false);
                    break;
                case "heat":
                    SetIcon("hvac-heat");
                    SetLabel("Heat");
                    Value = single ? auto : heat;
                    _deviceModeChanged(true, false, false);
                    break;
                case "dry":
                    SetIcon("hvac-dry");
                    SetLabel("Dry");
                    Value = single ? auto : heat;
                    _deviceModeChanged(true, false, false);
                    break;
                case "cool":
                    SetIcon("hvac-cool");
                    SetLabel("Cool");
                    Value = single ? auto : cool;
                    _deviceModeChanged(false, true, false);
                    break;
                case "off":
                    SetIcon("hvac-off");
                    SetLabel("Off");
                    _deviceModeChanged(false, false, false);
                    break;
                case "auto":
                    SetIcon("hvac-auto");
                    SetLabel("auto");
                    Value = auto;
                    _deviceModeChanged(false, false, true);
                    break;
                case "heat_cool":
                    // Keeps cool above heat: with heat 22 and cool 21, or both at 22, cool becomes
                    // 23. The new value is saved, shown and sent to the device outside a batched
                    // update, and only onCoolSetpointChanged is invoked.
                    if (Convert.ToDouble(heat) >= Convert.ToDouble(cool))
                    {
                        SetCool((T) Convert.ChangeType((Convert.ToDouble(heat) + 1.00), typeof(T)));
                        this.storeSaved(coolString, cool);
                        this.setProperty(coolSetpointString, cool);
                        Value = cool;                       // the device takes the adjusted cool setpoint too
                        device.cool.value = getDouble();
                        onCoolSetpointChanged?.Invoke();
                    }

                    SetIcon("hvac-auto");
                    SetLabel("Heat/Cool");
                    _deviceModeChanged(true, true, false);
                    break;
                default:
                    SetIcon("hvac-auto");
                    SetLabel(mode);
                    _deviceModeChanged(false, false, false);
                    break;
            }

            // The lowercased mode is saved after the switch. The mode callback depends on trigger,
            // but triggerOff or triggerOn always runs.
            this.storeSaved(modeString, this.mode);
            if (trigger) onModeChanged?.Invoke(this.mode);
            switch (this.mode)
            {
                case "off":
                    triggerOff();
                    break;
                default:
                    triggerOn();
                    break;
            }
        }

        /// <summary>
        /// Example: mode cool with single true gives heat and cool hidden and execRequest true.
        /// With single false, only cool is shown. For off or fan_only, all three flags are false.
        /// </summary>
        private void _deviceModeChanged(bool heat, bool cool, bool auto)
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is setting _deviceModeChanged:
heat: {heat}
cool: {cool}
auto: {auto}");
            var single = device.useSingleSetPoint;
            var showAuto = (heat || cool || auto) && (auto || single);
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty(heatVisibleString, heat && !single);
                this.setProperty(coolVisibleString, cool && !single);
                this.setProperty(execRequestString, showAuto);
            }
        }

        /// <summary>
        /// Sets uiInitialized, so updateUI calls this only before its first update.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is initializing UI:
type: {valueType}
value: {Value}");
            this.setProperty(currentModeString, valueType);
            this.setProperty(valueTypeString, valueType);
            // Starts the current-temperature display at Value; updateUI replaces it with
            // currentTemp when the device reports a temperature.
            this.setProperty(currentTempChanged, Value);
            this.setProperty(heatSetpointString, heat);
            this.setProperty(coolSetpointString, cool);
            this.setProperty(autoSetpointString, auto);
            uiInitialized = true;
        }

        /// <summary>
        /// The setpoints are read before setMode so Value picks up the fresh setpoint, and
        /// handleTemp then compares the fresh temperature. For a long T, ChangeType from a double
        /// rounds to the nearest integer, ties to even: 21.7 becomes 22 and 22.5 becomes 22.
        /// </summary>
        public override void updateDeviceValues()
        {
            onConsole?.Invoke($"{Id}:{Type} is updating device values ...");
            currentTemp = (T) Convert.ChangeType(device.currentTemp, typeof(T));
            SetAuto((T) Convert.ChangeType((device.auto.value), typeof(T)));
            SetHeat((T) Convert.ChangeType((device.heat.value), typeof(T)));
            SetCool((T) Convert.ChangeType((device.cool.value), typeof(T)));
            setMode(device.currentMode, false);
            handleTemp();
        }

        /// <summary>
        /// Only stores the value; updateDeviceValues replaces it with device.currentTemp before
        /// comparing.
        /// </summary>
        public void setCurrentTemp(T value)
        {
            onConsole?.Invoke($"{Id}:{Type} is setting currentTemp: {value}");
            currentTemp = value;
        }

        /// <summary>
        /// Initializes the UI on the first call, then refreshes the setpoints, icon and label. When
        /// the device has no current temperature, the temperature field shows the active setpoint
        /// and the mode field shows fixed text.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(
                $@"{Id}:{Type} is updating UI:
Value: {Value}
visible: {visible}");
            if (!uiInitialized)
            {
                initializeUI();
            }
            
            base.updateUI(visible, enabled);
            this.setProperty(currentTempChanged, device.hasCurrentTemp ? currentTemp : Value);
            this.setProperty(heatSetpointString, heat);
            this.setProperty(coolSetpointString, cool);
            this.setProperty(autoSetpointString, auto);
            var icon = getIcon();
            var label = getLabel();
            this.setProperty(iconString, icon);
            this.setProperty(iconIdString, icon);
            this.setProperty(currentModeString, device.hasCurrentTemp ? label : "HVAC Thermostat");
            this.setProperty(labelString, label);
            this.setProperty("IconName", icon);
            this.setProperty("Name", label);
            this.setProperty("Label", label);
        }
    }
}
