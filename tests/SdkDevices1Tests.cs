/*
 * Drives the SDK's paired device classes through TestPlatform and DriverHost the way a driver
 * built on the SDK would. Each test pairs a device, applies configuration defaults, runs commands
 * and then reads properties, raised-event counts and the calls the device recorded. Relay and
 * Buttons record what the SDK asks of the hardware. Paired wraps behaviour classes that come
 * without a paired class and finishes their setup from the configuration callback, so Pair comes
 * first in every test. Button commands such as But100 and But101 count from zero, while event ids
 * such as press1 and release3 count from one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Host;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform;
using Xunit;

namespace SOLNOTEC.SDK.RensaNo.Tests
{
    /// <summary> SDK devices of issue 8 (relays, sensors, buttons, lists, events, logic), driven as another driver's author would. </summary>
    public class SdkDevices1Tests
    {
        // - - - - the author's devices: they record what the SDK asks of the hardware

        class Relay : SOLNOTECRelayDevice
        {
            /// <summary>
            /// Calls and isOn change under a lock because some commands switch the relay later,
            /// while the test is polling Made.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public override void setClose() { lock (Calls) Calls.Add("on"); isOn = true; }
            public override void setOpen() { lock (Calls) Calls.Add("off"); isOn = false; }
            /// <summary>
            /// Copies the calls under the lock so each poll sees a fixed snapshot.
            /// </summary>
            public string[] Made { get { lock (Calls) return Calls.ToArray(); } }
        }

        class Buttons : SOLNOTECListButtonsDevice
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Records the zero-based index and the item's values joined with |, so pressing the
            /// second item of a Music|note list gives 1:Music|note.
            /// </summary>
            public override void setPress(int index, string[] values) { lock (Calls) Calls.Add(index + ":" + string.Join("|", values)); }
        }

        /// <summary> The author's paired class for a behaviour class that has none in the SDK. </summary>
        class Paired<B> : CPLLCSDKPlatformExtension where B : ICPLLCDevice, ICPLLCDeviceExtension
        {
            public readonly B Device;
            /// <summary>
            /// Base, Entity and Device point at this object before make builds the behaviour class
            /// with it as owner; establishAttributes receives ApplyConfigurationItems, which
            /// finishes the setup once configuration is applied.
            /// </summary>
            public Paired(CPLLCSDKPlatform owner, SOLNOTECBaseDevice device, Func<ICPLLCOwner, B> make) : base(owner, device.ID)
            {
                base.Device = device;
                Base = this;
                Entity = this;
                Settings.hasClick = true;
                Device = make(this);
                Device.establishAttributes(ApplyConfigurationItems);
                Device.establishProperties();
            }
            public override void Link() => Device.Link();
            protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
            {
                // The rest of the device's setup runs only when eDict is empty after the base
                // pass: attributes are read before actions, events and initialisation are set up,
                // and onEnd comes last.
                base.ApplyConfigurationItems(action, stepId, values);
                if (eDict.Count == 0)
                {
                    Device.RetrieveAttributes();
                    Device.establishActions();
                    Device.establishEvents();
                    Device.handleInitialization();
                    onEnd();
                }
                return handleApplyConfigurationItemsReturn();
            }
            /// <summary>
            /// The host's update and UI callbacks go straight to the behaviour class.
            /// </summary>
            public override void Update() => Device.update();
            public override void onInitialize() => Device.updateUIInitialize();
            public override void onUpdate() => Device.updateUI();
        }

        // - - - - host helpers

        static T Pair<T>(T paired, SOLNOTECBaseDevice device, TestPlatform platform, params string[] items) where T : CPLLCSDKPlatformExtension
        {
            // Items come as name and value pairs; an odd last item has no value and is skipped, so
            // five items give two pairs. ApplyDefaults returns null when the values were accepted.
            platform.Pair(paired, device);
            Dictionary<string, string> values = new Dictionary<string, string>();
            for (int i = 0; i + 1 < items.Length; i += 2)
                values[items[i]] = items[i + 1];
            Assert.Null(DriverHost.ApplyDefaults(paired.ConfigurationController, values));
            return paired;
        }

        static void Run(BaseDriverEntity entity, string command, string parameter = null, string value = null)
        {
            Dictionary<string, DriverEntityValue> args = new Dictionary<string, DriverEntityValue>();
            // A parameter is sent only when one is named, and its value may be null.
            if (parameter != null)
                args[parameter] = new DriverEntityValue(value);
            Assert.True(DriverHost.Run(entity, command, args).Success, command);
        }

        /// <summary>
        /// Gives 0 when the entity has no event with that id; otherwise it gives how often that
        /// event was raised.
        /// </summary>
        static int Raised(BaseDriverEntity entity, string id) => ((ManuallyRaisedEventInstance)entity.GetEvent(id))?.RaiseCount ?? 0;

        /// <summary>
        /// A fixed pause that gives calls which must not happen time to show up before the test
        /// checks for them.
        /// </summary>
        static void Settle() => System.Threading.Thread.Sleep(300);

        // - - - - relay (outlet) and binary sensor

        [Fact]
        public void RelayButtonsSwitchTheDeviceOnAndOff()
        {
            TestPlatform platform = new TestPlatform();
            Relay relay = new Relay { ID = "outlet", Name = "Lamp" };
            CPLLCSDKPairedOutlet outlet = Pair(new CPLLCSDKPairedOutlet(platform, relay), relay, platform);

            // But101 closes and But102 opens the relay, and each press raises its own event once.
            Run(outlet, "But101");
            Run(outlet, "But102");

            Assert.Equal(new[] { "on", "off" }, relay.Made);
            Assert.Equal(1, Raised(outlet, "But101"));     // one event per press
            Assert.Equal(1, Raised(outlet, "But102"));
        }

        [Fact]
        public void DisabledRelayShowsTheOffTileAndIgnoresPresses()
        {
            TestPlatform platform = new TestPlatform();
            Relay relay = new Relay { ID = "input", Name = "Contact" };
            CPLLCSDKPairedInputBoolean input = Pair(new CPLLCSDKPairedInputBoolean(platform, relay), relay, platform);

            // Once disabled, presses never reach the device, and the tile shows the power-off icon
            // with a Disabled label.
            Run(input, "disabled");
            Run(input, "But101");

            Assert.Empty(relay.Made);
            Assert.Equal("power-off", DriverHost.Property(input, "UITileOnly"));
            Assert.Equal("Disabled", DriverHost.Property(input, "Label_ST"));
        }

        [Fact]
        public void SensorStateFollowsTheDevice()
        {
            TestPlatform platform = new TestPlatform();
            Relay contact = new Relay { ID = "sensor", Name = "Door" };
            CPLLCSDKPairedBinarySensor sensor = Pair(new CPLLCSDKPairedBinarySensor(platform, contact), contact, platform);

            // After isOn changes, Changed hands the device to the platform: true shows Closed on
            // the sensor and on the tile and raises But101.
            contact.isOn = true;
            platform.Changed(contact);
            Assert.Equal("Closed", DriverHost.Property(sensor, "BinarySensor UI Label"));
            Assert.Equal("Closed", DriverHost.Property(sensor, "Label_ST"));     // the tile follows
            Assert.Equal("circle", DriverHost.Property(sensor, "UITileOnly"));
            Assert.Equal(1, Raised(sensor, "But101"));     // Closed
            Assert.Equal(0, Raised(sensor, "But102"));     // the open state read at start raised nothing

            contact.isOn = false;
            platform.Changed(contact);
            // A second Changed with the same state must not raise But102 again.
            platform.Changed(contact);
            Assert.Equal("Open", DriverHost.Property(sensor, "BinarySensor UI Label"));
            Assert.Equal("Open", DriverHost.Property(sensor, "Label_ST"));
            Assert.Equal(1, Raised(sensor, "But102"));     // once per change
        }

        // - - - - button

        [Fact]
        public void ButtonPressRaisesItsEventOnlyWhileEnabled()
        {
            TestPlatform platform = new TestPlatform();
            SOLNOTECButtonDevice bell = new SOLNOTECButtonDevice { ID = "button", Name = "Bell" };
            CPLLCSDKPairedButton button = Pair(new CPLLCSDKPairedButton(platform, bell), bell, platform);

            Run(button, "Trigger");
            // A command and a direct Trigger call each raise But30, so the count is 2; after
            // disabled, a further Trigger adds nothing.
            button.Trigger("installer");
            Assert.Equal(2, Raised(button, "But30"));

            Run(button, "disabled");
            Run(button, "Trigger");
            Assert.Equal(2, Raised(button, "But30"));
        }

        // - - - - button list and interlock

        [Fact]
        public void ButtonListPressCallsTheDeviceAndRestoresTheLastPress()
        {
            TestPlatform platform = new TestPlatform();
            Buttons scenes = new Buttons { ID = "list", Name = "Scenes" };
            // Each item is label|icon; But101 presses the second item, so the device gets index 1
            // with Music and note, and the list takes on that label and icon.
            CPLLCSDKPairedButtonList list = Pair(new CPLLCSDKPairedButtonList(platform, scenes), scenes, platform,
                "button1", "Movie|film", "button2", "Music|note");

            Run(list, "But101");
            Run(list, "next");   // no click configured: next stays put

            Assert.Equal(new[] { "1:Music|note" }, scenes.Calls);
            Assert.Equal("note", DriverHost.Property(list, "icon"));
            Assert.Equal("Music", DriverHost.Property(list, "Label"));
            // Within 8 s the list presses the last item again by itself; that repeat calls the
            // device but raises no second press2.
            Assert.True(DriverHost.WaitFor(() => scenes.Calls.Count == 2, 8000), "no restore");
            Assert.Equal("1:Music|note", scenes.Calls[1]);
            Assert.Equal(1, Raised(list, "press2"));     // the restore raised no event
        }

        [Fact]
        public void ButtonListNeedsAnItemName()
        {
            TestPlatform platform = new TestPlatform();
            Buttons scenes = new Buttons { ID = "list", Name = "Scenes" };
            // An item name made only of whitespace is rejected by the constructor.
            Assert.Throws<ArgumentException>(() => new CPLLCSDKPairedButtonList(platform, scenes, " "));
        }

        [Fact]
        public void InterlockKeepsOneCurrentButton()
        {
            TestPlatform platform = new TestPlatform();
            Buttons inputs = new Buttons { ID = "interlock", Name = "Inputs" };
            Paired<CPLLCSDKDeviceListInterlock> paired = Pair(new Paired<CPLLCSDKDeviceListInterlock>(platform, inputs,
                owner => new CPLLCSDKDeviceListInterlock(owner, inputs, "Input", 3)), inputs, platform,
                "input1", "HDMI 1|tv", "input2", "HDMI 2|tv", "input3", "USB|usb");
            List<int> pressed = new List<int>();
            // Counts every press handed to the device, including the automatic restore.
            paired.Device.onButtonPressed += pressed.Add;     // as the author's paired class hands it to the device

            // But100 presses HDMI 1 and But102 presses USB; moving to USB releases item 1 and
            // presses item 3, each event raised once.
            Run(paired, "But100");
            Run(paired, "But102");
            Assert.Equal("USB", paired.Device.Current);
            Assert.Equal(1, Raised(paired, "release1"));
            Assert.Equal(1, Raised(paired, "press3"));

            Run(paired, "next");   // after the last: back to the first
            Assert.Equal("HDMI 1", paired.Device.Current);
            Assert.Equal(1, Raised(paired, "release3"));
            Assert.Equal(2, Raised(paired, "press1"));

            // Three commanded presses plus the restore make four.
            Assert.True(DriverHost.WaitFor(() => pressed.Count == 4, 8000), "no restore");
            Assert.Equal(2, Raised(paired, "press1"));     // the restore pressed it again, and raised no event
            // Pressing another button after the restore still releases the current one, so
            // release1 reaches 2.
            Run(paired, "But101");
            Assert.Equal(2, Raised(paired, "release1"));
        }

        // - - - - event list

        [Fact]
        public void EventListTriggersByNumberAndByRange()
        {
            TestPlatform platform = new TestPlatform();
            SOLNOTECBaseDevice device = new SOLNOTECBaseDevice { ID = "events", Name = "Scenes" };
            Paired<CPLLCSDKDeviceEventList> events = Pair(new Paired<CPLLCSDKDeviceEventList>(platform, device,
                owner => new CPLLCSDKDeviceEventList(owner, device, 5)), device, platform,
                "events.01.trigger.number", "Wake", "events.02.trigger.number", "Leave", "events.03.trigger.number", "Night");

            // Events count from 1; the string ?1-3,5 covers 1, 2, 3 and 5, and only the three
            // named events fire, so the call returns 3.
            Assert.True(events.Device.trigger(2));
            Assert.Equal(3, events.Device.trigger("?1-3,5"));   // 4 and 5 have no event

            // Event 2 fired twice, once by number and once within the range; the label names event
            // 3, the highest number that fired.
            Assert.Equal(1, Raised(events, "events.01.trigger.number"));
            Assert.Equal(2, Raised(events, "events.02.trigger.number"));
            Assert.Equal("Event #3 : 'Night'", DriverHost.Property(events, "Label_ST"));
        }

        [Fact]
        public void EventListRaisesNothingOutOfRangeDisabledOrUnlicensed()
        {
            TestPlatform platform = new TestPlatform();
            SOLNOTECBaseDevice device = new SOLNOTECBaseDevice { ID = "events", Name = "Scenes" };
            Paired<CPLLCSDKDeviceEventList> events = Pair(new Paired<CPLLCSDKDeviceEventList>(platform, device,
                owner => new CPLLCSDKDeviceEventList(owner, device, 2)), device, platform,
                "events.01.trigger.number", "Wake", "events.02.trigger.number", "Leave");

            // 0 and 3 lie outside the two events, and the disabled and unlicensed states below
            // also make trigger return false, so no event is ever raised.
            Assert.False(events.Device.trigger(0));
            Assert.False(events.Device.trigger(3));
            Run(events, "disabled");
            Assert.False(events.Device.trigger(1));
            Run(events, "enabled");
            // The licence change is handed straight to the paired class rather than going through
            // flag files.
            events.onLicenseStateChanged(false);
            Assert.False(events.Device.trigger(1));
            Assert.Equal(0, Raised(events, "events.01.trigger.number"));
        }

        // - - - - logic

        [Theory]
        [InlineData(SOLNOTECLogicType.And, false, true)]
        [InlineData(SOLNOTECLogicType.Or, true, true)]
        [InlineData(SOLNOTECLogicType.Xor, true, false)]
        public void LogicOutputOverTheSignals(SOLNOTECLogicType logic, bool oneRaised, bool bothRaised)
        {
            TestPlatform platform = new TestPlatform();
            SOLNOTECBaseDevice device = new SOLNOTECBaseDevice { ID = "logic", Name = "Gate" };
            Paired<CPLLCSDKDeviceLogic> gate = Pair(new Paired<CPLLCSDKDeviceLogic>(platform, device,
                owner => new CPLLCSDKDeviceLogic(owner, device, logic, 3)), device, platform,
                "Signal Name - 01", "Door", "Signal Name - 02", "Window");
            List<bool> outputs = new List<bool>();
            gate.Device.onOutputChanged = outputs.Add;

            // With three signals and two named, one raised signal makes And false but Or and Xor
            // true; with both raised, And and Or are true and Xor is false.
            gate.Device.setSignal(0, true);
            Assert.Equal(oneRaised, gate.Device.Active);
            Run(gate, "But101");   // the second signal's button toggles it
            Assert.Equal(bothRaised, gate.Device.Active);
            Assert.Equal(bothRaised ? "Active" : "Inactive", DriverHost.Property(gate, "Label_ST"));

            gate.Device.setSignal(2, true);   // unnamed signal: no input
            Assert.Equal(bothRaised, gate.Device.Active);
            Assert.NotEmpty(outputs);
            // Each output change reaches onOutputChanged and raises exactly one of outputTrue and
            // outputFalse, so the counts match.
            Assert.Equal(outputs.Count, Raised(gate, "outputTrue") + Raised(gate, "outputFalse"));
        }

        // - - - - list of relays

        [Fact]
        public void ListOfRelaysSwitchesOnOffToggleCycleAndCancelDoesNothing()
        {
            TestPlatform platform = new TestPlatform();
            SOLNOTECBaseDevice bank = new SOLNOTECBaseDevice { ID = "relays", Name = "Bank" };
            // The relays are named in configuration, and transition_seconds is 1 here, which keeps
            // the cycle below inside its wait.
            CPLLCSDKPairedListRelays relays = Pair(new CPLLCSDKPairedListRelays(platform, bank, "Relay", 2), bank, platform,
                "relay1", "Pump", "relay2", "Fan", "transition_seconds", "1");
            Relay pump = new Relay { Name = "Pump" }, fan = new Relay { Name = "Fan" };
            // The relay devices are attached by index after pairing, and commands then find them
            // by their configured names.
            relays.setRelay(0, pump);
            relays.setRelay(1, fan);

            // Each command switches the relay later, so the number of calls is polled: on, off, a
            // toggle back on, then the cycle adds off and on, making five in all.
            Run(relays, "relayOn", "relay", "Pump");
            Assert.True(DriverHost.WaitFor(() => pump.Made.Length == 1, 3000));
            Run(relays, "relayOff", "relay", "Pump");
            Assert.True(DriverHost.WaitFor(() => pump.Made.Length == 2, 3000));
            Run(relays, "relayToggle", "relay", "Pump");
            Assert.True(DriverHost.WaitFor(() => pump.Made.Length == 3, 3000));
            Run(relays, "relayCycle", "relay", "Pump");   // off now, on after the cycle time
            Assert.True(DriverHost.WaitFor(() => pump.Made.Length == 5, 5000));
            Assert.Equal(new[] { "on", "off", "on", "off", "on" }, pump.Made);

            Run(relays, "But101");   // the Fan's status button opens the action sheet
            // Option 2 is Cancel and must switch nothing; option 0 then switches the Fan on.
            Run(relays, "actionSelector150-ex-actionSelector-2");   // Cancel
            Run(relays, "actionSelector150-ex-actionSelector-0");   // On
            Assert.True(DriverHost.WaitFor(() => fan.Made.Length == 1, 3000));
            // Waits so that any late extra call would show up in the check below.
            Settle();
            Assert.Equal(new[] { "on" }, fan.Made);
            // Pump was left on by the cycle and Fan is on, so both count in the label.
            Assert.Equal("2 relay(s) on out of 2 available", DriverHost.Property(relays, "Label_ST"));
        }
    }
}
