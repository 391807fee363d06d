/*
 * Mirrors one light device into an owner's entity model and turns entity actions back into device
 * commands. Link creates properties and actions that match the device's capabilities (switch,
 * dimming, color temperature, hue and saturation), announces the new definition, pushes the first
 * state with Update and starts polling. Each action handler checks licensing (some also check
 * availability), records any timed change through RampAction, writes the new value to the device,
 * calls a device setter and then refreshes the entity through the matching update method. The
 * fields currentLevel and currentTemperature cache the last published values; they serve as ramp
 * start points and as the base for step-by-step changes. Link must run before Update or any
 * handler, because those cast properties and actions that only Link creates.
 */
#region Using directives

using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Definitions;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

#endregion



namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Holds one owner and one device for its whole life; every member reads them through getOwner
    /// and getDevice.
    /// </summary>
    public class CPLLCSDKDeviceLight : ICPLLCDevice
    {
        public Action<double> onIntensityChanged;
        /// <summary>
        /// Only Link reads this, to seed propLightVariant, so it must be set before Link for the
        /// property to carry it.
        /// </summary>
        private LightTypeVariant variant;
        /// <summary>
        /// Raw handler behind onConsole; it is stored as given and filtered only when read.
        /// </summary>
        private Action<string> consoleHandler;
        /// <summary>
        /// Receives a context message and the caught exception from the try/catch blocks; when it
        /// is null, those exceptions are swallowed without a trace.
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Raised by setOnOff with the requested state, after the device call and the intensity
        /// refresh.
        /// </summary>
        public Action<bool> onStateChanged;
        /// <summary>
        /// Keyed by transition property name, with at most one timer per name; each timer's
        /// callback clears that name's LevelTransition. Every access happens under a lock on the
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<string, SOLNOTECTimer> transitionTimers = new Dictionary<string, SOLNOTECTimer>();
        private SOLNOTECLightDevice lightDevice;
        private ICPLLCOwner owner;
        /// <summary>
        /// One timer shared by intensity stepping and temperature stepping, so starting any
        /// stepping session replaces whichever one is running.
        /// </summary>
        private SOLNOTECTimer rampTimer;
        /// <summary>
        /// Last intensity seen by updateIntensity; it is the start point for intensity ramps and
        /// the base for the 0.01 steps.
        /// </summary>
        private double currentLevel;
        /// <summary>
        /// Built by setupTemperature and null until then, so the Kelvin handlers and
        /// updateTemperature depend on the device being CCT capable and linked.
        /// </summary>
        private DriverEntityValueRange temperatureRange;
        /// <summary>
        /// Last device T value mirrored by updateTemperature; it is the ramp start point and the
        /// base for Kelvin steps.
        /// </summary>
        private long currentTemperature;

        /// <summary>
        /// Sets owner and device before anything else and then turns off hasUi when the owner has
        /// settings; a null owner throws here, because owner.Settings is read directly.
        /// </summary>
        public CPLLCSDKDeviceLight(ICPLLCOwner owner, SOLNOTECLightDevice device)
        {
            this.setOwner(owner);
            this.setDevice(device);
            if (owner.Settings != null)
                owner.Settings.hasUi = false;
        }

        public LightTypeVariant Variant
        {
            get { return variant; }
            set { variant = value; }
        }

        /// <summary>
        /// The null-conditional plus '?? true' hands out the handler when the owner is testing or
        /// when there is no owner, and null otherwise. Because every caller writes
        /// onConsole?.Invoke(...), a null result also skips building the interpolated message, so
        /// logging costs nothing outside testing.
        /// </summary>
        public Action<string> onConsole
        {
            get { return getOwner()?.isTesting ?? true ? consoleHandler : null; }
            set { consoleHandler = value; }
        }

        internal SOLNOTECLightDevice getDevice()
        {
            return lightDevice;
        }

        internal void setDevice(SOLNOTECLightDevice device)
        {
            lightDevice = device;
        }

        internal ICPLLCOwner getOwner()
        {
            return owner;
        }

        internal void setOwner(ICPLLCOwner value)
        {
            owner = value;
        }

        private SOLNOTECTimer getRampTimer()
        {
            return rampTimer;
        }

        /// <summary>
        /// The previous timer is disposed before the field changes, so a new up/down session on
        /// intensity or temperature stops any earlier session, whatever its direction.
        /// </summary>
        private void setRampTimer(SOLNOTECTimer timer)
        {
            rampTimer?.Dispose();   // a new ramp replaces a running one
            rampTimer = timer;
        }

        /// <summary>
        /// Order matters: availability, online and variant come first, the switch is always set up,
        /// capability-specific setups follow, and the color-set action is built last so it can
        /// reference the hue, saturation and temperature properties created before it. Any
        /// exception stops the remaining steps and is reported through onException.
        /// </summary>
        public void Link()
        {
            onConsole?.Invoke(
                $"{nameof(CPLLCSDKDeviceLight)}.{nameof(Link)}: {getDevice().Name} - isDimmable={getDevice().isDimmable}, isColor={getDevice().isColor}, isCCT={getDevice().isCCT}");

            try
            {
                // Created without a value; Update or licenseStateChanged fills it in later.
                getOwner().Properties[SOLNOTECProperties.propAvailable] = new SOLNOTECProperty<bool>(getOwner(), SOLNOTECProperties.propAvailable);
                getOwner().Properties[SOLNOTECProperties.propOnline] = new SOLNOTECProperty<bool>(getOwner(), SOLNOTECProperties.propOnline) {Value = true};
                getOwner().Properties[SOLNOTECProperties.propLightVariant] = new SOLNOTECProperty<LightTypeVariant>(getOwner(), SOLNOTECProperties.propLightVariant) {Value = Variant};

                // Always runs, so propState exists for every light, including lights that only
                // switch.
                setupSwitch();
                if (getDevice().isDimmable) setupDimmable();
                if (getDevice().isCCT) setupTemperature();
                if (getDevice().isColor) setupColor();
                // The tuning mode property exists only for CCT or color lights; updateHue,
                // updateSaturation and updateTemperature write it, which is why those are only
                // reached for these categories.
                if (getDevice().isCCT || getDevice().isColor)
                {
                    getOwner().Properties[SOLNOTECProperties.propTuningMode] = new SOLNOTECProperty<LightTunableTuningMode>(getOwner(), SOLNOTECProperties.propTuningMode);
                    setupColorSet();
                }

                // Raised after every property and action has been registered, so the new
                // definition includes all of them.
                getOwner().Entity.RaiseDefinitionChangedEvent();

                // The first state push happens before polling starts, so the entity has values
                // before the first poll.
                Update();
                getOwner().startPolling();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"handleStateChange: setting up the definition for the '{getDevice().Name}' device caused an exception", ex);
            }
        }

        /// <summary>
        /// Copies the license state straight into availability; it casts propAvailable, so it works
        /// only after Link has created that property.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>) getOwner().Properties[SOLNOTECProperties.propAvailable]).Value = state;
        }

        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"handleStateChange: setting up attributes for light device '{getDevice().Name}'...");
        }

        /// <summary>
        /// Stops polling first and then disposes the stepping timer and every pending transition
        /// timer. The dictionary is emptied under the same lock the ramp code uses.
        /// </summary>
        public void Dispose()
        {
            getOwner().stopPolling();
            getRampTimer()?.Dispose();

            lock (transitionTimers)
            {
                foreach (SOLNOTECTimer i in transitionTimers.Values) i.Dispose();
                transitionTimers.Clear();
            }
        }

        /// <summary>
        /// Publishes a timed change as a LevelTransition. A name that is not a property (the device
        /// lacks that capability) is ignored. Any pending transition for the name is cleared first.
        /// Only a positive duration publishes a new transition, together with a timer that clears
        /// it again. Example: target 0.8, duration 2000, from 0.3 gives LevelTransition(0.8, 2000,
        /// 0.3); a null or 0 duration only clears.
        /// </summary>
        private void RampAction(string name, double target, long? duration, double? from = null)
        {
            onConsole?.Invoke(
                $"{nameof(CPLLCSDKDeviceLight)}.{nameof(RampAction)}: {getDevice().Name} - name='{name}', target='{target}', duration='{SOLNOTECAction.getLongDisplay(duration)}'");
            if (!getOwner().Properties.ContainsKey(name))
                return;

            RampAction(name);

            // GetValueOrDefault turns null into 0, so a null duration and a non-positive duration
            // both skip publishing.
            if (duration.GetValueOrDefault() > 0L)
            {
                ((SOLNOTECProperty<LevelTransition>) getOwner().Properties[name]).Value = new LevelTransition(target, duration.Value, from);

                lock (transitionTimers)
                {
                    // The name has no entry at this point, because RampAction(name) above disposed
                    // and removed it. The callback runs the clearing overload, which also removes
                    // this timer.
                    transitionTimers[name] = new SOLNOTECTimer(delegate { RampAction(name); }, duration.Value, false, true);
                }
            }
        }

        /// <summary>
        /// Clearing overload, called directly before each new ramp and from a transition timer's
        /// callback. It disposes and forgets the timer and then resets the property. It casts the
        /// property without checking it exists, which holds because timers are only created after
        /// the ContainsKey check.
        /// </summary>
        private void RampAction(string name)
        {
            onConsole?.Invoke($"{nameof(CPLLCSDKDeviceLight)}.{nameof(RampAction)}: {getDevice().Name} - name='{name}'...");
            lock (transitionTimers)
            {
                if (transitionTimers.TryGetValue(name, out SOLNOTECTimer timer))
                {
                    timer.Dispose();
                    transitionTimers.Remove(name);
                }
            }

            SOLNOTECProperty<LevelTransition> transition = (SOLNOTECProperty<LevelTransition>) getOwner().Properties[name];
            // Writes only when a transition is set, so clearing an idle property changes nothing.
            if (transition.Value != null) transition.Value = null;
        }

        /// <summary>
        /// Step size is one device unit expressed relative to the scale's span. Example: deviceMin
        /// 0 and deviceMax 360 give 1/360, about 0.00278. A zero or negative span falls back to
        /// 0.01.
        /// </summary>
        private static DriverEntityValueRelativeRange getScaleRange(SOLNOTECScale scale)
        {
            double span = scale.deviceMax - scale.deviceMin;
            return new DriverEntityValueRelativeRange(span > 0 ? 1 / span : 0.01);
        }

        /// <summary>
        /// Does nothing for devices without polling. Otherwise, between beginExtension and
        /// endExtension, it registers a step named after handleInitialization and the device's
        /// polling, and endExtension receives the caller's func.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                if (!getDevice().hasPolling)
                    return;

                onConsole?.Invoke(
                    $"{nameof(CPLLCSDKDeviceLight)}.{nameof(establishAttributes)}: {getDevice().Name} - isTesting='{getOwner().isTesting}', Model='{getDevice().Model}', ID='{getDevice().ID}', SOLNOTEC='{getOwner()}'");
                getOwner().beginExtension(false, false);

                getOwner().nd.addStep(nameof(handleInitialization));
                getOwner().nd.addPolling(getDevice());

                getOwner().endExtension(func);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"handleStateChange: setting up attributes for the '{getDevice().Name}' device caused an exception", ex);
            }
        }

        public void establishActions()
        {
        }

        /// <summary>
        /// Only writes a console line.
        /// </summary>
        public void establishEvents()
        {
            onConsole?.Invoke(
                $"{nameof(CPLLCSDKDeviceLight)}.{nameof(establishEvents)}: {getDevice().Name} - SOLNOTEC='{getOwner()}'");
        }

        /// <summary>
        /// Starts polling again; Link also starts polling, so both entry points end with polling
        /// running.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(
                    $"handleStateChange: handling initialization for light device '{getDevice().Name}'...");
                getOwner().startPolling();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"handleStateChange: handling initialization for light device '{getDevice().Name}'...", ex);
            }
        }

        /// <summary>
        /// Only writes a console line; the state refresh lives in Update, which differs only in
        /// capitalisation.
        /// </summary>
        public void update()
        {
            try
            {
                onConsole?.Invoke(
                    $"{nameof(CPLLCSDKDeviceLight)}.{nameof(update)}: {getDevice().Name} - Requested update to device state, isOn='{getDevice().isOn}'...");
            }
            catch (Exception ex)
            {
                onException?.Invoke($"handleStateChange: updating the '{getDevice().Name}' device caused an exception", ex);
            }
        }

        /// <summary>
        /// Pulls device state into entity properties. It does nothing while unlicensed.
        /// Availability is always written; the remaining properties only when the device is
        /// available. Which properties are refreshed depends on the light category and, for tunable
        /// color lights, on the current mode.
        /// </summary>
        public void Update()
        {
            onConsole?.Invoke(
                $"{nameof(CPLLCSDKDeviceLight)}.{nameof(Update)}: {getDevice().Name} - LightCategory='{getDevice().LightCategory}', I='{getDevice().I}', isLicensed='{getOwner().isLicensed}', isOn='{getDevice().isOn}', Mode='{getDevice().Mode}', isAvailable='{getDevice().isAvailable}'");

            if (!getOwner().isLicensed)
                return;

            try
            {
                // All writes inside this block form one batch that ends when the using block
                // disposes it.
                using (getOwner().Entity.PropertyChangeTracker.StartBatchedUpdate())
                {
                    ((SOLNOTECProperty<bool>) getOwner().Properties[SOLNOTECProperties.propAvailable]).Value = getDevice().isAvailable;

                    // Returning here still disposes the batch, so the availability change is
                    // published on its own.
                    if (!getDevice().isAvailable)
                        return;

                    switch (getDevice().LightCategory)
                    {
                        // Switched lights have no intensity properties, so only the on/off state
                        // is copied.
                        case SOLNOTECLightCat.switched:
                            ((SOLNOTECProperty<bool>) getOwner().Properties[SOLNOTECProperties.propState]).Value = getDevice().isOn;
                            break;

                        case SOLNOTECLightCat.dimmable:
                            updateIntensity();
                            break;

                        case SOLNOTECLightCat.dimmableTunable:
                            updateIntensity();
                            updateTemperature();
                            break;

                        case SOLNOTECLightCat.colorHSV:
                            updateIntensity();
                            updateHue();
                            updateSaturation();
                            break;

                        // Tunable color lights refresh either the HSV set or the white-temperature
                        // set, depending on the device mode; any other mode refreshes nothing
                        // beyond availability.
                        case SOLNOTECLightCat.colorHSVTunable:
                            switch (getDevice().Mode)
                            {
                                case SOLNOTECLightMode.hsv:
                                    updateIntensity();
                                    updateHue();
                                    updateSaturation();
                                    break;

                                case SOLNOTECLightMode.cct:
                                    updateIntensity();
                                    updateTemperature();
                                    break;
                            }

                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke($"handleStateChange: updating the '{getDevice().Name}' device caused an exception", ex);
            }
        }

        /// <summary>
        /// Builds one action that can set several values together. Hue and saturation parameters
        /// are added only for color lights, the temperature parameter only for CCT lights, and
        /// intensity and time always. event_FullColorPropertyUpdate handles it.
        /// </summary>
        private void setupColorSet()
        {
            onConsole?.Invoke($"handleStateChange: setting up the COLOR - SET action for light device '{getDevice().Name}'...");
            getOwner().Actions[SOLNOTECAction.actActionColorSet] = new SOLNOTECAction(getOwner(), SOLNOTECAction.actActionColorSet);

            if (getDevice().isColor)
            {
                getOwner().Actions[SOLNOTECAction.actActionColorSet].AddParameter<double>(SOLNOTECProperties.propHueName, null, SOLNOTECProperties.propHue, null, true, true, null, null);
                getOwner().Actions[SOLNOTECAction.actActionColorSet].AddParameter<double>(SOLNOTECProperties.propSaturationName, null, SOLNOTECProperties.propSaturation, null, true, true, null, null);
            }

            getOwner().Actions[SOLNOTECAction.actActionColorSet].AddParameter<double>(SOLNOTECProperties.propIntensityName, null, SOLNOTECProperties.propIntensity, null, true, true, null, null);

            if (getDevice().isCCT)
                getOwner().Actions[SOLNOTECAction.actActionColorSet].AddParameter<long>(
                    SOLNOTECProperties.propTemperatureName, SOLNOTECProperties.propTemperature, null, null, true, true, SOLNOTECProperties.unitKelvins, null);

            getOwner().Actions[SOLNOTECAction.actActionColorSet].AddParameter<long>(SOLNOTECProperties.propTime, null, null, null, true, true, SOLNOTECProperties.unitMilliseconds, null);

            // Create is called after every AddParameter, and the handler is attached after Create;
            // the other action setups follow the same order.
            getOwner().Actions[SOLNOTECAction.actActionColorSet].Create();
            getOwner().Actions[SOLNOTECAction.actActionColorSet].onExecuted += event_FullColorPropertyUpdate;
        }

        /// <summary>
        /// Hue and saturation are published as relative ranges whose step comes from the device
        /// scales through getScaleRange. Each ramping property is tied to its range through
        /// relativeRange. Transition properties carry timed changes, and the two set actions read a
        /// new level and a time in milliseconds.
        /// </summary>
        private void setupColor()
        {
            onConsole?.Invoke($"handleStateChange: setting up color properties for dimmable light device '{getDevice().Name}'...");
            getOwner().Properties[SOLNOTECProperties.propHue] = new SOLNOTECProperty<DriverEntityValueRelativeRange>(getOwner(), SOLNOTECProperties.propHue)
                                                        {Value = getScaleRange(getDevice().HScale)};
            getOwner().Properties[SOLNOTECProperties.propSaturation] = new SOLNOTECProperty<DriverEntityValueRelativeRange>(getOwner(), SOLNOTECProperties.propSaturation)
                                                               {Value = getScaleRange(getDevice().SScale)};
            getOwner().Properties[SOLNOTECProperties.propSaturationRamping] = new SOLNOTECProperty<double>(getOwner(), SOLNOTECProperties.propSaturationRamping,
                                                                                                relativeRange: SOLNOTECProperties.propSaturation);
            getOwner().Properties[SOLNOTECProperties.propHueRamping] = new SOLNOTECProperty<double>(getOwner(), SOLNOTECProperties.propHueRamping, relativeRange: SOLNOTECProperties.propHue);

            getOwner().Properties[SOLNOTECProperties.propHueTransition] = new SOLNOTECProperty<LevelTransition>(getOwner(), SOLNOTECProperties.propHueTransition);
            getOwner().Properties[SOLNOTECProperties.propSaturationTransition] = new SOLNOTECProperty<LevelTransition>(getOwner(), SOLNOTECProperties.propSaturationTransition);

            getOwner().Actions[SOLNOTECAction.actActionHueSet] = new SOLNOTECAction(getOwner(), SOLNOTECAction.actActionHueSet);
            getOwner().Actions[SOLNOTECAction.actActionHueSet].AddParameter<double>(SOLNOTECProperties.propNewLevel, null, SOLNOTECProperties.propHue, null, false, false, null, null);
            getOwner().Actions[SOLNOTECAction.actActionHueSet].AddParameter<long>(SOLNOTECProperties.propTime, null, null, null, true, true, SOLNOTECProperties.unitMilliseconds, null);
            getOwner().Actions[SOLNOTECAction.actActionHueSet].Create();
            getOwner().Actions[SOLNOTECAction.actActionHueSet].onExecuted += event_HueSet;

            getOwner().Actions[SOLNOTECAction.actActionSaturationSet] = new SOLNOTECAction(getOwner(), SOLNOTECAction.actActionSaturationSet);
            getOwner().Actions[SOLNOTECAction.actActionSaturationSet].AddParameter<double>(SOLNOTECProperties.propNewLevel, null, SOLNOTECProperties.propSaturation, null, false, false, null, null);
            getOwner().Actions[SOLNOTECAction.actActionSaturationSet].AddParameter<long>(SOLNOTECProperties.propTime, null, null, null, true, true, SOLNOTECProperties.unitMilliseconds, null);
            getOwner().Actions[SOLNOTECAction.actActionSaturationSet].Create();
            getOwner().Actions[SOLNOTECAction.actActionSaturationSet].onExecuted += event_SaturationSet;
        }

        /// <summary>
        /// Publishes the device's S value only while the light is on, so an off light keeps its
        /// last shown saturation. The tuning mode is set to Color in both cases.
        /// </summary>
        private void updateSaturation()
        {
            onConsole?.Invoke($"handleStateChange: executing the Set Saturation action for the '{getDevice().Name}' device caused an exception, stored saturation s='{getDevice().S}', isOn='{getDevice().isOn}', isLicensed='{getOwner().isLicensed}', isOn='{getDevice().isOn}'...");
            if (getDevice().isOn)
                ((SOLNOTECProperty<double>) getOwner().Properties[SOLNOTECProperties.propSaturationRamping]).Value = getDevice().S;
            ((SOLNOTECProperty<LightTunableTuningMode>) getOwner().Properties[SOLNOTECProperties.propTuningMode]).Value = LightTunableTuningMode.Color;
        }

        /// <summary>
        /// Same pattern as updateSaturation, for hue: H is published only while on, and the tuning
        /// mode always becomes Color.
        /// </summary>
        private void updateHue()
        {
            onConsole?.Invoke($"handleStateChange: executing the Set Hue action for the '{getDevice().Name}' device, stored hue h='{getDevice().H}', isOn='{getDevice().isOn}', isLicensed='{getOwner().isLicensed}', isOn='{getDevice().isOn}'...");
            if (getDevice().isOn)
                ((SOLNOTECProperty<double>) getOwner().Properties[SOLNOTECProperties.propHueRamping]).Value = getDevice().H;
            ((SOLNOTECProperty<LightTunableTuningMode>) getOwner().Properties[SOLNOTECProperties.propTuningMode]).Value = LightTunableTuningMode.Color;
        }

        private double getCurrentLevel()
        {
            return currentLevel;
        }

        private void setCurrentLevel(double level)
        {
            currentLevel = level;
        }

        /// <summary>
        /// Intensity is a relative range with step 0.01. Ramp sets a level over an optional time,
        /// while LightUp and LightDown take a command value that selects a single step, a start or
        /// a stop.
        /// </summary>
        private void setupDimmable()
        {
            onConsole?.Invoke($"handleStateChange: setting up dimmable properties for light device '{getDevice().Name}'...");
            getOwner().Properties[SOLNOTECProperties.propIntensity] = new SOLNOTECProperty<DriverEntityValueRelativeRange>(getOwner(), SOLNOTECProperties.propIntensity)
                                                              {Value = new DriverEntityValueRelativeRange(0.01)};
            getOwner().Properties[SOLNOTECProperties.propIntensityRamping] =
                new SOLNOTECProperty<double>(getOwner(), SOLNOTECProperties.propIntensityRamping, relativeRange: SOLNOTECProperties.propIntensity);
            getOwner().Properties[SOLNOTECProperties.propIntensityTransition] = new SOLNOTECProperty<LevelTransition>(getOwner(), SOLNOTECProperties.propIntensityTransition);

            getOwner().Actions[SOLNOTECAction.actActionRamp] = new SOLNOTECAction(getOwner(), SOLNOTECAction.actActionRamp);
            getOwner().Actions[SOLNOTECAction.actActionRamp].AddParameter<double>(SOLNOTECProperties.propNewLevel, null, SOLNOTECProperties.propIntensity, null, false, false, null, null);
            getOwner().Actions[SOLNOTECAction.actActionRamp].AddParameter<long>(SOLNOTECProperties.propTime, null, null, null, true, true, SOLNOTECProperties.unitMilliseconds, null);
            getOwner().Actions[SOLNOTECAction.actActionRamp].Create();
            getOwner().Actions[SOLNOTECAction.actActionRamp].onExecuted += event_Ramp;

            // Light Level Fade Up Action
            getOwner().Actions[SOLNOTECAction.actActionLightUp] = new SOLNOTECAction(getOwner(), SOLNOTECAction.actActionLightUp);
            getOwner().Actions[SOLNOTECAction.actActionLightUp].AddEnumParameter<CommandFunction>(SOLNOTECProperties.propCommand, SOLNOTECProperties.paramCommandDescr);
            getOwner().Actions[SOLNOTECAction.actActionLightUp].Create();
            getOwner().Actions[SOLNOTECAction.actActionLightUp].onExecuted += event_LightUp;

            // Light Level Fade Down Action
            getOwner().Actions[SOLNOTECAction.actActionLightDown] = new SOLNOTECAction(getOwner(), SOLNOTECAction.actActionLightDown);
            getOwner().Actions[SOLNOTECAction.actActionLightDown]
                 .AddEnumParameter<CommandFunction>(SOLNOTECProperties.propCommand,
                                                    SOLNOTECProperties.paramCommandDescr);
            getOwner().Actions[SOLNOTECAction.actActionLightDown].Create();
            getOwner().Actions[SOLNOTECAction.actActionLightDown].onExecuted += event_LightDown;
        }

        public void updateIntensity()
        {
            onConsole?.Invoke(
                $"{nameof(CPLLCSDKDeviceLight)}.{nameof(updateIntensity)}: {getDevice().Name} - I='{getDevice().I}', isLicensed='{getOwner().isLicensed}', isOn='{getDevice().isOn}'");

            if (getDevice().isOn)
                ((SOLNOTECProperty<double>) getOwner().Properties[SOLNOTECProperties.propIntensityRamping]).Value = getDevice().I;
            else
                ((SOLNOTECProperty<double>) getOwner().Properties[SOLNOTECProperties.propIntensityRamping]).Value = 0;
            ((SOLNOTECProperty<bool>) getOwner().Properties[SOLNOTECProperties.propState]).Value = getDevice().isOn && getDevice().I > 0;

            setCurrentLevel(getDevice().I);
            onIntensityChanged?.Invoke(getDevice().I);
        }

        private void setIntensity(double level, long? time = null)
        {
            try
            {
                onConsole?.Invoke(
                    $"{nameof(CPLLCSDKDeviceLight)}: {getDevice().Name} - ActionName='{SOLNOTECAction.actActionRamp}', GUID='{SOLNOTECAction.getDoubleDisplay(level)}', T2L='{SOLNOTECAction.getLongDisplay(time)}', isLicensed='{getOwner().isLicensed}'");
                RampAction(SOLNOTECProperties.propIntensityTransition, level, time, getCurrentLevel());

                getDevice().I = level;
                getDevice().TT = time ?? 0;

                getDevice().setI();
                updateIntensity();
            }
            catch (Exception ex)
            {
                onException?.Invoke("handleStateChange: setting the intensity caused an exception", ex);
            }
        }

        /// <summary>
        /// Creates propState and attaches the on/off handlers to the actions that SOLNOTECAction.UI
        /// returns for this owner.
        /// </summary>
        private void setupSwitch()
        {
            onConsole?.Invoke($"handleStateChange: setting up switch properties for light device '{getDevice().Name}'...");
            getOwner().Properties[SOLNOTECProperties.propState] = new SOLNOTECProperty<bool>(getOwner(), SOLNOTECProperties.propState);
            SOLNOTECAction.UI(getOwner(), SOLNOTECAction.actActionLightOn).onExecuted += event_LightOn;
            SOLNOTECAction.UI(getOwner(), SOLNOTECAction.actActionLightOff).onExecuted += event_LightOff;
        }

        private void setOnOff(bool state)
        {
            try
            {
                onConsole?.Invoke(
                    $"{nameof(CPLLCSDKDeviceLight)}.{nameof(setOnOff)}: {getDevice().Name} - property='{SOLNOTECProperties.propState}', isOn='{getDevice().isOn}', state='{state}', isLicensed='{getOwner().isLicensed}'");

                if (!((SOLNOTECProperty<bool>) getOwner().Properties[SOLNOTECProperties.propAvailable]).Value || !getOwner().isLicensed)
                    return;

                ((SOLNOTECProperty<bool>) getOwner().Properties[SOLNOTECProperties.propState]).Value = state;
                getDevice().TT = 0L;

                if (state)
                    getDevice().setOn();
                else
                    getDevice().setOff();

                if (getDevice().isDimmable)
                    updateIntensity();

                onStateChanged?.Invoke(state);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"handleStateChange: switching the '{getDevice().Name}' device caused an exception", ex);
            }
        }

        /// <summary>
        /// Reads every parameter as nullable, so an absent parameter means "leave unchanged". The
        /// debug text is built only in testing mode.
        /// </summary>
        private void event_FullColorPropertyUpdate(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                double? hue = SOLNOTECAction.getDoubleNull(parameters, SOLNOTECProperties.propHueName);
                double? saturation = SOLNOTECAction.getDoubleNull(parameters, SOLNOTECProperties.propSaturationName);
                double? intensity = SOLNOTECAction.getDoubleNull(parameters, SOLNOTECProperties.propIntensityName);
                long? temperature = SOLNOTECAction.getLongNull(parameters, SOLNOTECProperties.propTemperatureName);
                long? transition = SOLNOTECAction.getLongNull(parameters, SOLNOTECProperties.propTime);

                string message = "";
                if (getOwner().isTesting)
                {
                    message =
                        $", hue='{SOLNOTECAction.getDoubleDisplay(hue)}', saturation='{SOLNOTECAction.getDoubleDisplay(saturation)}', intensity='{SOLNOTECAction.getDoubleDisplay(intensity)}', Kelvins='{SOLNOTECAction.getLongDisplay(temperature)}', T2L='{SOLNOTECAction.getLongDisplay(transition)}'" +
                        $", licensed='{getOwner().isLicensed}'";
                    onConsole?.Invoke(
                        $"{nameof(CPLLCSDKDeviceLight)}.{nameof(event_FullColorPropertyUpdate)}: {getDevice().Name} - parameters='{message}'");
                }

                if (!getOwner().isLicensed)
                    return;
                if (!((SOLNOTECProperty<bool>) getOwner().Properties[SOLNOTECProperties.propAvailable]).Value)
                    return;
                // Nullable comparisons are false for null, so only an explicit time 0 together
                // with intensity 0 on an off light is dropped; a null time lets the same request
                // through.
                if (transition == 0 && intensity == 0 && !getDevice().isOn)
                    return;

                // All property writes for this action form one batch.
                using (getOwner().Entity.PropertyChangeTracker.StartBatchedUpdate())
                {
                    getDevice().TT = transition ?? 0L;
                    // A missing intensity keeps the device's current I, and the intensity ramp is
                    // recorded only when an intensity was sent.
                    getDevice().I = intensity ?? getDevice().I;
                    if (intensity != null)
                        RampAction(SOLNOTECProperties.propIntensityTransition, getDevice().I, transition, getCurrentLevel());

                    // Branch order sets precedence: hue or saturation wins, then temperature, and
                    // otherwise intensity only. A request carrying both hue and temperature
                    // therefore ignores the temperature.
                    if (hue != null || saturation != null)
                    {
                        // Ramps start from the device's H and S before they are overwritten below.
                        if (hue != null)
                            RampAction(SOLNOTECProperties.propHueTransition, hue.Value, transition, getDevice().H);
                        if (saturation != null)
                            RampAction(SOLNOTECProperties.propSaturationTransition, saturation.Value, transition, getDevice().S);

                        getDevice().H = hue ?? getDevice().H;
                        getDevice().S = saturation ?? getDevice().S;
                        getDevice().setHSV();

                        updateHue();
                        updateSaturation();

                        updateIntensity();
                    }
                    else if (temperature != null)
                    {
                        RampAction(SOLNOTECProperties.propTemperatureTransition, temperature.Value, transition, getCurrentTemperature());
                        getDevice().T = (int) temperature.Value;
                        getDevice().setTV();
                        updateIntensity();

                        updateTemperature();
                    }
                    else
                    {
                        getDevice().setI();
                        updateIntensity();
                    }
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke($"handleStateChange: processing a full color property update for the '{getDevice().Name}' device caused an exception", ex);
            }
        }


        /// <summary>
        /// Checks licensing but not availability. The ramp starts from the old H, and updateHue
        /// runs before setH, so the entity already shows the new hue if the device call throws.
        /// </summary>
        private void event_HueSet(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                if (!getOwner().isLicensed)
                    return;

                double hue = SOLNOTECAction.getDouble(parameters, SOLNOTECProperties.propNewLevel);
                long? transition = SOLNOTECAction.getLongNull(parameters, SOLNOTECProperties.propTime);

                onConsole?.Invoke(
                    $"{nameof(CPLLCSDKDeviceLight)}: {getDevice().Name} - ActionName='{SOLNOTECAction.actActionHueSet}', GUID='{SOLNOTECAction.getDoubleDisplay(hue)}', T2L='{SOLNOTECAction.getLongDisplay(transition)}', isLicensed='{getOwner().isLicensed}'");
                RampAction(SOLNOTECProperties.propHueTransition, hue, transition, getDevice().H);
                getDevice().H = hue;
                getDevice().TT = transition ?? 0;

                updateHue();
                getDevice().setH();
            }
            catch (Exception ex)
            {
                onException?.Invoke("handleStateChange: executing the Set Hue action caused an exception", ex);
            }
        }

        /// <summary>
        /// Same flow as event_HueSet, for saturation: licensing check, ramp from the old S, entity
        /// refresh and then the device call.
        /// </summary>
        private void event_SaturationSet(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                if (!getOwner().isLicensed)
                    return;

                double saturation = SOLNOTECAction.getDouble(parameters, SOLNOTECProperties.propNewLevel);
                long? transition = SOLNOTECAction.getLongNull(parameters, SOLNOTECProperties.propTime);

                onConsole?.Invoke(
                    $"{nameof(CPLLCSDKDeviceLight)}.{nameof(SOLNOTECAction.actActionSaturationSet)}: {getDevice().Name} - ActionName='{SOLNOTECAction.actActionSaturationSet}', Saturation='{SOLNOTECAction.getDoubleDisplay(saturation)}', T2L='{SOLNOTECAction.getLongDisplay(transition)}', isLicensed='{getOwner().isLicensed}'");
                RampAction(SOLNOTECProperties.propSaturationTransition, saturation, transition, getDevice().S);
                getDevice().S = saturation;
                getDevice().TT = transition ?? 0;
                updateSaturation();

                getDevice().setS();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"handleStateChange: executing the Set Saturation action for the '{getDevice().Name}' device caused an exception", ex);
            }
        }

        /// <summary>
        /// Checks availability before licensing, then leaves the ramp, the device write and the
        /// refresh to setIntensity.
        /// </summary>
        private void event_Ramp(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                if (!((SOLNOTECProperty<bool>) getOwner().Properties[SOLNOTECProperties.propAvailable]).Value)
                    return;

                if (!getOwner().isLicensed)
                    return;

                double level = SOLNOTECAction.getDouble(parameters, SOLNOTECProperties.propNewLevel);
                long? time = SOLNOTECAction.getLongNull(parameters, SOLNOTECProperties.propTime);

                setIntensity(level, time);
            }
            catch (Exception ex)
            {
                onException?.Invoke("handleStateChange: executing the Ramp action caused an exception", ex);
            }
        }

        /// <summary>
        /// valIncrease requests one 0.01 step, capped at 1. valStart uses the device's own ramp
        /// when hasIntRamp is set and otherwise starts the local timer. valStop stops whichever of
        /// the two applies. Any other command is ignored. Example: currentLevel 0.995 gives Min(1,
        /// 1.005) = 1.
        /// </summary>
        private void event_LightUp(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            if (!getOwner().isLicensed)
                return;

            string command = parameters[SOLNOTECProperties.propCommand].ToString();
            if (command == SOLNOTECAction.valIncrease)
            {
                setIntensity(Math.Min(1, getCurrentLevel() + 0.01));
                return;
            }

            if (command == SOLNOTECAction.valStart)
            {
                if (getDevice().hasIntRamp)
                {
                    getDevice().setIntUp();
                    return;
                }

                // setRampTimer disposes any previous session, including a temperature session,
                // before this one begins.
                setRampTimer(new SOLNOTECTimer(250, true, true));
                getRampTimer().onTimedout += updateUpTimed;
                return;
            }

            if (command != SOLNOTECAction.valStop)
                return;
            if (getDevice().hasIntRamp)
            {
                getDevice().setIntStop();
                return;
            }

            getRampTimer()?.Dispose();
        }

        /// <summary>
        /// Timer step for fading up; it does nothing once currentLevel has reached 1, but the timer
        /// keeps firing until a stop command.
        /// </summary>
        private void updateUpTimed()
        {
            if (getCurrentLevel() >= 1)
                return;

            setIntensity(getCurrentLevel() + 0.01);
        }

        /// <summary>
        /// Mirror of event_LightUp. A single step is requested by the same valIncrease value; the
        /// direction comes from the action, and the result is floored at 0.
        /// </summary>
        private void event_LightDown(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            if (!getOwner().isLicensed)
                return;

            string command = parameters[SOLNOTECProperties.propCommand].ToString();
            if (command == SOLNOTECAction.valIncrease)
            {
                setIntensity(Math.Max(0, getCurrentLevel() - 0.01));
                return;
            }

            if (command == SOLNOTECAction.valStart)
            {
                if (getDevice().hasIntRamp)
                {
                    getDevice().setIntDown();
                    return;
                }

                setRampTimer(new SOLNOTECTimer(250, true, true));
                getRampTimer().onTimedout += updateDownTimed;
                return;
            }

            if (command != SOLNOTECAction.valStop)
                return;
            if (getDevice().hasIntRamp)
            {
                getDevice().setIntStop();
                return;
            }

            getRampTimer()?.Dispose();
        }

        /// <summary>
        /// Timer step for fading down; it does nothing once currentLevel is 0 or below.
        /// </summary>
        private void updateDownTimed()
        {
            if (getCurrentLevel() <= 0)
                return;

            setIntensity(getCurrentLevel() - 0.01);
        }

        /// <summary>
        /// The on and off actions share setOnOff, so both go through its availability and licensing
        /// checks.
        /// </summary>
        private void event_LightOn(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            setOnOff(true);
        }

        private void event_LightOff(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            setOnOff(false);
        }

        /// <summary>
        /// Checks licensing only, then leaves ramping, the device write and the refresh to
        /// setTemperature.
        /// </summary>
        private void event_KelvinSet(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            if (!getOwner().isLicensed)
                return;

            long temperature = SOLNOTECAction.getLong(parameters, SOLNOTECProperties.propNewLevel);
            long? time = SOLNOTECAction.getLongNull(parameters, SOLNOTECProperties.propTime);

            setTemperature(temperature, time);
        }

        /// <summary>
        /// valIncrease adds one StepSize when currentTemperature is below Maximum; with StepSize
        /// 100, 2700 becomes 2800. valStart uses the device ramp when hasCCTRamp is set and
        /// otherwise starts the local timer. valStop stops whichever of the two applies.
        /// </summary>
        private void event_KelvinUp(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            if (!getOwner().isLicensed)
                return;

            string command = parameters[SOLNOTECProperties.propCommand].ToString();

            if (command == SOLNOTECAction.valIncrease)
            {
                // The fallbacks 1000 for Maximum and for StepSize apply only when the range leaves
                // them null.
                if (getCurrentTemperature() < (getTemperatureRange().Maximum ?? 1000))
                    setTemperature(getCurrentTemperature() + ((long) (getTemperatureRange().StepSize ?? 1000)));

                return;
            }

            if (command == SOLNOTECAction.valStart)
            {
                if (getDevice().hasCCTRamp)
                {
                    getDevice().setCCTUp();
                    return;
                }

                setRampTimer(new SOLNOTECTimer(250, true, true));
                getRampTimer().onTimedout += tempUpTimed;
                return;
            }

            if (command == SOLNOTECAction.valStop)
            {
                if (getDevice().hasCCTRamp)
                {
                    getDevice().setCCTStop();
                    return;
                }

                getRampTimer()?.Dispose();
            }
        }

        /// <summary>
        /// Timer step for warming up; it does nothing once currentTemperature reaches Maximum,
        /// falling back to 1000.
        /// </summary>
        private void tempUpTimed()
        {
            if (getCurrentTemperature() >= (getTemperatureRange().Maximum ?? 1000))
                return;

            setTemperature(getCurrentTemperature() + ((long) (getTemperatureRange().StepSize ?? 1000)));
        }

        /// <summary>
        /// Mirror of event_KelvinUp: one StepSize down while above Minimum, falling back to 500,
        /// and the same start and stop handling as the other stepping actions.
        /// </summary>
        private void event_KelvinDown(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            if (!getOwner().isLicensed)
                return;

            string command = parameters[SOLNOTECProperties.propCommand].ToString();

            if (command == SOLNOTECAction.valIncrease)
            {
                if (getCurrentTemperature() > (getTemperatureRange().Minimum ?? 500))
                    setTemperature(getCurrentTemperature() - ((long) (getTemperatureRange().StepSize ?? 1000)));

                return;
            }

            if (command == SOLNOTECAction.valStart)
            {
                if (getDevice().hasCCTRamp)
                {
                    getDevice().setCCTDown();
                    return;
                }

                setRampTimer(new SOLNOTECTimer(250, true, true));
                getRampTimer().onTimedout += tempDownTimed;
                return;
            }

            if (command != SOLNOTECAction.valStop)
                return;
            if (getDevice().hasCCTRamp)
            {
                getDevice().setCCTStop();
                return;
            }

            getRampTimer()?.Dispose();
        }

        /// <summary>
        /// Timer step for cooling down; it does nothing once currentTemperature is at or below
        /// Minimum, falling back to 3000.
        /// </summary>
        private void tempDownTimed()
        {
            if (getCurrentTemperature() <= (getTemperatureRange().Minimum ?? 3000))
                return;

            setTemperature(getCurrentTemperature() - ((long) (getTemperatureRange().StepSize ?? 1000)));
        }

        private DriverEntityValueRange getTemperatureRange()
        {
            return temperatureRange;
        }

        private void setTemperatureRange(DriverEntityValueRange range)
        {
            temperatureRange = range;
        }

        private long getCurrentTemperature()
        {
            return currentTemperature;
        }

        private void setCurrentTemperature(long temperature)
        {
            currentTemperature = temperature;
        }

        /// <summary>
        /// The range comes from the device's cct minimum and maximum, with 100 as the third
        /// argument, and is kept in temperatureRange for the Kelvin handlers. The ramping property
        /// is tied to propTemperature and carries Kelvin units.
        /// </summary>
        private void setupTemperature()
        {
            onConsole?.Invoke($"handleStateChange: setting up color temperature properties for light device '{getDevice().Name}'...");
            setTemperatureRange(new DriverEntityValueRange(getDevice().cct.min, getDevice().cct.max, 100));
            getOwner().Properties[SOLNOTECProperties.propTemperature] = new SOLNOTECProperty<DriverEntityValueRange>(getOwner(), SOLNOTECProperties.propTemperature, units: SOLNOTECProperties.unitKelvins) {Value = getTemperatureRange()};

            getOwner().Properties[SOLNOTECProperties.propTemperatureRamping] = new SOLNOTECProperty<long>(getOwner(), SOLNOTECProperties.propTemperatureRamping, SOLNOTECProperties.propTemperature, units: SOLNOTECProperties.unitKelvins);
            getOwner().Properties[SOLNOTECProperties.propTemperatureTransition] = new SOLNOTECProperty<LevelTransition>(getOwner(), SOLNOTECProperties.propTemperatureTransition);

            // KelvinSet takes a new Kelvin level and an optional time; KelvinUP and KelvinDOWN
            // take the same command values as the light level actions.
            getOwner().Actions[SOLNOTECAction.actActionKelvinSet] = new SOLNOTECAction(getOwner(), SOLNOTECAction.actActionKelvinSet);
            getOwner().Actions[SOLNOTECAction.actActionKelvinSet].AddParameter<long>(SOLNOTECProperties.propNewLevel, SOLNOTECProperties.propTemperature, null, null, false, false, SOLNOTECProperties.unitKelvins, null);
            getOwner().Actions[SOLNOTECAction.actActionKelvinSet].AddParameter<long>(SOLNOTECProperties.propTime, null, null, null, true, true, SOLNOTECProperties.unitMilliseconds, null);
            getOwner().Actions[SOLNOTECAction.actActionKelvinSet].Create();
            getOwner().Actions[SOLNOTECAction.actActionKelvinSet].onExecuted += event_KelvinSet;

            getOwner().Actions[SOLNOTECAction.actActionKelvinUP] = new SOLNOTECAction(getOwner(), SOLNOTECAction.actActionKelvinUP);
            getOwner().Actions[SOLNOTECAction.actActionKelvinUP].AddEnumParameter<CommandFunction>(SOLNOTECProperties.propCommand, SOLNOTECProperties.paramCommandDescr);
            getOwner().Actions[SOLNOTECAction.actActionKelvinUP].Create();
            getOwner().Actions[SOLNOTECAction.actActionKelvinUP].onExecuted += event_KelvinUp;

            getOwner().Actions[SOLNOTECAction.actActionKelvinDOWN] = new SOLNOTECAction(getOwner(), SOLNOTECAction.actActionKelvinDOWN);
            getOwner().Actions[SOLNOTECAction.actActionKelvinDOWN].AddEnumParameter<CommandFunction>(SOLNOTECProperties.propCommand, SOLNOTECProperties.paramCommandDescr);
            getOwner().Actions[SOLNOTECAction.actActionKelvinDOWN].Create();
            getOwner().Actions[SOLNOTECAction.actActionKelvinDOWN].onExecuted += event_KelvinDown;
        }

        /// <summary>
        /// Publishes T only while on, but always copies it into currentTemperature and sets the
        /// tuning mode to White. The log line reads temperatureRange, so this needs
        /// setupTemperature to have run.
        /// </summary>
        public void updateTemperature()
        {
            onConsole?.Invoke(
                $"{nameof(CPLLCSDKDeviceLight)}.{nameof(updateTemperature)}: {getDevice().Name} - tv='{getCurrentTemperature()}', temp='{getDevice().T}, isOn='{getDevice().isOn}', min='{getTemperatureRange().Minimum}', max='{getTemperatureRange().Maximum}', isLicensed='{getOwner().isLicensed}', isOn='{getDevice().isOn}'");

            if (getDevice().isOn)
                ((SOLNOTECProperty<long>) getOwner().Properties[SOLNOTECProperties.propTemperatureRamping]).Value = getDevice().T;
            setCurrentTemperature(getDevice().T);
            ((SOLNOTECProperty<LightTunableTuningMode>) getOwner().Properties[SOLNOTECProperties.propTuningMode]).Value = LightTunableTuningMode.White;
        }

        /// <summary>
        /// The ramp starts from currentTemperature before it changes. The setpoint is narrowed to
        /// int for the device, and a null time becomes 0. updateTemperature runs before setT, so
        /// the entity and the cache already hold the new value if the device call throws.
        /// </summary>
        private void setTemperature(long setpt, long? time = null)
        {
            try
            {
                onConsole?.Invoke(
                    $"{nameof(CPLLCSDKDeviceLight)}.{nameof(setTemperature)}: {getDevice().Name} - ActionName='{SOLNOTECProperties.propTemperatureRamping}', GUID='{SOLNOTECAction.getLongDisplay(time)}', isLicensed='{getOwner().isLicensed}'");
                RampAction(SOLNOTECProperties.propTemperatureTransition, setpt, time, getCurrentTemperature());
                getDevice().T = (int) setpt;
                getDevice().TT = time ?? 0L;

                updateTemperature();
                getDevice().setT();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"handleStateChange: setting the temperature for the '{getDevice().Name}' device caused an exception", ex);
            }
        }
    }
}
