/*
 * Builds an HVAC panel from child elements chosen by the device's capability flags: a thermostat,
 * a humidity display, mode, fan, swing and smart drop-downs, and a sync button. The constructor
 * gives these children consecutive instance ids. Each lifecycle call (attributes, properties,
 * actions, events, UI creation, initialisation and updates) is passed on to whichever children
 * exist. Link wires the children's callbacks back to this class, which turns them into device
 * commands. Every user action fires onButtonPressed, but commands reach the device only when
 * settings.isDevice is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.UI;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Newtonsoft.Json;

namespace SOLNOTEC.SDK.Extension
{
    public partial class CPLLCSDKExtensionUIHVAC : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// The same object as device, held with its HVAC type so that capability flags, current
        /// values and commands can be used.
        /// </summary>
        private CPLLCHVACDevice hvac { get; set; }
        /// <summary>
        /// Created in every case, unlike the optional children below, and handled in Dispose and
        /// Link.
        /// </summary>
        private CPLLCSDKExtensionUIPrompts prompts { get; set; }

        /// <summary>
        /// Holds either a double or a long thermostat, depending on hvac.isCentigrade; sendTemp
        /// reads the matching getter.
        /// </summary>
        private IThermostat thermostat { get; set; }
        private CPLLCSDKExtensionUITextDisplay displayHumidity { get; set; }

        private CPLLCSDKExtensionUIDropDown uiMode { get; set; }

        private CPLLCSDKExtensionUIDropDown uiFanmode { get; set; }

        private CPLLCSDKExtensionUIDropDown uiSwing { get; set; }

        private CPLLCSDKExtensionUIDropDown uiSmart { get; set; }

        private CPLLCSDKExtensionUIButton uiSync { get; set; }

        public const int totalIDs = 5;

        /// <summary>
        /// Receives (icon, label) from getIcon and getLabel. Both are empty strings when there is
        /// no thermostat.
        /// </summary>
        public Action<string, string> onStateChanged;

        /// <summary>
        /// Fired by doButtonPress for every user action, whether or not settings.isDevice allows
        /// the command to run.
        /// </summary>
        public Action onButtonPressed;

        public CPLLCSDKExtensionUIHVAC(ICPLLCOwner owner, CPLLCHVACDevice device, CPLLCSDKDeviceSettings settings, int id, bool isList = false)
        {
            this.owner = owner;
            this.device = device;
            this.settings = settings;
            this.setType(settings.coverType);
            this.instanceIndex = id;
            this.instanceList = isList;

            Prefix = XUI.prefix + "E";

            hvac = device;

            // The prompts and the thermostat both get the starting id, because id is advanced only
            // after the thermostat.
            prompts = new CPLLCSDKExtensionUIPrompts(owner, hvac, settings, id);

            // Ids are handed out in a fixed order, skipping absent features. For example, starting
            // at 10 with a thermostat that uses 3 ids, humidity gets 13 and mode gets 14; with no
            // fan, swing then gets 15.
            if (hvac.hasThermostat)
            {
                if (hvac.isCentigrade)
                {
                    thermostat = new CPLLCSDKExtensionUIThermostat<double>(owner, hvac, settings, id);
                }
                else
                {
                    thermostat = new CPLLCSDKExtensionUIThermostat<long>(owner, hvac, settings, id);
                }
                id += thermostat.totalIDs;
            }

            if (hvac.hasHumidity)
            {
                // Each optional child gets its own subType letter and the next free id.
                displayHumidity = new CPLLCSDKExtensionUITextDisplay(owner, subType("H"), id, 1);
                id++;
            }

            if (hvac.hasModes)
            {
                uiMode = new CPLLCSDKExtensionUIDropDown(owner, subType("M"), id, settings) { SequenceName = XUI.Mode };
                id++;
            }

            if (hvac.hasFan)
            {
                uiFanmode = new CPLLCSDKExtensionUIDropDown(owner, subType("F"), id, settings) { SequenceName = XUI.Fan };
                id++;
            }

            if (hvac.hasSwing)
            {
                uiSwing = new CPLLCSDKExtensionUIDropDown(owner, subType("S"), id, settings) { SequenceName = XUI.Swing };
                id++;
            }

            if (hvac.hasSmart)
            {
                uiSmart = new CPLLCSDKExtensionUIDropDown(owner, subType("T"), id, settings) { SequenceName = XUI.Smart };
                id++;
            }

            if (hvac.hasSync)
            {
                // The sync button is defined inline with fixed text "SYNC" and icon "sync.png";
                // initializeUI sets the same text and icon again.
                var button = new CPLLCSDKUIXButton() { active = true, icon = "sync.png", text = "SYNC", uiFeedback = "SYNC", uiText = "SYNC", noAttributes = true };
                uiSync = new CPLLCSDKExtensionUIButton(owner, null, id, button) { usePress = false, usePressed = false, ignoreType = true, hasEvent = false };
                id++;
            }
        }

        /// <summary>
        /// Falls back to an empty string when there is no thermostat or it returns null, so callers
        /// never receive null.
        /// </summary>
        public string getLabel()
        {
            var thermo = thermostat;
            if (thermo != null)
            {
                return thermo.getLabel() ?? string.Empty;
            }

            return string.Empty;
        }

        public string getFB()
        {
            return getLabel();
        }

        public string getIcon()
        {
            var thermo = thermostat;
            if (thermo != null)
            {
                return thermo.getIcon() ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Disposes only the children that were created; each one is checked for null first.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "dispose");

            var p = prompts;
            if (p != null)
            {
                p.Dispose();
            }

            if (thermostat != null)
            {
                thermostat.Dispose();
            }

            if (displayHumidity != null)
            {
                displayHumidity.Dispose();
            }

            if (uiMode != null)
            {
                uiMode.Dispose();
            }

            if (uiFanmode != null)
            {
                uiFanmode.Dispose();
            }

            if (uiSwing != null)
            {
                uiSwing.Dispose();
            }

            if (uiSmart != null)
            {
                uiSmart.Dispose();
            }

            if (uiSync != null)
            {
                uiSync.Dispose();
            }
        }

        /// <summary>
        /// Runs the base Link before wiring the children. Children get onException as it is at this
        /// moment, since a delegate is copied on assignment. If onException is set after Link, the
        /// children keep the old handler.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format("HL." + XUI.Link, Id, Name, isTesting));

            base.Link(isTesting);

            var p = prompts;
            if (p != null)
            {
                p.onConsole = forwardConsole;
                p.onException = onException;
            }

            var thermo = thermostat;
            if (thermo != null)
            {
                thermo.onConsole = forwardConsole;
                thermo.onException = onException;
                // Setpoint changes from the thermostat are sent to the heat, cool and auto device
                // commands through sendTemp.
                thermo.onHeatSetpointChanged = handleHeat;
                thermo.onCoolSetpointChanged = handleCool;
                thermo.onAutoSetpointChanged = handleAuto;
            }

            var dh = displayHumidity;
            if (dh != null)
            {
                dh.onConsole = forwardConsole;
                dh.onException = onException;
            }

            hookEvent(uiMode, handleEventMode);
            hookEvent(uiFanmode, handleEventFanMode);
            hookEvent(uiSwing, handleEventSwingMode);
            hookEvent(uiSmart, handleEventSmartMode);

            if (uiSync != null)
            {
                uiSync.onConsole = forwardConsole;
                uiSync.onException = onException;
                uiSync.onButtonPressed = handleBtnSync;
            }
        }

        /// <summary>
        /// Drop-downs the device does not support are null and are skipped.
        /// </summary>
        void hookEvent(CPLLCSDKExtensionUIDropDown ui, Action<string> handler)
        {
            if (ui == null)
            {
                return;
            }

            ui.onConsole = forwardConsole;
            ui.onException = onException;
            ui.onValueChanged = handler;
        }

        /// <summary>
        /// Reads the thermostat's current setpoint before the press is handled, and widens the long
        /// reading to double for non-centigrade units. It is reached only through thermostat
        /// callbacks, so the thermostat exists here.
        /// </summary>
        private void sendTemp(Action<double> action)
        {
            onConsole?.Invoke(string.Format("HTU." + XUI.sendValue, Id, Name, settings.isDevice));
            double value = hvac.isCentigrade ? thermostat.getDouble() : thermostat.getLong();

            doButtonPress(() => { action(value); });
        }

        /// <summary>
        /// Unlike the other drop-down handlers, a mode change first updates the thermostat's mode
        /// and UI locally, then sends the command and reports the new icon and label. Any exception
        /// goes to onException instead of escaping.
        /// </summary>
        private void handleEventMode(string value)
        {
            try
            {
                onConsole?.Invoke(string.Format("HT." + XUI.triggerButton, Id, Name, value, settings.isDevice));

                thermostat?.setMode(value, false);

                thermostat?.updateUI(true, true);

                doButtonPress(() => { handleMode(value); });

                onStateChanged?.Invoke(getIcon(), getLabel());
            }
            catch (Exception e)
            {
                onException?.Invoke(Id + XUI.identifier + Name + " triggerButton " + value + " failed", e);
            }
        }

        /// <summary>
        /// Notifies onButtonPressed first, then runs the device command only when settings.isDevice
        /// is true; otherwise the action is dropped.
        /// </summary>
        private void doButtonPress(Action action)
        {
            onButtonPressed?.Invoke();
            if (settings.isDevice)
            {
                action();
            }
        }

        /// <summary>
        /// The humidity display and prompts take no part in attributes here.
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format("HA." + XUI.establishAttributes, Id, Name, settings.hasUi));

            thermostat?.establishAttributes();
            
            uiMode?.establishAttributes();
            
            uiFanmode?.establishAttributes();
            
            uiSwing?.establishAttributes();
            
            uiSmart?.establishAttributes();
            
            uiSync?.establishAttributes();
        }

        /// <summary>
        /// Drop-downs are seeded with the device's current values rather than with saved defaults.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("HR." + XUI.retrieveAttributes, Id, Name, isDevice));
            thermostat?.retrieveAttributes();

            uiMode?.retrieveAttributes(hvac.currentMode);

            uiFanmode?.retrieveAttributes(hvac.currentFanMode);

            uiSwing?.retrieveAttributes(hvac.currentSwing);

            uiSmart?.retrieveAttributes(hvac.currentSmart);

            uiSync?.retrieveAttributes();
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishProperties");

            thermostat?.establishProperties(hvac.heat, hvac.cool);

            displayHumidity?.establishProperties();

            // Choices come from the keys of the device's mode dictionaries, and setAvailable is
            // called before each drop-down's establishProperties.
            uiMode?.setAvailable(hvac.modes.Keys.ToList());
            uiMode?.establishProperties();

            uiFanmode?.setAvailable(hvac.fanModes.Keys.ToList());
            uiFanmode?.establishProperties();

            uiSwing?.setAvailable(hvac.swingModes.Keys.ToList());
            uiSwing?.establishProperties();

            uiSmart?.setAvailable(hvac.smartModes.Keys.ToList());
            uiSmart?.establishProperties();

            uiSync?.establishProperties();
        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("HS." + XUI.establishActions, Id, Name, isDevice));

            thermostat?.establishActions();

            uiMode?.establishActions();

            uiFanmode?.establishActions();

            uiSwing?.establishActions();

            uiSmart?.establishActions();

            uiSync?.establishActions();
        }

        public override void establishEvents()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishEvents");

            thermostat?.establishEvents();
            uiMode?.establishEvents();
            uiFanmode?.establishEvents();
            uiSwing?.establishEvents();
            uiSmart?.establishEvents();
            uiSync?.establishEvents();

            // Marked only after every existing child has registered its events.
            hasEvent = true;
        }

        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke(string.Format("EP." + XUI.createUI, Id, Name, indent));

            // Concatenating a null string gives an empty string in C#, so a missing thermostat or
            // humidity display adds nothing.
            return thermostat?.createUI(indent) + displayHumidity?.createUI(indent) + createButtonSection(indent);
        }

        string createButtonSection(int indent)
        {
            onConsole?.Invoke(string.Format("EP." + XUI.createUI, Id, Name, indent));
            var buttons = new List<CPLLCSDKExtensionUIBase> { uiMode, uiFanmode, uiSwing, uiSmart, uiSync }.Where(ui => ui != null).ToList();
            // Up to three buttons make one group. More are split with the first group no smaller
            // than the second: 4 gives 2 + 2, and 5 gives (5 + 1) / 2 = 3, then 2.
            var total = buttons.Count <= 3 ? buttons.Count : (buttons.Count + 1) / 2;

            return createButtonGroup(buttons.Take(total), indent) + createButtonGroup(buttons.Skip(total), indent);
        }

        string createButtonGroup(IEnumerable<CPLLCSDKExtensionUIBase> items, int indent)
        {
            onConsole?.Invoke(string.Format("BG." + XUI.createUI, Id, Name, indent));

            var buttonGroup = items.ToList();
            var count = buttonGroup.Count;
            // An empty group yields no begin or end markup, so three or fewer buttons produce a
            // single group.
            if (count == 0)
            {
                return string.Empty;
            }

            return CPLLCSDKUIX.uiButtonGroupBegin(indent)
                + string.Concat(buttonGroup.Select(ui => ui.createUI(indent)))
                + CPLLCSDKUIX.uiButtonGroupEnd(indent);
        }

        /// <summary>
        /// Fills in the humidity text and sync button that have no initializeUI call. Setting hasUi
        /// stops updateUI from initialising again.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "initializeUI");

            thermostat?.initializeUI();

            displayHumidity?.setText(XUI.Humidity, humidityText(), string.Empty, string.Empty);

            uiMode?.initializeUI();
            uiFanmode?.initializeUI();
            uiSwing?.initializeUI();
            uiSmart?.initializeUI();

            uiSync?.setButton("SYNC", "sync.png");

            hasUi = true;
        }

        public override void updateDeviceValues()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "updateDeviceValues");

            thermostat?.updateDeviceValues();

            displayHumidity?.setLine(1, humidityText());

            uiMode?.setValue(hvac.currentMode);
            uiFanmode?.setValue(hvac.currentFanMode);
            uiSwing?.setValue(hvac.currentSwing);
            uiSmart?.setValue(hvac.currentSmart);
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "updateUI");

            // The first updateUI initialises lazily if initializeUI has not run yet.
            if (!hasUi)
            {
                initializeUI();
            }

            // Child updates run inside one batched property-change scope, which ends when the
            // using block is disposed.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                thermostat?.updateUI();
                
                uiMode?.updateUI();
                
                uiFanmode?.updateUI();
                
                uiSwing?.updateUI();
                
                uiSmart?.updateUI();

                uiSync?.updateUI();
            }

            // Reported after every update, even when nothing changed.
            onStateChanged?.Invoke(getIcon(), getLabel());
        }

        private string humidityText()
        {
            onConsole?.Invoke(string.Format("HUT." + XUI.updateOnly, Id, Name, hvac.humidity));
            // Math.Round rounds midpoints to the even number, so a fractional humidity of 44.5
            // shows "44%" and 45.5 shows "46%".
            return string.Format("{0}%", Math.Round(hvac.humidity));
        }

        void handleHeat()
        {
            sendTemp(hvac.setHeatTemp);
        }

        void handleCool()
        {
            sendTemp(hvac.setCoolTemp);
        }

        void handleAuto()
        {
            sendTemp(hvac.setAutoTemp);
        }

        /// <summary>
        /// The fan, swing and smart drop-downs and the sync button send commands without the local
        /// thermostat update done for mode.
        /// </summary>
        void handleEventFanMode(string value)
        {
            doButtonPress(() => { handleFanMode(value); });
        }

        void handleEventSwingMode(string value)
        {
            doButtonPress(() => { handleSwingMode(value); });
        }

        void handleEventSmartMode(string value)
        {
            doButtonPress(() => { handleSmartMode(value); });
        }

        void handleBtnSync()
        {
            doButtonPress(() => { hvac.sync(); });
        }
    }
}
