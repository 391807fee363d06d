/*
 * Connects one fan device object to a set of UI controls hosted by an owner object. The
 * constructor creates only the controls whose features the device reports. Link subscribes
 * handlers to those controls, which send user changes to the device, and fills each control with
 * the device's current value. The establish methods register each control's attributes,
 * properties, actions and events with the owner between begin and end calls. update and updateUI
 * later copy device state back into the controls. enableDisableUI, onStateChanged, pinUnLocked and
 * updateUIInitialize write the named string properties that establishProperties creates, so they
 * depend on those entries already existing.
 */
using System.Collections.Generic;
using System.Linq;

using System;

using Crestron.SimplSharp;

using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceFan : ICPLLCDevice, ICPLLCDeviceExtension
    {
        /// <summary>
        /// Holds the console sink as set. The getter below filters it, but Link passes this raw
        /// value to every control, so the controls receive it whether or not testing is on.
        /// </summary>
        private Action<string> _onConsole;
        /// <summary>
        /// Link adds the delegate held here to each control at the time Link runs. A delegate
        /// assigned after Link therefore never reaches the controls.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Returns the sink only while the owner is in testing mode, so every onConsole?.Invoke in
        /// this class does nothing otherwise.
        /// </summary>
        public Action<string> onConsole
        {
            set
            {
                _onConsole = value;
            }
            get
            {
                // A missing owner counts as testing: null ?? true gives true, so the sink is still
                // returned.
                if (extender?.isTesting ?? true)
                {
                    return _onConsole;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Optional hook that establishAttributes calls after every control has added its
        /// attributes and before endExtension. Attributes added here go into the same batch.
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// Maps each sleep-timer label to its duration in seconds, for example "2 HR" to 7200.
        /// convertFanSleepTimeSeconds relies on the entries enumerating in the listed ascending
        /// order, and establishProperties offers the keys in that order as the drop-down choices.
        /// </summary>
        private static readonly Dictionary<string, long> sleepTimes = new Dictionary<string, long>()
        {
            {"Off", 0 },
            {"15 MIN", 15*60 },
            {"30 MIN", 30*60 },
            {"1 HR", 60*60 },
            {"2 HR", 2*60*60 },
            {"4 HR", 4*60*60 },
            {"8 HR", 8*60*60 },
        };

        /// <summary>
        /// Each control field stays null unless the constructor created it. Later code skips absent
        /// controls with ?. or with the same device flag that guarded creation.
        /// </summary>
        private CPLLCSDKExtensionUIEnableDisable ExtensionUIEnableDisable_ { get; set; }
        private CPLLCSDKExtensionUIScreen ExtensionUIScreen_ { get; set; }
        private CPLLCSDKExtensionUIPinCode ExtensionUIPinCode_ { get; set; }
        /// <summary>
        /// Exists only when device.hasSetSpeed is true. Link, update and establishProperties use it
        /// only under that flag or behind ?.
        /// </summary>
        private CPLLCSDKExtensionUISlider<long> ExtensionUIFanSpeed_ { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ExtensionUIDirectionSwitch_ { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ExtensionUIBreezeSwitch_ { get; set; }
        private CPLLCSDKExtensionUISlider<long> ExtensionUIBreezeSpeed_ { get; set; }
        private CPLLCSDKExtensionUIToggle ExtensionUIFan_ { get; set; }
        /// <summary>
        /// For each light, the constructor creates either this level slider or the on/off switch
        /// below, never both. The choice depends on the light's hasLevel.
        /// </summary>
        private CPLLCSDKExtensionUIToggleSlider<long> ExtensionUILight_ { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ExtensionUILightSwitch_ { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> ExtensionUIUpLight_ { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ExtensionUIUpLightSwitch_ { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> ExtensionUIDownLight_ { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ExtensionUIDownLightSwitch_ { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ExtensionUIOscillateSwitch_ { get; set; }
        private CPLLCSDKExtensionUIDropDown ExtensionUISleepTime_ { get; set; }
        private CPLLCSDKExtensionUIDropDown ExtensionUIPreset_ { get; set; }

        /// <summary>
        /// Device whose state the controls mirror and to which user changes are sent.
        /// </summary>
        private SOLNOTEC.BaseClass.SOLNOTECFanDevice device { get; set; }
        /// <summary>
        /// Owner that hosts the controls, holds the property table and runs the begin/end
        /// registration calls.
        /// </summary>
        private ICPLLCOwner extender { get; set; }
        /// <summary>
        /// Taken from owner.Settings once, in the constructor. pinLocked, pinUnLocked and
        /// RetrieveAttributes also write hasPin back into it.
        /// </summary>
        private CPLLCSDKDeviceSettings deviceSettings { get; set; }

        /// <summary>
        /// Builds the controls from the device's feature flags and the owner's settings. Each
        /// control gets a number from 0 to 120 in the order the controls are listed here. Paired
        /// alternatives such as the light slider and light switch share one number, because only
        /// one of the pair exists.
        /// </summary>
        public CPLLCSDKDeviceFan(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECFanDevice device)
        {
            try
            {
                this.device = device;
                this.extender = owner;
                this.deviceSettings = owner.Settings;

                // The enable/disable control is optional. Without it, Link shows the tile as
                // permanently enabled.
                if (deviceSettings.hasEnableDisable)
                {
                    ExtensionUIEnableDisable_ = new CPLLCSDKExtensionUIEnableDisable(extender, "0: Enable/Disable", 0);
                }

                // The screen, pin-code and fan power controls are always created, so later code
                // can call them without a feature check.
                ExtensionUIScreen_ = new CPLLCSDKExtensionUIScreen(this.extender, this.device, this.deviceSettings, 10);

                ExtensionUIPinCode_ = new CPLLCSDKExtensionUIPinCode(this.extender, this.device, this.deviceSettings, 20);

                // The fan power toggle gets its close and open buttons from CPLLCSDKUIX, built
                // from the same settings.
                ExtensionUIFan_ = new CPLLCSDKExtensionUIToggle(this.extender, this.device, this.deviceSettings, 30, CPLLCSDKUIX.closeButton(this.deviceSettings), CPLLCSDKUIX.openButton(this.deviceSettings), false);

                if (device.hasSetSpeed)
                {
                    // Starts segmented. establishProperties recomputes this from the number of
                    // speed steps.
                    ExtensionUIFanSpeed_ = new CPLLCSDKExtensionUISlider<long>(this.extender, "Speed", 40) { useSegmented = true, useGroup = false };
                }

                if (device.hasDirection)
                {
                    ExtensionUIDirectionSwitch_ = new CPLLCSDKExtensionUIToggleSwitch(extender, "Direction", 45, "Reverse", "Forward") { hasSequence = true };
                }

                if (device.hasBreeze)
                {
                    ExtensionUIBreezeSwitch_ = new CPLLCSDKExtensionUIToggleSwitch(extender, "Breeze", 50, "On", "Off");
                }

                if (device.hasBreezeSpeed)
                {
                    ExtensionUIBreezeSpeed_ = new CPLLCSDKExtensionUISlider<long>(extender, "Breeze Speed", 60);
                }

                // A light is checked for presence first, then for dimming. That gives each light
                // zero or one control.
                if (device.light.isPresent)
                {
                    if (device.light.hasLevel)
                    {
                        ExtensionUILight_ = new CPLLCSDKExtensionUIToggleSlider<long>(extender, "Light", 70, "Intensity") { hasSequence = true };
                    }
                    else
                    {
                        ExtensionUILightSwitch_ = new CPLLCSDKExtensionUIToggleSwitch(extender, "Light", 70, "On", "Off") { hasSequence = true };
                    }
                }

                if (device.upLight.isPresent)
                {
                    if (device.upLight.hasLevel)
                    {
                        ExtensionUIUpLight_ = new CPLLCSDKExtensionUIToggleSlider<long>(extender, "Up Light", 80, "Intensity") { hasSequence = true };
                    }
                    else
                    {
                        ExtensionUIUpLightSwitch_ = new CPLLCSDKExtensionUIToggleSwitch(extender, "Up Light", 80, "On", "Off") { hasSequence = true };
                    }
                }

                if (device.downLight.isPresent)
                {
                    if (device.downLight.hasLevel)
                    {
                        ExtensionUIDownLight_ = new CPLLCSDKExtensionUIToggleSlider<long>(extender, "Down Light", 90, "Intensity") { hasSequence = true };
                    }
                    else
                    {
                        ExtensionUIDownLightSwitch_ = new CPLLCSDKExtensionUIToggleSwitch(extender, "Down Light", 90, "On", "Off") { hasSequence = true };
                    }
                }

                if (device.hasOscillate)
                {
                    ExtensionUIOscillateSwitch_ = new CPLLCSDKExtensionUIToggleSwitch(extender, "Oscillate", 100, "On", "Off") { hasSequence = true };
                }

                if (device.hasSleepTimer)
                {
                    // Registered with its own sequence name. The selected value is a label from
                    // sleepTimes, not a number of seconds.
                    ExtensionUISleepTime_ = new CPLLCSDKExtensionUIDropDown(extender, "Sleep Timer", 110, this.deviceSettings) { SequenceName = "Sleep Timer", hasSave = false };
                }

                if (device.hasPresets)
                {
                    ExtensionUIPreset_ = new CPLLCSDKExtensionUIDropDown(extender, "Presets", 120, this.deviceSettings) { SequenceName = "Presets" };
                }
            }
            catch (Exception e)
            {
                // If construction fails part-way, the controls after the failing one stay null and
                // the error goes to onException, if one is set.
                onException?.Invoke("(" + device.Name + ") Exception CPLLCSDKDeviceFan::CPLLCSDKDeviceFan()", e);
            }
        }

        /// <summary>
        /// Disposes every control that was created. Controls that were never created are skipped by
        /// ?.
        /// </summary>
        public void Dispose()
        {
            ExtensionUIEnableDisable_?.Dispose();
            ExtensionUIScreen_?.Dispose();
            ExtensionUIPinCode_?.Dispose();
            ExtensionUIFan_?.Dispose();
            ExtensionUIDirectionSwitch_?.Dispose();
            ExtensionUIBreezeSwitch_?.Dispose();
            ExtensionUIFanSpeed_?.Dispose();
            ExtensionUIBreezeSpeed_?.Dispose();
            ExtensionUILight_?.Dispose();
            ExtensionUILightSwitch_?.Dispose();
            ExtensionUIUpLight_?.Dispose();
            ExtensionUIUpLightSwitch_?.Dispose();
            ExtensionUIDownLight_?.Dispose();
            ExtensionUIDownLightSwitch_?.Dispose();
            ExtensionUIOscillateSwitch_?.Dispose();
            ExtensionUISleepTime_?.Dispose();
            ExtensionUIPreset_?.Dispose();
        }

        /// <summary>
        /// Call once, after construction. The += subscriptions add a handler again on every call,
        /// while the sleep-timer and preset handlers use plain assignment and are replaced. Each
        /// control is subscribed before it gets its first value.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke(String.Format("{0} ({1}) extender.isTesting {2}", "DEBUG", device.Name, deviceSettings.isTesting));

                if (ExtensionUIEnableDisable_ != null)
                {
                    // The enable/disable control's value changes rebuild the tile through
                    // onEnableDisableValueChanged.
                    ExtensionUIEnableDisable_.onConsole = this._onConsole;
                    ExtensionUIEnableDisable_.onException += this.onException;
                    ExtensionUIEnableDisable_.onValueChanged += this.onEnableDisableValueChanged;
                }
                else
                {
                    // Without an enable/disable control, the enabled tile is built right away, so
                    // the UI never shows the disabled tile.
                    this.enableDisableUI(true);
                }

                ExtensionUIScreen_.onConsole = this._onConsole;
                ExtensionUIScreen_.onException += this.onException;

                ExtensionUIPinCode_.onConsole = this._onConsole;
                ExtensionUIPinCode_.onException += this.onException;
                // The pin control is linked before its lock and unlock handlers are subscribed.
                ExtensionUIPinCode_.Link(deviceSettings.isTesting);
                ExtensionUIPinCode_.onPinLocked += this.pinLocked;
                ExtensionUIPinCode_.onPinUnLocked += this.pinUnLocked;

                ExtensionUIFan_.onConsole = this._onConsole;
                ExtensionUIFan_.onException += this.onException;
                // Fan button presses extend the pin timer. State changes rewrite the tile-only and
                // label properties. Value changes turn the device on or off.
                ExtensionUIFan_.onButtonPressed += this.onFanButtonPressed;
                ExtensionUIFan_.onStateChanged += this.onStateChanged;
                ExtensionUIFan_.onValueChanged += this.onFanValueChanged;
                ExtensionUIFan_?.Link(deviceSettings.isTesting);

                // Seeds the power toggle with the device's current on state.
                ExtensionUIFan_?.setValue(device.isOn);

                // Guarded by the same flag that created the speed slider, so the slider is not
                // null here.
                if (device.hasSetSpeed)
                {
                    ExtensionUIFanSpeed_.onConsole = this._onConsole;
                    ExtensionUIFanSpeed_.onException += this.onException;
                    ExtensionUIFanSpeed_.onValueChanged += this.onFanSpeedValueChanged;
                    // The cast to long drops any fractional part of the device's speed value.
                    ExtensionUIFanSpeed_?.setValue((long)device.speed.value);
                }

                if (device.hasDirection)
                {
                    ExtensionUIDirectionSwitch_.onConsole = this._onConsole;
                    ExtensionUIDirectionSwitch_.onException += this.onException;
                    ExtensionUIDirectionSwitch_.onValueChanged += this.onFanDirectionValueChanged;
                    ExtensionUIDirectionSwitch_?.setValue(device.isReverse);
                }

                if (device.hasBreeze)
                {
                    ExtensionUIBreezeSwitch_.onConsole = this._onConsole;
                    ExtensionUIBreezeSwitch_.onException += this.onException;
                    ExtensionUIBreezeSwitch_.onValueChanged += this.onFanBreezeValueChanged;
                    ExtensionUIBreezeSwitch_?.setValue(device.breeze);
                }

                if (device.hasBreezeSpeed)
                {
                    ExtensionUIBreezeSpeed_.onConsole = this._onConsole;
                    ExtensionUIBreezeSpeed_.onException += this.onException;
                    ExtensionUIBreezeSpeed_.onValueChanged += this.onFanBreezeSpeedValueChanged;
                    ExtensionUIBreezeSpeed_?.setValue((long)device.breezeSpeed.value);
                }

                if (device.light.isPresent)
                {
                    if (device.light.hasLevel)
                    {
                        ExtensionUILight_.onConsole = this._onConsole;
                        ExtensionUILight_.onException += this.onException;
                        ExtensionUILight_.onValueChanged += this.onFanLightLevelValueChanged;
                        // Device levels are fractions and the slider is 0–100, so the level is
                        // scaled by 100 and rounded. For example, 0.456 becomes 46. Math.Round
                        // rounds halves to even, so 0.125 gives 12.5 and then 12.
                        ExtensionUILight_.setValue((long)Math.Round(device.light.level * 100));
                    }
                    else
                    {
                        ExtensionUILightSwitch_.onConsole = this._onConsole;
                        ExtensionUILightSwitch_.onException += this.onException;
                        ExtensionUILightSwitch_.onValueChanged += this.onFanLightValueChanged;
                        ExtensionUILightSwitch_.setValue(device.light.isOn);
                    }
                }

                if (device.upLight.isPresent)
                {
                    if (device.upLight.hasLevel)
                    {
                        ExtensionUIUpLight_.onConsole = this._onConsole;
                        ExtensionUIUpLight_.onException += this.onException;
                        ExtensionUIUpLight_.onValueChanged += this.onFanUpLightLevelValueChanged;
                        ExtensionUIUpLight_.setValue((long)Math.Round(device.upLight.level * 100));
                    }
                    else
                    {
                        ExtensionUIUpLightSwitch_.onConsole = this._onConsole;
                        ExtensionUIUpLightSwitch_.onException += this.onException;
                        ExtensionUIUpLightSwitch_.onValueChanged += this.onFanUpLightValueChanged;
                        ExtensionUIUpLightSwitch_.setValue(device.upLight.isOn);
                    }
                }

                if (device.downLight.isPresent)
                {
                    if (device.downLight.hasLevel)
                    {
                        ExtensionUIDownLight_.onConsole = this._onConsole;
                        ExtensionUIDownLight_.onException += this.onException;
                        ExtensionUIDownLight_.onValueChanged += this.onFanDownLightLevelValueChanged;
                        ExtensionUIDownLight_.setValue((long)Math.Round(device.downLight.level * 100));
                    }
                    else
                    {
                        ExtensionUIDownLightSwitch_.onConsole = this._onConsole;
                        ExtensionUIDownLightSwitch_.onException += this.onException;
                        ExtensionUIDownLightSwitch_.onValueChanged += this.onFanDownLightValueChanged;
                        ExtensionUIDownLightSwitch_.setValue(device.downLight.isOn);
                    }
                }

                // Checked against null rather than device.hasOscillate. The result is the same,
                // since the switch is created only under that flag.
                if (ExtensionUIOscillateSwitch_ != null)
                {
                    ExtensionUIOscillateSwitch_.onConsole = this._onConsole;
                    ExtensionUIOscillateSwitch_.onException += this.onException;
                    ExtensionUIOscillateSwitch_.onValueChanged += this.onFanOscillateValueChanged;
                    ExtensionUIOscillateSwitch_.setValue(device.oscillate);
                }

                if (ExtensionUISleepTime_ != null)
                {
                    ExtensionUISleepTime_.onConsole = this._onConsole;
                    ExtensionUISleepTime_.onException = this.onException;
                    ExtensionUISleepTime_.onValueChanged = this.onFanSleepTimerValueChanged;
                    // The device reports the timer in seconds, and the drop-down holds labels. For
                    // example, 1000 seconds shows as "30 MIN".
                    ExtensionUISleepTime_.setValue(convertFanSleepTimeSeconds(device.sleepTimer));
                }

                if (ExtensionUIPreset_ != null)
                {
                    ExtensionUIPreset_.onConsole = this._onConsole;
                    ExtensionUIPreset_.onException = this.onException;
                    ExtensionUIPreset_.onValueChanged = this.onFanPresetsValueChanged;
                    ExtensionUIPreset_.setValue(device.preset);
                }

                // Initialization runs first so updateUI finds isInitialized set. updateUI can
                // still return early on error, during initialization, or when unlicensed.
                this.updateUIInitialize();
                this.updateUI();
            }
            catch (Exception e)
            {
                onException?.Invoke("(" + device.Name + ") Exception CPLLCSDKDeviceFan::Link()", e);
            }
        }

        /// <summary>
        /// Turns seconds into the shortest sleepTimes label that covers them. Zero or negative
        /// gives "Off". 900 gives "15 MIN". 901 gives "30 MIN". 30000 exceeds every entry, so
        /// FirstOrDefault returns null and the last key, "8 HR", is used. "Off" can never match
        /// here, because value is positive.
        /// </summary>
        private static string convertFanSleepTimeSeconds(long value)
        {
            if (value <= 0)
            {
                return "Off";
            }
            else
            {
                return sleepTimes.Where(x => x.Value >= value).Select(x => x.Key).FirstOrDefault() ?? sleepTimes.Keys.Last();
            }
        }

        public void licenseStateChanged(bool state)
        {
        }

        /// <summary>
        /// Registers attributes between beginExtension and endExtension. endExtension receives the
        /// configuration function the caller passes in. Controls are visited in a fixed order, and
        /// absent ones are skipped.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(String.Format("{0} ({1})\nisTesting -> {2},\nModel -> {3}, \nID -> {4},\nextender -> {5}", "DEBUG", device.Name, extender.isTesting, device.Model, device.ID, extender));

                extender.beginExtension(true, false);

                ExtensionUIScreen_?.establishAttributes();

                ExtensionUIPinCode_?.establishAttributes();

                ExtensionUIFan_?.establishAttributes();

                ExtensionUIDirectionSwitch_?.establishAttributes();

                ExtensionUIEnableDisable_?.establishAttributes();

                ExtensionUIBreezeSwitch_?.establishAttributes();

                // The speed sliders get the device's minimum speed, cast to long.
                ExtensionUIFanSpeed_?.establishAttributes((long)device.speed.min);

                ExtensionUIBreezeSpeed_?.establishAttributes((long)device.breezeSpeed.min);

                ExtensionUILight_?.establishAttributes();

                ExtensionUILightSwitch_?.establishAttributes();

                ExtensionUIUpLight_?.establishAttributes();

                ExtensionUIUpLightSwitch_?.establishAttributes();

                ExtensionUIDownLight_?.establishAttributes();

                ExtensionUIDownLightSwitch_?.establishAttributes();

                ExtensionUIOscillateSwitch_?.establishAttributes();

                ExtensionUISleepTime_?.establishAttributes();

                ExtensionUIPreset_?.establishAttributes();

                // Polling attributes are added only when the settings ask for them.
                if (deviceSettings.promptPolling)
                {
                    extender.pollingExtension();
                }

                // Caller-supplied attributes go in last, before the batch is closed.
                addAttributes?.Invoke();

                extender.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke("(" + device.Name + ") Exception CPLLCSDKDeviceFan::establishAttributes()", e);
            }

        }

        /// <summary>
        /// Reads stored attributes back into the controls. The pin control is read first so hasPin
        /// is correct before enableDisableUI builds the tile header from it. The fan toggle is also
        /// read before that call, because the enabled label comes from its feedback.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::RetrieveAttributes()");
            ExtensionUIPinCode_?.retrieveAttributes();
            // Without a pin control, hasPin is set to false.
            deviceSettings.hasPin = ExtensionUIPinCode_?.hasPinCode ?? false;
            ExtensionUIScreen_?.retrieveAttributes();
            ExtensionUIFan_.retrieveAttributes();
            ExtensionUIDirectionSwitch_?.retrieveAttributes();
            ExtensionUIFanSpeed_?.retrieveAttributes();
            ExtensionUIBreezeSwitch_?.retrieveAttributes();
            ExtensionUIBreezeSpeed_?.retrieveAttributes();
            ExtensionUIEnableDisable_?.retrieveAttributes();

            if (ExtensionUIEnableDisable_ != null)
            {
                // Only when an enable/disable control exists is the tile rebuilt from its stored
                // state. Otherwise the tile built in Link stays.
                enableDisableUI(ExtensionUIEnableDisable_.State);
            }

            ExtensionUILight_?.retrieveAttributes();
            ExtensionUILightSwitch_?.retrieveAttributes();
            ExtensionUIUpLight_?.retrieveAttributes();
            ExtensionUIUpLightSwitch_?.retrieveAttributes();
            ExtensionUIDownLight_?.retrieveAttributes();
            ExtensionUIDownLightSwitch_?.retrieveAttributes();
            ExtensionUIOscillateSwitch_?.retrieveAttributes();
            // The sleep-timer and preset controls receive the device's current choice as a label.
            // For the timer, convertFanSleepTimeSeconds maps the seconds first.
            ExtensionUISleepTime_?.retrieveAttributes(convertFanSleepTimeSeconds(device.sleepTimer));
            ExtensionUIPreset_?.retrieveAttributes(device.preset);
        }

        /// <summary>
        /// Drops a control's UI fragment when its show flag is false. When the control is absent,
        /// action is null, and string concatenation in uiTileEnabled treats null as empty.
        /// </summary>
        private static string TrueAction(bool show, string action)
        {
            if (!show)
            {
                return string.Empty;
            }

            return action;
        }

        /// <summary>
        /// Counts the selectable fan speeds from min to max inclusive. A step of zero or less is
        /// treated as 1. For example, min 0, max 100, step 25 gives floor(100/25)+1 = 5. Min 1, max
        /// 6, step 1 gives 6.
        /// </summary>
        private long steps()
        {
            onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::steps()");
            double step = device.speed.step > 0 ? device.speed.step : 1;
            return (long)Math.Floor((device.speed.max - device.speed.min) / step) + 1;
        }

        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::establishProperties()");

                // The owner's base UI and main properties are created before this class adds its
                // own.
                extender.Base.establishPropertiesUI();
                extender.Base.establishPropertiesMain();
                // Creates the string properties that the tile and label code writes by name. Code
                // that indexes these names before this point would not find them.
                foreach (string name in new[] { "UITile", "UITileOnly", "Label_FD", "Label_ST", "CoverType" })
                    extender.Properties[name] = new SOLNOTECProperty<string>(extender.Base, name, null, null, null, null, false, true, false, null, null);

                ExtensionUIEnableDisable_?.establishProperties();

                ExtensionUIPinCode_?.establishProperties();

                ExtensionUIFan_?.establishProperties();
                ExtensionUIDirectionSwitch_?.establishProperties();
                ExtensionUIBreezeSwitch_?.establishProperties();

                if (ExtensionUIFanSpeed_ != null)
                {
                    // A speed slider with five or fewer positions is shown segmented. Otherwise it
                    // is shown as a plain slider, which overrides the constructor's initial true.
                    ExtensionUIFanSpeed_.useSegmented = steps() <= 5;
                }

                // Range values are cast to long, so fractional device limits lose their fractional
                // part.
                ExtensionUIFanSpeed_?.setRange((long)device.speed.min, (long)device.speed.max, (long)device.speed.step);
                ExtensionUIFanSpeed_?.establishProperties();
                ExtensionUIBreezeSpeed_?.setRange((long)device.breezeSpeed.min, (long)device.breezeSpeed.max, (long)device.breezeSpeed.step);
                ExtensionUIBreezeSpeed_?.establishProperties();

                // Light sliders run 0–100 in steps of 1, which matches the scaling by 100 in Link
                // and update and the division by 100.0 in the level handlers.
                ExtensionUILight_?.setRange(0, 100, 1);
                ExtensionUILight_?.establishProperties();
                ExtensionUILightSwitch_?.establishProperties();

                ExtensionUIUpLight_?.setRange(0, 100, 1);
                ExtensionUIUpLight_?.establishProperties();
                ExtensionUIUpLightSwitch_?.establishProperties();

                ExtensionUIDownLight_?.setRange(0, 100, 1);
                ExtensionUIDownLight_?.establishProperties();
                ExtensionUIDownLightSwitch_?.establishProperties();

                ExtensionUIOscillateSwitch_?.establishProperties();

                // The timer choices are exactly the sleepTimes labels. The preset choices come
                // from the device.
                ExtensionUISleepTime_?.setAvailable(sleepTimes.Keys);
                ExtensionUISleepTime_?.establishProperties();

                ExtensionUIPreset_?.setAvailable(device.presets);
                ExtensionUIPreset_?.establishProperties();
            }
            catch (Exception e)
            {
                onException?.Invoke("(" + device.Name + ") Exception CPLLCSDKDeviceFan::establishProperties()", e);
            }
        }

        private long LastUpdateTotalTicks { get; set; }

        private long LastValueUpdate { get; set; }

        private SOLNOTEC.Support.SOLNOTECTimer TempTimer { get; set; }

        /// <summary>
        /// Opens the owner's action registration, then lets each existing control add its actions
        /// in a fixed order.
        /// </summary>
        public void establishActions()
        {
            try
            {
                onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::establishActions()");

                extender.beginActions(string.Empty);

                ExtensionUIEnableDisable_?.establishActions();

                ExtensionUIPinCode_?.establishActions();

                ExtensionUIFan_?.establishActions();
                ExtensionUIFanSpeed_?.establishActions();
                ExtensionUIDirectionSwitch_?.establishActions();
                ExtensionUIBreezeSwitch_?.establishActions();
                ExtensionUIBreezeSpeed_?.establishActions();
                ExtensionUILight_?.establishActions();
                ExtensionUILightSwitch_?.establishActions();
                ExtensionUIUpLight_?.establishActions();
                ExtensionUIUpLightSwitch_?.establishActions();
                ExtensionUIDownLight_?.establishActions();
                ExtensionUIDownLightSwitch_?.establishActions();
                ExtensionUIOscillateSwitch_?.establishActions();
                ExtensionUISleepTime_?.establishActions();
                ExtensionUIPreset_?.establishActions();
            }
            catch (Exception e)
            {
                onException?.Invoke("(" + device.Name + ") Exception CPLLCSDKDeviceFan::establishActions()", e);
            }
        }

        /// <summary>
        /// Opens the owner's event registration, then lets each existing control add its events in
        /// the same order as establishActions.
        /// </summary>
        public void establishEvents()
        {
            try
            {
                onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::establishEvents()");

                extender.beginEvents(string.Empty);

                ExtensionUIEnableDisable_?.establishEvents();

                ExtensionUIPinCode_?.establishEvents();

                ExtensionUIFan_.establishEvents();
                ExtensionUIFanSpeed_?.establishEvents();
                ExtensionUIDirectionSwitch_?.establishEvents();
                ExtensionUIBreezeSwitch_?.establishEvents();
                ExtensionUIBreezeSpeed_?.establishEvents();
                ExtensionUILight_?.establishEvents();
                ExtensionUILightSwitch_?.establishEvents();
                ExtensionUIUpLight_?.establishEvents();
                ExtensionUIUpLightSwitch_?.establishEvents();
                ExtensionUIDownLight_?.establishEvents();
                ExtensionUIDownLightSwitch_?.establishEvents();
                ExtensionUIOscillateSwitch_?.establishEvents();
                ExtensionUISleepTime_?.establishEvents();
                ExtensionUIPreset_?.establishEvents();
            }
            catch (Exception e)
            {
                onException?.Invoke("(" + device.Name + ") Exception CPLLCSDKDeviceFan::establishEvents()", e);
            }
        }

        /// <summary>
        /// Refreshes the owner's state first. When the settings say isDevice, it copies the device
        /// values into the controls. Only then does it start polling, so the controls hold current
        /// values before polling begins.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::handleInitialization()");

                extender.updateState();

                if (deviceSettings.isDevice)
                {
                    update();
                }

                extender.startPolling();
            }
            catch (Exception e)
            {
                onException?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::handleInitialization()", e);
            }
        }

        /// <summary>
        /// Switches the tile between its full and empty form. When enabled, the label is the fan
        /// toggle's feedback. When disabled, the label is "Disabled" and UITileOnly gets a fixed
        /// expression. The four properties are written in one batched update.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::enableDisableUI()");
            var uiTile = state ? uiTileEnabled() : uiTileDisabled();
            var uiTileOnly = state ? string.Empty : "fd.uiTile=''";
            var label = state ? ExtensionUIFan_.getFB() : "Disabled";

            using (extender.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                (extender.Properties["UITile"] as SOLNOTECProperty<string>).Value = uiTile;
                (extender.Properties["UITileOnly"] as SOLNOTECProperty<string>).Value = uiTileOnly;
                (extender.Properties["Label_FD"] as SOLNOTECProperty<string>).Value = label;
                (extender.Properties["Label_ST"] as SOLNOTECProperty<string>).Value = label;
            }

            onConsole?.Invoke("(UITile) " + uiTile + " -> label: ");
        }

        /// <summary>
        /// Builds the enabled tile as one string: header, home page, pin control, then a control
        /// group. The group holds the fan toggle and each optional control whose show flag is set.
        /// The fragments appear in the same order as the terms below. For each light, both the
        /// slider and the switch fragments are added, but only one is non-null. The header reflects
        /// hasPin, so hasPin must be current before this runs.
        /// </summary>
        private string uiTileEnabled()
        {
            onConsole?.Invoke(String.Format("{0} ({1}) fd.hasHome -> {2}, fd.hasRoom -> {3}, fd.hasClick -> {4}, fd.hasTileOnly -> {5}, fd.hasPin -> {6}", "DEBUG", device.Name, deviceSettings.hasHome, deviceSettings.hasRoom, deviceSettings.hasClick, deviceSettings.hasTileOnly, deviceSettings.hasPin));
            return
                CPLLCSDKUIX.uiHeader(deviceSettings.hasHome, deviceSettings.hasRoom, deviceSettings.hasClick, deviceSettings.hasTileOnly, deviceSettings.hasPin) +
                (CPLLCSDKUIX.uiPageBegin("home", true)) +
                ExtensionUIPinCode_?.createUI(15) +
                (CPLLCSDKUIX.uiControlGroupBegin("TopIcon", 12)) +
                ExtensionUIFan_?.createUI(15) +
                TrueAction(device.showSpeed, ExtensionUIFanSpeed_?.createUI(12)) +
                TrueAction(device.showDirection, ExtensionUIDirectionSwitch_?.createUI(12)) +
                TrueAction(device.showBreeze, ExtensionUIBreezeSwitch_?.createUI(12)) +
                TrueAction(device.showBreezeSpeed, ExtensionUIBreezeSpeed_?.createUI(12)) +
                TrueAction(device.showOscillate, ExtensionUIOscillateSwitch_?.createUI(12)) +
                TrueAction(device.showPresets, ExtensionUIPreset_?.createUI(12)) +
                TrueAction(device.showSleepTimer, ExtensionUISleepTime_?.createUI(12)) +
                TrueAction(device.light.isShown, ExtensionUILight_?.createUI(12) + ExtensionUILightSwitch_?.createUI(12)) +
                TrueAction(device.upLight.isShown, ExtensionUIUpLight_?.createUI(12) + ExtensionUIUpLightSwitch_?.createUI(12)) +
                TrueAction(device.downLight.isShown, ExtensionUIDownLight_?.createUI(12) + ExtensionUIDownLightSwitch_?.createUI(12)) +
                (CPLLCSDKUIX.uiControlGroupEnd(12)) +
                (CPLLCSDKUIX.uiPageEnd()) +
                CPLLCSDKUIX.uiFooter(string.Empty);
        }

        /// <summary>
        /// The disabled tile is a header with an empty home page. It has no pin control and no
        /// controls.
        /// </summary>
        private string uiTileDisabled()
        {
            onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::uiTileDisabled()");
            return
                CPLLCSDKUIX.uiHeader(deviceSettings.hasHome, deviceSettings.hasRoom) +
                (CPLLCSDKUIX.uiPageBegin("home", true)) +
                (CPLLCSDKUIX.uiPageEnd()) +
                CPLLCSDKUIX.uiFooter(string.Empty);
        }

        /// <summary>
        /// Copies every device value into its control, then refreshes the UI. When a control is
        /// absent, ?. skips the whole call, including reading its device value, so features the
        /// device lacks are never read here.
        /// </summary>
        public void update()
        {
            try
            {
                onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::update()");

                ExtensionUIFan_?.setValue(device.isOn);
                ExtensionUIFanSpeed_?.setValue((long)device.speed.value);
                ExtensionUIDirectionSwitch_?.setValue(device.isReverse);
                ExtensionUIBreezeSwitch_?.setValue(device.breeze);
                ExtensionUIBreezeSpeed_?.setValue((long)device.breezeSpeed.value);
                ExtensionUIOscillateSwitch_?.setValue(device.oscillate);
                ExtensionUISleepTime_?.setValue(convertFanSleepTimeSeconds(device.sleepTimer));
                ExtensionUIPreset_?.setValue(device.preset);
                ExtensionUILight_?.setValue((long)Math.Round(device.light.level * 100));
                ExtensionUILightSwitch_?.setValue(device.light.isOn);
                ExtensionUIUpLight_?.setValue((long)Math.Round(device.upLight.level * 100));
                ExtensionUIUpLightSwitch_?.setValue(device.upLight.isOn);
                ExtensionUIDownLight_?.setValue((long)Math.Round(device.downLight.level * 100));
                ExtensionUIDownLightSwitch_?.setValue(device.downLight.isOn);

                updateUI();
            }
            catch (Exception e)
            {
                onException?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::update()", e);
            }
        }

        /// <summary>
        /// Sets the cover type and gives each control its label in one batched update. It then
        /// marks the owner initialized, so updateUI does not run it again.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke("(" + device.Name + ") Close Icon  -> '" + deviceSettings.iconClose + "'  uiClose -> '" + deviceSettings.uiClose);
            onConsole?.Invoke("(" + device.Name + ") Close Icon  -> '" + deviceSettings.iconOpen + "'  uiClose -> '" + deviceSettings.uiOpen);

            using (extender.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                (extender.Properties["CoverType"] as SOLNOTECProperty<string>).Value = deviceSettings.coverType;

                ExtensionUIEnableDisable_?.initializeUI();

                ExtensionUIPinCode_?.initializeUI();

                ExtensionUIFan_?.initializeUI();
                ExtensionUIFanSpeed_?.initializeUI("Speed");
                ExtensionUIDirectionSwitch_?.initializeUI("Direction");
                ExtensionUIBreezeSwitch_?.initializeUI("Breeze");
                ExtensionUIBreezeSpeed_?.initializeUI("Breeze Speed");
                ExtensionUILight_?.initializeUI("Light");
                ExtensionUILightSwitch_?.initializeUI("Light");
                ExtensionUIUpLight_?.initializeUI("Up Light");
                ExtensionUIUpLightSwitch_?.initializeUI("Up Light");
                ExtensionUIDownLight_?.initializeUI("Down Light");
                ExtensionUIDownLightSwitch_?.initializeUI("Down Light");
                ExtensionUIOscillateSwitch_?.initializeUI("Oscillate");
                ExtensionUISleepTime_?.initializeUI("Sleep Timer");
                ExtensionUIPreset_?.initializeUI("Presets");
            }

            // Set after the batch, so updateUI triggers initialization only until this has
            // completed once.
            extender.isInitialized = true;
        }

        /// <summary>
        /// Refreshes every control's display unless the owner reports an error, is still
        /// initializing, or is unlicensed. In those cases it returns without changing anything. The
        /// enable/disable control is not refreshed here. The tile changes only through
        /// enableDisableUI.
        /// </summary>
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke(String.Format("{0} ({1}) updateUI -> Base._hasError -> {2}, initializing -> {3}, isLicensed -> {4}, isEnabled -> {5}, device.isOn -> {6}", "DEBUG", device.Name, extender.Base._hasError, extender.initializing, extender.isLicensed, extender.isEnabled, device.isOn));

                if (extender.Base._hasError || extender.initializing || !extender.isLicensed)
                {
                    return;
                }

                // Lazy initialization covers paths that reach updateUI before Link has run
                // updateUIInitialize.
                if (!extender.isInitialized)
                {
                    updateUIInitialize();
                }

                onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::updateUI() -> Close Feedback -> '" + deviceSettings.uiCloseFeedback + "'  uiClose -> '" + deviceSettings.uiOpenFeedback);

                using (extender.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    ExtensionUIPinCode_?.updateUI(true, true);

                    ExtensionUIFan_?.updateUI(true, true);
                    ExtensionUIFanSpeed_?.updateUI(true, true);
                    ExtensionUIDirectionSwitch_?.updateUI(true, true);
                    ExtensionUIBreezeSwitch_?.updateUI(true, true);
                    ExtensionUIBreezeSpeed_?.updateUI(true, true);
                    ExtensionUILight_?.updateUI(true, true);
                    ExtensionUILightSwitch_?.updateUI(true, true);
                    ExtensionUIUpLight_?.updateUI(true, true);
                    ExtensionUIUpLightSwitch_?.updateUI(true, true);
                    ExtensionUIDownLight_?.updateUI(true, true);
                    ExtensionUIDownLightSwitch_?.updateUI(true, true);
                    ExtensionUIOscillateSwitch_?.updateUI(true, true);
                    ExtensionUISleepTime_?.updateUI(true, true);
                    ExtensionUIPreset_?.updateUI(true, true);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("(" + device.Name + ") Exception CPLLCSDKDeviceFan::updateUI()", e);
            }
        }

        /// <summary>
        /// Rebuilds the tile whenever the enable/disable control changes.
        /// </summary>
        private void onEnableDisableValueChanged(bool state)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) onEnableDisableValueChanged -> {2}", "DEBUG", device.Name, state));
            enableDisableUI(state);
        }

        /// <summary>
        /// Runs when the pin control locks. It refreshes hasPin, and when the settings have neither
        /// a close nor an open action, it forces the power toggle's value to true before resetting
        /// its display.
        /// </summary>
        private void pinLocked()
        {
            onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::pinLocked()");
            deviceSettings.hasPin = ExtensionUIPinCode_.hasPinCode;

            if (!deviceSettings.hasClose && !deviceSettings.hasOpen)
            {
                ExtensionUIFan_.Value = true;
            }

            ExtensionUIFan_?.resetUi();
        }

        /// <summary>
        /// Runs when the pin control unlocks. It writes the fan toggle's label to Label_ST and
        /// refreshes hasPin. Under the same no-close/no-open condition, it sets the toggle's value
        /// to false before resetting it.
        /// </summary>
        private void pinUnLocked()
        {
            onConsole?.Invoke("(" + device.Name + ") CPLLCSDKDeviceFan::pinUnLocked()");
            (extender.Properties["Label_ST"] as SOLNOTECProperty<string>).Value = ExtensionUIFan_.getLabel();
            deviceSettings.hasPin = ExtensionUIPinCode_.hasPinCode;

            if (!deviceSettings.hasClose && !deviceSettings.hasOpen)
            {
                ExtensionUIFan_.Value = false;
            }

            ExtensionUIFan_.resetUi();
        }

        /// <summary>
        /// Any press on the fan toggle extends the pin control's timer, when a pin control exists.
        /// </summary>
        private void onFanButtonPressed()
        {
            ExtensionUIPinCode_?.timerExtend();
        }

        /// <summary>
        /// Applies the tile-only expression and label that the fan toggle reports. Label_FD and
        /// Label_ST get the same label in one batch.
        /// </summary>
        private void onStateChanged(string uiTileOnly, string label)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onStateChanged() d.isDevice -> {2}", "DEBUG", device.Name, deviceSettings.isDevice));

            using (extender.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                (extender.Properties["UITileOnly"] as SOLNOTECProperty<string>).Value = uiTileOnly;
                (extender.Properties["Label_FD"] as SOLNOTECProperty<string>).Value = label;
                (extender.Properties["Label_ST"] as SOLNOTECProperty<string>).Value = label;
            }
        }

        /// <summary>
        /// Every user handler below returns early when the settings do not mark this as a device,
        /// so control changes then never reach the device.
        /// </summary>
        private void onFanValueChanged(bool value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanValueChanged() -> {2} d.isDevice -> {3}", "DEBUG", device.Name, value, deviceSettings.isDevice));

            if (!deviceSettings.isDevice) { return; }

            // True turns the fan on and false turns it off.
            if (value)
                device.setOn();
            else
                device.setOff();
        }

        private void onFanSpeedValueChanged(long value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanSpeedValueChanged() -> {2} d.isDevice -> {3}", "DEBUG", device.Name, value, deviceSettings.isDevice));

            if (!deviceSettings.isDevice) { return; }

            // The speed value is passed to the device unchanged.
            device.setFanSpeed(value);
            ExtensionUIFan_?.setValue(device.isOn);     // the command may switch the fan on: its power control follows
        }

        private void onFanDirectionValueChanged(bool value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanDirectionValueChanged() d.isDevice -> {2}, ->  {3}", "DEBUG", device.Name, deviceSettings.isDevice, value));

            if (!deviceSettings.isDevice) { return; }

            device.setFanDirection(value);
        }

        private void onFanBreezeValueChanged(bool value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanDirectionValueChanged() d.isDevice -> {2}, ->  {3}", "DEBUG", device.Name, deviceSettings.isDevice, value));

            if (!deviceSettings.isDevice) { return; }

            // Passes the breeze switch state to the device.
            device.setFanBreeze(value);
        }

        private void onFanBreezeSpeedValueChanged(long value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanBreezeSpeedValueChanged() -> {2} d.isDevice -> {3}", "DEBUG", device.Name, value, deviceSettings.isDevice));

            if (!deviceSettings.isDevice) { return; }

            // The breeze speed value is passed to the device unchanged.
            device.setFanBreezeSpeed(value);
        }

        /// <summary>
        /// Sets the main light's on state before its level. Any nonzero value turns it on, and 0
        /// turns it off, then the level is set as a fraction. For example, 45 becomes 0.45, and 0
        /// turns it off with level 0.0.
        /// </summary>
        private void onFanLightLevelValueChanged(long value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanLightLevelValueChanged() -> {2}", "DEBUG", device.Name, value));

            if (!deviceSettings.isDevice) { return; }

            if (value != 0)
                device.setLightOn(device.light);
            else
                device.setLightOff(device.light);

            // The division uses 100.0 so the result is a fraction. Integer division would turn 45
            // into 0.
            device.setLightLevel(device.light, value / 100.0);
        }

        /// <summary>
        /// Used for a light without dimming: the switch only turns the main light on or off.
        /// </summary>
        private void onFanLightValueChanged(bool value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanLightValueChanged() -> {2}", "DEBUG", device.Name, value));

            if (!deviceSettings.isDevice) { return; }

            if (value)
                device.setLightOn(device.light);
            else
                device.setLightOff(device.light);
        }

        /// <summary>
        /// Same on-then-level sequence as the main light, applied to the up light.
        /// </summary>
        private void onFanUpLightLevelValueChanged(long value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanUpLightLevelValueChanged() -> {2}", "DEBUG", device.Name, value));

            if (!deviceSettings.isDevice) { return; }

            if (value != 0)
                device.setLightOn(device.upLight);
            else
                device.setLightOff(device.upLight);

            device.setLightLevel(device.upLight, value / 100.0);
        }

        /// <summary>
        /// On/off only, for an up light without dimming.
        /// </summary>
        private void onFanUpLightValueChanged(bool value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanUpLightValueChanged() -> {2}", "DEBUG", device.Name, value));

            if (!deviceSettings.isDevice) { return; }

            if (value)
                device.setLightOn(device.upLight);
            else
                device.setLightOff(device.upLight);
        }

        /// <summary>
        /// Same on-then-level sequence, applied to the down light.
        /// </summary>
        private void onFanDownLightLevelValueChanged(long value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanDownLightLevelValueChanged() -> {2}", "DEBUG", device.Name, value));

            if (!deviceSettings.isDevice) { return; }

            if (value != 0)
                device.setLightOn(device.downLight);
            else
                device.setLightOff(device.downLight);

            device.setLightLevel(device.downLight, value / 100.0);
        }

        /// <summary>
        /// On/off only, for a down light without dimming.
        /// </summary>
        private void onFanDownLightValueChanged(bool value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanDownLightValueChanged() -> {2}", "DEBUG", device.Name, value));

            if (!deviceSettings.isDevice) { return; }

            if (value)
                device.setLightOn(device.downLight);
            else
                device.setLightOff(device.downLight);
        }

        private void onFanOscillateValueChanged(bool value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanOscillateValueChanged() d.isDevice -> {2}, ->  {3}", "DEBUG", device.Name, deviceSettings.isDevice, value));

            if (!deviceSettings.isDevice) { return; }

            // Passes the oscillate switch state to the device.
            device.setFanOscillate(value);
        }

        /// <summary>
        /// Turns the selected label back into seconds with sleepTimes. "1 HR" sends 3600. A null
        /// label or one not in the table sends 0.
        /// </summary>
        private void onFanSleepTimerValueChanged(string value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanSleepTimerValueChanged() d.isDevice -> {2}, value -> {3}", "DEBUG", device.Name, deviceSettings.isDevice, value));

            if (!deviceSettings.isDevice) { return; }

            device.setFanSleepTimer(sleepTimes.TryGetValue(value ?? string.Empty, out long seconds) ? seconds : 0);
        }

        /// <summary>
        /// Sends the chosen preset name to the device.
        /// </summary>
        private void onFanPresetsValueChanged(string value)
        {
            onConsole?.Invoke(String.Format("{0} ({1}) CPLLCSDKDeviceFan::onFanPresetsValueChanged() d.isDevice -> {2}, value -> {3}", "DEBUG", device.Name, deviceSettings.isDevice, value));

            if (!deviceSettings.isDevice) { return; }

            device.setFanPreset(value);
            ExtensionUIFan_?.setValue(device.isOn);     // the command may switch the fan on: its power control follows
        }
    }
}
