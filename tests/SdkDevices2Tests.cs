/*
 * Tests the SDK's paired devices (shade, cover, entry gate, lock, thermostat, HVAC relays and
 * fireplace) against recording devices. Each test pairs a device with a TestPlatform, drives
 * commands through DriverHost, and checks the calls the device saw. It then changes the device's
 * fields and calls Changed, and checks that the paired entity's properties follow. Hosted wraps
 * SDK behaviours that have no paired class. It defers their actions and events until the
 * configuration applies.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Host;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform;
using Xunit;

namespace SOLNOTEC.SDK.RensaNo.Tests
{
    // A driver author's devices: each records the calls that would go to its hardware.
    sealed class RecShade : SOLNOTECTriStateDevice
    {
        /// <summary>
        /// Commands appended in arrival order, so tests can compare the whole sequence of hardware
        /// calls with one Assert.Equal.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public override void setOpen() => Calls.Add("open");
        public override void setClose() => Calls.Add("close");
        public override void setStop() => Calls.Add("stop");
    }

    /// <summary>
    /// Overrides only open and close. Tests of the entry cover can therefore check that no other
    /// call is made.
    /// </summary>
    sealed class RecCover : SOLNOTECCoverDevice
    {
        public readonly List<string> Calls = new List<string>();
        public override void setOpen() => Calls.Add("open");
        public override void setClose() => Calls.Add("close");
    }

    sealed class RecLock : SOLNOTECLockDevice
    {
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Setting isOn here lets a remote lock show up at once in lock:state, without a separate
        /// Changed call from the test.
        /// </summary>
        public override void setLock() { Calls.Add("lock"); isOn = true; }     // it locks, and says so
        public override void setUnlock() => Calls.Add("unlock");
    }

    /// <summary>
    /// Each call records its argument as text, so setpoints read as in "heat 21.5".
    /// </summary>
    sealed class RecHvac : CPLLCHVACDevice
    {
        public readonly List<string> Calls = new List<string>();
        public override void sendModeCommand(string mode) => Calls.Add("mode " + mode);
        public override void setHeatTemp(double temp) => Calls.Add("heat " + temp);
        public override void setCoolTemp(double temp) => Calls.Add("cool " + temp);
    }

    sealed class RecRelay : SOLNOTECRelayDevice
    {
        public readonly List<string> Calls = new List<string>();
        public override void setOn() => Calls.Add("on");
        public override void setOff() => Calls.Add("off");
    }

    sealed class RecFire : SOLNOTECFirePlaceDevice
    {
        public readonly List<string> Calls = new List<string>();
        public override void setOn() => Calls.Add("on");
        public override void setOff() => Calls.Add("off");
        /// <summary>
        /// The long flame level is written as text, so a level of 3 is recorded as "flame 3".
        /// </summary>
        public override void setFlame(long value) => Calls.Add("flame " + value);
        public override void setFanOn() => Calls.Add("fan on");
        public override void setFanOff() => Calls.Add("fan off");
    }

    /// <summary> A driver author's paired device around an SDK behaviour that has no paired class for it. </summary>
    sealed class Hosted : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Callbacks filled in by the make delegate. Configured runs when configuration applies
        /// with eDict empty. Linked and Updated replace Link and Update.
        /// </summary>
        public Action Configured, Linked, Updated;

        /// <summary>
        /// The make delegate receives this object and the ApplyConfigurationItems delegate. It can
        /// then build its SDK behaviour and establish attributes while the object is still being
        /// constructed.
        /// </summary>
        public Hosted(CPLLCSDKPlatform platform, SOLNOTECBaseDevice device,
            Action<Hosted, DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc> make) : base(platform, device.ID)
        {
            // Device, Base and Entity must be set before make runs, because the behaviour built
            // inside make reads them from this object.
            base.Device = device;
            Base = this;
            Entity = this;
            make(this, ApplyConfigurationItems);
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // The base call runs first so that eDict reflects these values. Configured then fires
            // only when eDict has no entries.
            base.ApplyConfigurationItems(action, stepId, values);
            if (eDict.Count == 0) Configured?.Invoke();
            return handleApplyConfigurationItemsReturn();
        }

        public override void Link() => Linked?.Invoke();
        public override void Update() => Updated?.Invoke();
    }

    public class SdkDevices2Tests
    {
        const string Thermo = ":solnotec-sdk-thermostat100";
        /// <summary>
        /// Shared empty argument set used by Run when a command takes no arguments.
        /// </summary>
        static readonly Dictionary<string, DriverEntityValue> none = new Dictionary<string, DriverEntityValue>();

        /// <summary>
        /// Builds a command argument dictionary with one entry, or two when name2 is given. Passing
        /// name2 without value2 throws at value2.Value, because the nullable has no value.
        /// </summary>
        static Dictionary<string, DriverEntityValue> Arg(string name, DriverEntityValue value, string name2 = null, DriverEntityValue? value2 = null)
        {
            Dictionary<string, DriverEntityValue> args = new Dictionary<string, DriverEntityValue> { { name, value } };
            if (name2 != null) args[name2] = value2.Value;
            return args;
        }

        /// <summary>
        /// Fails the test with the command name as its message when the host reports the command
        /// did not succeed.
        /// </summary>
        static void Run(BaseDriverEntity e, string command, Dictionary<string, DriverEntityValue> args = null) =>
            Assert.True(DriverHost.Run(e, command, args ?? none).Success, command);

        static string Prop(BaseDriverEntity e, string id) => DriverHost.Property(e, id);

        /// <summary>
        /// Polls the property until it equals value or the 5000 timeout passes. On failure the
        /// message shows the property's last value beside the expected one.
        /// </summary>
        static void Follows(BaseDriverEntity e, string property, string value) =>
            Assert.True(DriverHost.WaitFor(() => Prop(e, property) == value, 5000), property + " is " + Prop(e, property) + ", not " + value);

        /// <summary>
        /// The cast assumes the event was created as a ManuallyRaisedEventInstance. Any other event
        /// type throws InvalidCastException here.
        /// </summary>
        static int Raised(BaseDriverEntity e, string id) => ((ManuallyRaisedEventInstance)e.GetEvent(id)).RaiseCount;

        // - - - - shade (tri-state)

        [Fact]
        public void ShadeOpenCloseStopReachTheDeviceAndItsStateComesBack()
        {
            // The zero transition times leave no travel delay between a command and the device
            // call.
            TestPlatform p = new TestPlatform();
            RecShade d = new RecShade { ID = "shade1", Name = "Patio Shade", Model = "T", hasStop = true, transitionOpen = 0, transitionClose = 0 };
            CPLLCSDKPairedShade s = p.Pair(new CPLLCSDKPairedShade(p, d, true), d);

            // Buttons 100, 101 and 102 map to open, stop and close, as the recorded sequence below
            // confirms.
            Run(s, "But102");       // Lower
            Run(s, "But101");       // Stop
            Run(s, "But100");       // Raise
            Assert.Equal(new[] { "close", "stop", "open" }, d.Calls);
            // After the last command, open, the status label reads Opening without any report from
            // the device.
            Assert.Equal("Opening", Prop(s, "Label_ST"));

            d.isOn = true;          // the shade reports itself closed
            p.Changed(d);
            Follows(s, "Label_ST", "Closing");
            // The tile icon and tile markup are read only after the label has followed the
            // device's report.
            Assert.Equal("arrowdown", Prop(s, "UITileOnly"));
            Assert.Contains("<uidefinition", Prop(s, "UITile"));

            Run(s, "toggle");       // a tap on the tile
            // With the shade last reported as isOn, a tile tap sends open.
            Assert.Equal(new[] { "close", "stop", "open", "open" }, d.Calls);
        }

        [Fact]
        public void CoverCloseStopOpenReachTheDevice()
        {
            TestPlatform p = new TestPlatform();
            // A tri-state shade device is paired as a cover here. The cover's buttons reach the
            // same open, stop and close overrides.
            RecShade d = new RecShade { ID = "cover1", Name = "Pergola", Model = "T", hasStop = true, transitionOpen = 0, transitionClose = 0 };
            CPLLCSDKPairedCover c = p.Pair(new CPLLCSDKPairedCover(p, d, true), d);

            Run(c, "But102");
            Run(c, "But101");
            Run(c, "But100");
            Assert.Equal(new[] { "close", "stop", "open" }, d.Calls);
        }

        [Fact]
        public void ShadeAutoCloseOpensAndCountsDownOnItsButton()
        {
            TestPlatform p = new TestPlatform();
            // hasStop is left unset here, unlike the other shade tests.
            RecShade d = new RecShade { ID = "shade2", Name = "Attic Shade", Model = "T", transitionOpen = 0, transitionClose = 0 };
            CPLLCSDKPairedShade s = p.Pair(new CPLLCSDKPairedShade(p, d, true), d);
            // The label is read before the press, because the countdown text is appended to it.
            string label = Prop(s, "But103Label");

            Run(s, "But103");       // Raise, then lower after the set time
            Assert.Equal(new[] { "open" }, d.Calls);
            // Waits for the button label to change into the original label followed by a Lowering
            // countdown.
            Assert.True(DriverHost.WaitFor(() => Prop(s, "But103Label").StartsWith(label + "Lowering :: 00:04:"), 5000), Prop(s, "But103Label"));
        }

        // - - - - entry cover

        static Hosted Entry(SOLNOTECCoverDevice d, long closeSeconds, List<string> calls = null)
        {
            // Builds an entry cover inside a Hosted wrapper. Settings flags are set before the
            // cover is constructed. Attributes and properties are established during construction.
            // Actions, events and initialization wait for Configured. When calls is null, the
            // state and moving callbacks record nothing.
            TestPlatform p = new TestPlatform();
            Hosted h = new Hosted(p, d, (x, f) =>
            {
                x.Settings.hasEvents = true;
                x.Settings.promptTransition = true;
                CPLLCSDKDeviceCover c = new CPLLCSDKDeviceCover(x, d);
                c.onStateChanged = state => calls?.Add("state " + state);
                c.onMoving = moving => calls?.Add("moving " + moving);
                c.establishAttributes(f);
                c.establishProperties();
                // These steps run only after the configuration applies with eDict empty, so
                // actions exist only once CloseTime and OpenTime are known.
                x.Configured = () => { c.establishActions(); c.establishEvents(); c.handleInitialization(); };
                x.Linked = c.Link;
                x.Updated = c.Update;
            });
            p.Pair(h, d);
            // Applying defaults after pairing supplies the travel times. With closeSeconds 1, a
            // close moves through closing before reaching closed.
            DriverHost.ApplyDefaults(h.ConfigurationController, new Dictionary<string, string> { { "CloseTime", closeSeconds.ToString() }, { "OpenTime", "0" } });
            return h;
        }

        [Fact]
        public void EntryCloseGoesThroughClosingToClosedAndRaisesItsEvent()
        {
            RecCover d = new RecCover { ID = "gate1", Name = "Gate", Model = "T", Category = SOLNOTECCoverCat.gate };
            List<string> raised = new List<string>();
            Hosted h = Entry(d, 1, raised);
            // Four states are supported, in this order, once the cover is configured.
            Assert.Equal("[closed, open, opening, closing]", Prop(h, "entry:supportedStates"));

            Run(h, "entry:close");
            // Right after the command the state is already closing. Closed comes only after the
            // one-second close time.
            Assert.Equal("closing", Prop(h, "entry:state"));
            Follows(h, "entry:state", "closed");
            Assert.Equal(1, Raised(h, "closed"));

            Run(h, "entry:toggle");
            Assert.Equal("open", Prop(h, "entry:state"));
            Assert.Equal(new[] { "close", "open" }, d.Calls);
            // Closing reports state True, then moving True; reaching closed reports moving False.
            // The toggle back to open reports state False without any moving entries.
            Assert.Equal(new[] { "state True", "moving True", "moving False", "state False" }, raised);
        }

        [Fact]
        public void EntryIgnoresCommandsWhileTheDeviceIsUnavailable()
        {
            // The plain cover device has no overrides, so only isOn shows whether a command
            // reached it.
            SOLNOTECCoverDevice d = new SOLNOTECCoverDevice { ID = "door1", Name = "Door", Model = "T" };
            Hosted h = Entry(d, 0);
            d.isAvailable = false;
            // Update passes the unavailable state to the entity through the Linked and Updated
            // forwarding in Hosted.
            h.Update();
            Assert.Equal("false", Prop(h, "readyIndicator:isReady"));

            Run(h, "entry:close");
            Assert.False(d.isOn);
            // The close is dropped: isOn stays false and the state stays open.
            Assert.Equal("open", Prop(h, "entry:state"));
        }

        // - - - - lock

        static (CPLLCSDKPairedLock, RecLock, TestPlatform) Lock(bool autoLock, bool tracking)
        {
            // Returns the paired lock, its recording device and the platform, so tests can change
            // the device and call Changed on the same platform.
            TestPlatform p = new TestPlatform();
            RecLock d = new RecLock { ID = "lock1", Name = "Front Door", Model = "T", hasAutoLock = autoLock, hasTracking = tracking };
            return (p.Pair(new CPLLCSDKPairedLock(p, d, true), d), d, p);
        }

        [Fact]
        public void LockAndUnlockReachTheLockAndItsStateAndLastEventComeBack()
        {
            (CPLLCSDKPairedLock l, RecLock d, TestPlatform p) = Lock(false, true);

            Run(l, "lock:lock");
            Follows(l, "lock:state", "locked");
            // A command issued through the entity is recorded as a remote lock in the last lock
            // event.
            Assert.Contains("eventType: lockedRemotely", Prop(l, "lock:lastLockEvent"));

            d.isOn = false;                     // unlocked by hand at the door
            p.Changed(d);
            Follows(l, "lock:state", "unlocked");
            // The trailing comma makes the match exact, so a longer event type starting with
            // "unlocked" would not pass.
            Assert.Contains("eventType: unlocked,", Prop(l, "lock:lastLockEvent"));

            Run(l, "lock:unlock");
            Assert.Equal(new[] { "lock", "unlock" }, d.Calls);
        }

        [Fact]
        public void LockAutoLockAndItsDelayAreSet()
        {
            (CPLLCSDKPairedLock l, _, _) = Lock(true, false);

            // The enable argument is a bool and the delay is a long, read back as the strings
            // "true" and "7".
            Run(l, "lock:setAutoLock", Arg("enable", new DriverEntityValue(true)));
            Run(l, "lock:setAutoLockDelay", Arg("delay", new DriverEntityValue(7L)));
            Assert.Equal("true", Prop(l, "lock:autoLockEnabled"));
            Assert.Equal("7", Prop(l, "lock:autoLockDelay"));
            // The lock was created without privacy support, so no privacy command is registered
            // and GetCommand returns null.
            Assert.Null(l.GetCommand("lock:setPrivacyMode"));     // only what the lock has
        }

        [Fact]
        public void LockReportsOnlyItsAvailabilityWhileUnavailable()
        {
            (CPLLCSDKPairedLock l, RecLock d, TestPlatform p) = Lock(false, false);

            d.isAvailable = false;
            d.isOn = true;
            p.Changed(d);
            Assert.Equal("false", Prop(l, "readyIndicator:isReady"));
            // The device reports isOn, but while it is unavailable the state is not taken up and
            // stays unlocked. Only readyIndicator changes.
            Assert.Equal("unlocked", Prop(l, "lock:state"));
        }

        // - - - - thermostat

        static (CPLLCSDKPairedHVAC, RecHvac, TestPlatform) Thermostat()
        {
            // The heat range runs from 10 to 30 in steps of 0.5. Each mode key maps to the label
            // shown for it. hasThermostat makes the entity register the ids that end in Thermo.
            TestPlatform p = new TestPlatform();
            RecHvac d = new RecHvac { ID = "hvac1", Name = "Hall", Model = "T", hasThermostat = true, isCentigrade = true };
            d.heat = new SOLNOTECRange { min = 10, max = 30, step = 0.5 };
            d.modes["heat"] = "Heat"; d.modes["cool"] = "Cool"; d.modes["off"] = "Off"; d.modes["heat_cool"] = "Heat/Cool";
            return (p.Pair(new CPLLCSDKPairedHVAC(p, d, true), d), d, p);
        }

        [Fact]
        public void ThermostatModeAndHeatSetpointReachTheDeviceAndComeBack()
        {
            (CPLLCSDKPairedHVAC h, RecHvac d, TestPlatform p) = Thermostat();

            // The dropdown sends the mode key, such as "cool", not its label.
            Run(h, "SetDropDown101Value", Arg("value", new DriverEntityValue("cool")));
            Run(h, "SetHeatSetpoint" + Thermo, Arg("value", new DriverEntityValue(21.5)));
            Assert.Equal(new[] { "mode cool", "heat 21.5" }, d.Calls);
            Assert.Equal("21.5", Prop(h, "heatSetpoint" + Thermo));

            d.currentMode = "heat";             // the device reports another mode and setpoint
            d.heat.value = 19;
            p.Changed(d);
            // The label shows the mode's display text from d.modes, Heat, rather than its key.
            Follows(h, "label" + Thermo, "Heat");
            Assert.Equal("Heat", Prop(h, "Header-Icon"));
            Assert.Equal("19", Prop(h, "heatSetpoint" + Thermo));

            d.Calls.Clear();                    // heat/cool with the cool setpoint under the heat one raises it at the device
            Run(h, "SetDropDown101Value", Arg("value", new DriverEntityValue("heat_cool")));
            // Entering heat_cool sends the cool setpoint before the mode.
            Assert.Equal(new[] { "cool 20", "mode heat_cool" }, d.Calls);
            Run(h, "SetDropDown101Value", Arg("value", new DriverEntityValue("off")));
            // Choosing off raises the mode_Off event once. The event's friendly name is
            // lower-case.
            Assert.Equal(1, Raised(h, "mode_Off" + Thermo));
            Assert.Equal("mode_off", h.Events["mode_Off" + Thermo].Friendly);
        }

        [Fact]
        public void ThermostatSendsNothingWhileUnlicensed()
        {
            (CPLLCSDKPairedHVAC h, RecHvac d, _) = Thermostat();
            // Clearing isLicensed on the entity is enough: both commands below still succeed for
            // the host, but neither reaches the device.
            h.isLicensed = false;

            Run(h, "SetHeatSetpoint" + Thermo, Arg("value", new DriverEntityValue(25.0)));
            Run(h, "SetDropDown101Value", Arg("value", new DriverEntityValue("off")));
            Assert.Empty(d.Calls);
        }

        [Fact]
        public void HvacStrikeSwitchesTheChosenRelayOnThenOff()
        {
            TestPlatform p = new TestPlatform();
            RecRelay pump = new RecRelay { Name = "Pump" }, fan = new RecRelay { Name = "Fan" };
            // The HVAC device itself has no overrides. Only the relays handed to setRelays record
            // calls.
            CPLLCHVACDevice d = new CPLLCHVACDevice { ID = "hvac2", Name = "Boiler", Model = "T" };
            Hosted h = p.Pair(new Hosted(p, d, (x, f) =>
            {
                CPLLCSDKDeviceHVAC b = new CPLLCSDKDeviceHVAC(x, d);
                // The relay order given here is the order listed in the Relays property: Fan, then
                // Pump.
                b.setRelays(new[] { fan, pump });
                b.establishAttributes(f);
                b.establishProperties();
                // Only actions are established once configured. This behaviour needs no events.
                x.Configured = b.establishActions;
            }), d);
            Assert.Equal("[Fan, Pump]", Prop(h, "Relays"));     // the values the host sends back

            // The relay is chosen by name. The seconds value sets how long it stays on before off
            // is sent.
            Run(h, "StrikeTime", Arg("Relay", new DriverEntityValue("Pump"), "Seconds", new DriverEntityValue(0.2)));
            Assert.Equal(new[] { "on" }, pump.Calls);
            // The off call arrives later, from the strike's timer, so the test waits for a second
            // recorded call.
            Assert.True(DriverHost.WaitFor(() => pump.Calls.Count == 2, 5000));
            Assert.Equal("off", pump.Calls[1]);

            Run(h, "StrikeTime", Arg("Relay", new DriverEntityValue("Fan"), "Seconds", new DriverEntityValue(0.0)));
            // A zero duration sends neither on nor off.
            Assert.Empty(fan.Calls);            // no time, no strike
        }

        // - - - - fireplace

        [Fact]
        public void FireplacePowerAndFlameReachTheDeviceAndComeBack()
        {
            TestPlatform p = new TestPlatform();
            RecFire d = new RecFire { ID = "fire1", Name = "Lounge Fire", Model = "T", hasSetFlame = true };
            // The flame range is 0 to 5 in steps of 1, so the levels 3, 4 and 2 used below all
            // fall within it.
            d.flame = new SOLNOTECRange { min = 0, max = 5, step = 1 };
            CPLLCSDKPairedFirePlace f = p.Pair(new CPLLCSDKPairedFirePlace(p, d, true), d);

            // Button 31 powers the fire on. The Close35 value carries the flame level.
            Run(f, "But31");
            Run(f, "SetClose35Value", Arg("value", new DriverEntityValue(3L)));
            Assert.Equal(new[] { "on", "flame 3" }, d.Calls);

            d.isOn = true;                      // the fireplace reports itself on, flame 4
            d.flame.value = 4;
            p.Changed(d);
            // The reported level 4 reaches Close35Value as text.
            Follows(f, "Close35Value", "4");
            Assert.Contains("<uidefinition", Prop(f, "/Device/WebXPanel/UI/Base"));

            // With isDevice cleared, the flame value is kept by the UI and not sent to the device.
            // The call list stays as it was.
            f.Settings.isDevice = false;        // not a device: the flame stays with the UI
            Run(f, "SetClose35Value", Arg("value", new DriverEntityValue(2L)));
            Assert.Equal(new[] { "on", "flame 3" }, d.Calls);
        }

        [Fact]
        public void FireplaceFanButtonsSwitchTheFanAndATileTapTheFire()
        {
            TestPlatform p = new TestPlatform();
            RecFire d = new RecFire { ID = "fire2", Name = "Den Fire", Model = "T", hasFan = true };
            CPLLCSDKPairedFirePlace f = p.Pair(new CPLLCSDKPairedFirePlace(p, d, true), d);
            // With hasFan set, button 40's label reads Fan On.
            Assert.Equal("Fan On", Prop(f, "But40Label"));

            Run(f, "But40");
            Run(f, "But41");
            Run(f, "toggle");
            // Buttons 40 and 41 switch the fan on and off. The tile toggle sends on, since the
            // fire has not reported itself on.
            Assert.Equal(new[] { "fan on", "fan off", "on" }, d.Calls);
        }
    }
}
