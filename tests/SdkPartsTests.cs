/*
 * Tests SDK UI controls and support classes. UiOwner hosts any set of UI controls on a panel
 * device. Its constructor links the controls and establishes their attributes. Each configuration
 * apply finishes their properties, actions and events and rebuilds Markup from their UI. Tests
 * pair an owner through Show, drive commands with DriverHost, and check properties, raised events
 * and markup fragments. The remaining tests exercise sockets on loopback, the scheduler, polling
 * back-off, string and byte helpers, analog ramps, property lists, pairing by domain, masked
 * passwords, entity value conversion and fill-in defaults. Every platform made through Show is
 * disposed with the test class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Host;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.SDK.RensaNo.Tests
{
    /// <summary> A driver author's paired device that establishes UI controls the way the SDK devices do. </summary>
    sealed class UiOwner : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Shared across all owners and increased with Interlocked, so owners built by tests
        /// running in parallel still get distinct ids such as panel1 and panel2.
        /// </summary>
        static int count;
        public readonly SOLNOTECBaseDevice Panel;
        readonly List<CPLLCSDKExtensionUIBase> controls;
        public string Markup;

        public UiOwner(CPLLCSDKPlatform platform, Func<UiOwner, CPLLCSDKExtensionUIBase>[] make) : base(platform, "panel" + Interlocked.Increment(ref count))
        {
            // The panel's ID is the controller id given to the base constructor, so the device and
            // the extension share one id.
            base.Device = Panel = new SOLNOTECBaseDevice { ID = ControllerId, Name = "Panel", Model = "Test", pollingMin = 1 };
            Base = this;
            Entity = this;
            Settings.coverType = "Panel";
            // Controls are created between beginExtension and endExtension, after the Setup step
            // exists, so their attributes belong to that step.
            beginExtension(false, false);
            nd.addStep("Setup");
            controls = make.Select(m => m(this)).ToList();
            // Each control is linked before its attributes are established, in creation order.
            controls.ForEach(c => { c.Link(); c.establishAttributes(); });
            endExtension(ApplyConfigurationItems);
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            base.ApplyConfigurationItems(action, stepId, values);
            // The rest of each control's setup runs on every configuration apply. It starts with
            // retrieveAttributes, so later steps see the applied values.
            controls.ForEach(c => { c.retrieveAttributes(); c.establishProperties(); c.establishActions(); c.establishEvents(); c.initializeUI(); });
            // Markup is rebuilt on each apply by joining each control's UI in creation order.
            // Configuration applied later, such as a button label, therefore shows up in it.
            Markup = string.Concat(controls.Select(c => c.createUI(15)));
            return null;
        }
    }

    public class SdkPartsTests : IDisposable
    {
        readonly List<TestPlatform> platforms = new List<TestPlatform>();
        /// <summary>
        /// Disposes every platform created through Show or added by a test, once the test class
        /// instance is done.
        /// </summary>
        public void Dispose() => platforms.ForEach(p => p.Dispose());

        UiOwner Show(params Func<UiOwner, CPLLCSDKExtensionUIBase>[] make)
        {
            TestPlatform platform = new TestPlatform();
            platforms.Add(platform);
            UiOwner owner = new UiOwner(platform, make);
            // The platform is recorded before pairing, so it is disposed even if pairing or a
            // later assertion fails.
            return platform.Pair(owner, owner.Panel);
        }

        /// <summary>
        /// A null value sends no arguments. Otherwise the value goes under name, which is "value"
        /// unless the caller passes something else, such as "Args".
        /// </summary>
        static void Run(UiOwner o, string command, DriverEntityValue? value = null, string name = "value") => Assert.True(DriverHost.Run(o, command,
            value == null ? new Dictionary<string, DriverEntityValue>() : new Dictionary<string, DriverEntityValue> { { name, value.Value } }).Success, command);
        /// <summary>
        /// Wraps one string as an array entity value, the form the button commands below take for
        /// their Args argument.
        /// </summary>
        static DriverEntityValue Args(string a) => new DriverEntityValue(new[] { new DriverEntityValue(a) });
        static string Prop(UiOwner o, string id) => DriverHost.Property(o, id);
        static int Raised(UiOwner o, string id) => ((ManuallyRaisedEventInstance)o.GetEvent(id)).RaiseCount;
        /// <summary>
        /// Checks that each fragment appears somewhere in the owner's current markup.
        /// </summary>
        static void Shows(UiOwner o, params string[] parts) { foreach (string p in parts) Assert.Contains(p, o.Markup); }
        static Dictionary<string, string> Config(string id, string value) => new Dictionary<string, string> { { id, value } };

        // - - - - UI controls

        [Fact]
        public void ValueControlsSetTheirValueAndShowTheirOwnParts()
        {
            CPLLCSDKExtensionUICheckbox box = null; CPLLCSDKExtensionUITextEntry pin = null; string error = null;
            // The segmented slider is given six values for five segments. The overflow is reported
            // through onException, whose message the test captures.
            UiOwner o = Show(x => box = new CPLLCSDKExtensionUICheckbox(x, "Night", 7, "Dim at night"),
                x => { var s = new CPLLCSDKExtensionUISegmentedSlider<string>(x, "Mode", 5); s.setAvailable("abcdef".Select(c => c.ToString())); s.onException = (m, e) => error = m; return s; },
                x => new CPLLCSDKExtensionUIRaiseLower<long>(x, "Volume", 6, "%", "%d%%"),
                x => pin = new CPLLCSDKExtensionUITextEntry(x, "PIN", 8, obscure: true));
            var got = new List<bool>();
            box.onValueChanged = got.Add;

            Run(o, "SetCheckbox7Value", new DriverEntityValue(true));
            Assert.Equal(new[] { true }, got);
            Assert.Equal("Dim at night", Prop(o, "checkbox7Secondary"));
            // All six values still reach the Available property, even though only five segments
            // exist.
            Assert.Equal("[a, b, c, d, e, f]", Prop(o, "Open5Available"));
            Assert.Contains("too many segments 6/5", error);
            Assert.Equal("%d%%", Prop(o, "RL6Format"));
            // The error set from the driver appears in the TE8ER property.
            pin.setError("Wrong PIN");
            Assert.Equal("Wrong PIN", Prop(o, "TE8ER"));
            // Property ids and markup ids are built from each control's number, such as 7 for
            // checkbox7 and 5 for Open5.
            Shows(o, "<Checkbox id=\"checkbox7\"", "<Segmented id=\"Open5\"", "<RaiseLower id=\"RL6\"", "<textentry id=\"TE8\"");

            // Once the owner is unlicensed, the checkbox command no longer reaches onValueChanged,
            // so the list keeps its single entry.
            o.isLicensed = false;
            Run(o, "SetCheckbox7Value", new DriverEntityValue(false));
            Assert.Single(got);
        }

        [Fact]
        public void ConfirmationAndListButtonHandOnTheirArguments()
        {
            CPLLCSDKExtensionUIConfirmation c = null; CPLLCSDKExtensionUIListButton b = null;
            UiOwner o = Show(x => c = new CPLLCSDKExtensionUIConfirmation(x, "Reset", 3, "Reset the fan?"),
                x => b = new CPLLCSDKExtensionUIListButton(x, "Scenes", 4, "scenes", "name"));
            var args = new List<string>();
            // Both controls hand their argument strings to the same list, so the order of the
            // presses is kept.
            c.onButtonArgs = b.onButtonArgs = args.AddRange;

            Run(o, "confirmation3", Args("yes"), "Args");
            Run(o, "button4", Args("Evening"), "Args");
            Assert.Equal(new[] { "yes", "Evening" }, args);
            Assert.Equal("Reset the fan?", Prop(o, "confirmation3Message"));
            b.setLabel("Pick a scene");
            Assert.Equal("Pick a scene", Prop(o, "button4Label"));
            Shows(o, "<Confirmation id=\"confirmation3\"", "<button id=\"button4\"");

            // Wrapping the markup in the UIX header, page and footer must give well-formed XML.
            // The single button's actionparameters attribute must equal the control's
            // ActionParameters.
            XDocument page = XDocument.Parse(CPLLCSDKUIX.uiHeader(false, true) + CPLLCSDKUIX.uiPageBegin("main", true) +
                o.Markup + CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter());
            Assert.Equal(b.ActionParameters, (string)page.Descendants("button").Single().Attribute("actionparameters"));
        }

        [Fact]
        public void DnavKeysAndTheirSequencesCallOnKeyPressed()
        {
            var keys = new List<long>();
            // The DNAV control is numbered 10, and its key ids follow from that base.
            UiOwner o = Show(x => new CPLLCSDKExtensionUIDNAV(x, "Menu", 10) { onKeyPressed = keys.Add });

            Run(o, "dnav14");
            Run(o, "SetDnav15");
            // dnav14 reports keyRight and SetDnav15 reports keyOK.
            Assert.Equal(new[] { CPLLCSDKExtensionUIDNAV.keyRight, CPLLCSDKExtensionUIDNAV.keyOK }, keys);
            Shows(o, "<DNAV id=\"dnav10\"");
        }

        [Fact]
        public void DisplayControlsShowWhatTheDriverSets()
        {
            CPLLCSDKExtensionUIRadialGauge<double> g = null; CPLLCSDKExtensionUISubheader h = null; CPLLCSDKExtensionUITextDisplay t = null; CPLLCSDKExtensionUIStatusNavigation n = null;
            // The gauge runs from 0 to 40. The text display is created with 2, and the TD32 id
            // read below carries that number.
            UiOwner o = Show(x => g = new CPLLCSDKExtensionUIRadialGauge<double>(x, "Temp", 1, 0, 40, 2),
                x => h = new CPLLCSDKExtensionUISubheader(x, "Fans", 2),
                x => t = new CPLLCSDKExtensionUITextDisplay(x, "Info", 3, 2),
                x => n = new CPLLCSDKExtensionUIStatusNavigation(x, "State", 4, new CPLLCSDKUIXButton { hasNavigation = true, navigation = "peek" }));

            g.setValue(21.5); g.setLines("Room", "Warm");
            h.setLabel("Ceiling fans");
            t.setText("Fan", "Speed 3", "Light on");
            n.setStatus("Fan", "Running", "fan");

            // A value of 21.5 is stored as text, and the second line set on the gauge is read from
            // RG1Line2.
            Assert.Equal("21.5", Prop(o, "RG1Value"));
            Assert.Equal("Warm", Prop(o, "RG1Line2"));
            Assert.Equal("Ceiling fans", Prop(o, "SH2L"));
            Assert.Equal("Light on", Prop(o, "TD32"));
            Assert.Equal("Running", Prop(o, "SN4S"));
            Shows(o, "<RadialGauge id=\"RG1\"", "<subheader id=\"SH2\"", "<textdisplay id=\"TD3\"", "<statusnavigation id=\"SN4\"");
        }

        [Fact]
        public void OnOffButtonsAndToggleSetTheStateAndRaiseTheirEventOnce()
        {
            var got = new List<bool>();
            // An On/Off pair numbered 20, so the two buttons are But20 and But21.
            UiOwner o = Show(x => new CPLLCSDKExtensionUIOnOff(x, x.Panel, x.Settings, 20, new CPLLCSDKUIXButton { text = "On", hasAction = true },
                new CPLLCSDKUIXButton { text = "Off", hasAction = true }) { onValueChanged = got.Add });

            Run(o, "But20");
            // Pressing On disables the On button and raises its event once.
            Assert.Equal("false", Prop(o, "But20Enabled"));
            Assert.Equal(1, Raised(o, "But20"));
            // triggerPanelIO flips the value to false and raises the Off button's event. It also
            // saves the new value under triggerPanelIO; "?" is what getSaved returns if nothing
            // was saved.
            Run(o, "triggerPanelIO");
            Assert.Equal(new[] { true, false }, got);
            Assert.Equal(1, Raised(o, "But21"));
            Assert.Equal("false", o.nd.getSaved("triggerPanelIO", "?"));
            Shows(o, "id=\"But20\"", "id=\"But21\"");
        }

        [Fact]
        public void ListNavigationShowsOnlyLabelledButtonsAndPassesTheIndex()
        {
            var pressed = new List<int>();
            // Three buttons from base 30. A press passes the button's index, so But32 gives 32 −
            // 30 = 2.
            UiOwner o = Show(x => new CPLLCSDKExtensionUIListNavigation(x, "Rooms", 30, 3) { onButtonPressed = pressed.Add });

            // Only But32 gets a label. Applying it rebuilds Markup, where unlabelled buttons such
            // as But31 do not appear.
            DriverHost.ApplyDefaults(o.ConfigurationController, Config("But32", "Porch"));
            Run(o, "But32");
            Assert.Equal(new[] { 2 }, pressed);
            Assert.Equal("Porch", Prop(o, "But32Label"));
            Shows(o, "id=\"But32\"");
            Assert.DoesNotContain("id=\"But31\"", o.Markup);
        }

        [Fact]
        public void SwitchCommandsSetTheValueAndEachEventIsRaisedOncePerChange()
        {
            CPLLCSDKExtensionSwitch s = null;
            UiOwner o = Show(x => s = new CPLLCSDKExtensionSwitch(x, "Pump", 5));
            var got = new List<bool>();
            s.onValueChanged = got.Add;

            // Switch command ids are built from the control number, so control 5 gives
            // "5-ex-switch-5-on".
            Run(o, "5-ex-switch-5-on");
            Run(o, "5-ex-switch-5-toggle");
            Assert.Equal(new[] { true, false }, got);
            // A second switchEventOn while already on raises nothing, so each event counts once.
            s.switchEventOn(); s.switchEventOn(); s.switchEventOff();
            Assert.Equal(1, Raised(o, "5-ex-switch-5-switch-event-on"));
            Assert.Equal(1, Raised(o, "5-ex-switch-5-switch-event-off"));

            // With a single control, Markup is one element. Its label and icon attributes bind to
            // the switch's property ids in braces.
            XElement ui = XElement.Parse(o.Markup);
            Assert.Equal("{" + s.prLabel + "}", (string)ui.Attribute("label"));
            Assert.Equal("{" + s.prIcon + "}", (string)ui.Attribute("icon"));
            Assert.Equal("command:5-ex-switch-5-ui-switch", (string)ui.Attribute("Token"));
        }

        [Fact]
        public void PollingControlPollsAtTheConfiguredRateUntilStopped()
        {
            int polls = 0;
            CPLLCSDKExtensionUIPolling p = null;
            UiOwner o = Show(x => p = new CPLLCSDKExtensionUIPolling(x, x.Panel, x.Settings, 9) { onPollingTriggered = () => Interlocked.Increment(ref polls) });
            // Sets the poll interval to 2 through configuration before polling starts.
            DriverHost.ApplyDefaults(o.ConfigurationController, Config("DevicePanelTime", "2"));

            p.startPolling();
            // No poll may arrive within the first 1500. One must arrive within the next 2000,
            // which brackets the two-second interval.
            Assert.False(DriverHost.WaitFor(() => polls > 0, 1500));
            Assert.True(DriverHost.WaitFor(() => polls > 0, 2000));
            p.stopPolling();
            int after = polls;
            // After stopPolling, no further poll may arrive within 2500, more than one interval.
            Assert.False(DriverHost.WaitFor(() => polls > after, 2500));
        }

        // - - - - support classes (sockets on loopback only)

        static int FreePort(SocketType type)
        {
            // Binding to port 0 lets the system pick a free loopback port. The socket is closed on
            // return, so the caller can bind that port itself.
            using (Socket s = new Socket(AddressFamily.InterNetwork, type, type == SocketType.Dgram ? ProtocolType.Udp : ProtocolType.Tcp))
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        [Fact]
        public void TcpListenerReceivesItsClientAndAPortInUseIsRefused()
        {
            int port = FreePort(SocketType.Stream);
            // Both listeners and the client are disposed when the test ends, whether it passes or
            // fails.
            using (SOLNOTECTcpListener listener = new SOLNOTECTcpListener(), second = new SOLNOTECTcpListener())
            using (TcpClient client = new TcpClient())
            {
                string got = null;
                listener.onRxTrim = t => got = t;
                Assert.True(listener.Link(port));
                client.Connect(IPAddress.Loopback, port);
                // Leading space and trailing CRLF are sent so that onRxTrim can be seen delivering
                // the trimmed text.
                client.GetStream().Write(Encoding.UTF8.GetBytes(" status?\r\n"));
                Assert.True(DriverHost.WaitFor(() => got == "status?", 3000));

                Exception refused = null;
                second.onInvalidAddress = e => refused = e;
                // A second listener on the same port fails Link and reports the SocketException
                // through onInvalidAddress.
                Assert.False(second.Link(port));
                Assert.Equal(SocketError.AddressAlreadyInUse, ((SocketException)refused).SocketErrorCode);
            }
        }

        [Fact]
        public void BroadcastReachesTheBroadcastListener()
        {
            int port = FreePort(SocketType.Dgram);
            using (SOLNOTECBroadcastListener listener = new SOLNOTECBroadcastListener(port))
            using (SOLNOTECBroadcast sender = new SOLNOTECBroadcast(port))
            {
                string got = null;
                listener.onMessageReceived = m => got = m;
                listener.Start();
                // The message is sent to loopback, so it stays on this machine.
                sender.Send("hello fans", IPAddress.Loopback);
                Assert.True(DriverHost.WaitFor(() => got == "hello fans", 3000));
            }
        }

        [Fact]
        public void UdpSendsAndReceivesAndAnInvalidAddressIsReported()
        {
            // Two free ports: one for the listener, one for the replying UDP object.
            int port = FreePort(SocketType.Dgram), back = FreePort(SocketType.Dgram);
            using (SOLNOTECUdpListener listener = new SOLNOTECUdpListener(port))
            using (SOLNOTECUdp udp = new SOLNOTECUdp("127.0.0.1", port), reply = new SOLNOTECUdp("127.0.0.1", back))
            {
                string heard = null, answered = null;
                Exception error = null;
                listener.onDataString = (ep, s) => heard = s;
                reply.onDataString = (ep, s) => answered = s;
                listener.Start();
                reply.Start();
                udp.Send("ping");
                // Sends ping to the port given at construction and pong to an explicit endpoint.
                // This checks both forms of Send.
                udp.Send("pong", new IPEndPoint(IPAddress.Loopback, back));
                Assert.True(DriverHost.WaitFor(() => heard == "ping" && answered == "pong", 3000));

                // A host name in place of a dotted address makes Send report an
                // ArgumentNullException through onException.
                new SOLNOTECUdp("fan.local", port) { onException = (m, e) => error = e }.Send("x");
                Assert.IsType<ArgumentNullException>(error);
            }
        }

        [Fact]
        public void SchedulerFiresComingEventsAndSkipsPastOnes()
        {
            var fired = new List<string>();
            string tz = Environment.GetEnvironmentVariable("TZ");
            // Moving the local zone away from UTC makes a UTC time and a local time differ by
            // hours. The cache is cleared so the change takes effect.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");     // away from UTC: a UTC time is not taken for a local one
            TimeZoneInfo.ClearCachedData();
            try
            {
                using (SOLNOTECScheduler s = new SOLNOTECScheduler { onEventFired = e => { lock (fired) fired.Add(e.name); } })
                {
                    // A time in the past is not fired. The local and UTC events fire in time
                    // order, 600 then 800 after scheduling.
                    s.scheduleEvent("past", DateTime.Now.AddMinutes(-1));
                    s.scheduleEvent("soon", DateTime.Now.AddMilliseconds(600));
                    s.scheduleEvent("soon UTC", DateTime.UtcNow.AddMilliseconds(800));
                    s.scheduleStart();
                    Assert.True(DriverHost.WaitFor(() => fired.Count > 1, 3000));
                    // The extra pause makes sure no late or third event arrives before the list is
                    // checked.
                    Thread.Sleep(300);
                    Assert.Equal(new[] { "soon", "soon UTC" }, fired);
                }
            }
            finally
            {
                // Restores the original TZ value, even when it was unset, and clears the cache
                // again so later tests see the normal zone.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void PollingBacksOffAfterFailuresAndRecoversOnSuccess()
        {
            int polls = 0;
            using (SOLNOTECPolling p = new SOLNOTECPolling { onTimedout = () => Interlocked.Increment(ref polls) })
            {
                // Starts with a one-second interval. Four failures then lengthen it as the comment
                // below shows.
                p.Start(1);
                p.Failed(); p.Failed(); p.Failed(); p.Failed();   // 1, 2, 4, 8 seconds
                // No poll may arrive within 2500 while backed off.
                Assert.False(DriverHost.WaitFor(() => polls > 0, 2500));
                p.Succeeded();
                // Succeeded brings back the base interval, and a poll then arrives within 3500.
                Assert.True(DriverHost.WaitFor(() => polls > 0, 3500));
            }
        }

        [Fact]
        public void StringsReadTimesEscapesAndEventLists()
        {
            // "06:30" reads as 6 × 60 + 30 = 390 minutes. An out-of-range time such as "25:99"
            // gives null.
            Assert.Equal(TimeSpan.FromMinutes(390), SOLNOTECString.toDateTime("06:30"));
            Assert.Null(SOLNOTECString.toDateTime("25:99"));
            // \x escapes take two hex digits, upper or lower case. A short escape or a non-hex
            // digit makes the whole result null.
            Assert.Equal("[ok]", SOLNOTECString.toString("\\x5Bok\\x5d"));
            Assert.Null(SOLNOTECString.toString("bad \\x4"));
            Assert.Null(SOLNOTECString.toString("bad \\xG1"));
            // The range 1-3 expands to 1, 2, 3. The leading '?', the "x" entry and the empty entry
            // add nothing, and 7 is kept.
            Assert.Equal(new[] { 1, 2, 3, 7 }, SOLNOTECString.toEvents("?1-3,x,,7"));
        }

        [Fact]
        public void CopyAndDumpKeepOneBytePerCharacter()
        {
            // Bytes 230 to 250 all lie above the ASCII range. The round trip through a string must
            // keep one byte per character.
            byte[] raw = Enumerable.Range(230, 21).Select(i => (byte)i).ToArray();
            Assert.Equal(raw, SOLNOTECCopy.StringToBytes(SOLNOTECCopy.BytesToString(raw)));
            // Valid \x escapes become their characters. The invalid "\xZZ" is left as written.
            Assert.Equal("\u0002A\\xZZ", SOLNOTECCopy.ToBinaryString("\\x02\\x41\\xZZ"));
            string dump = SOLNOTECDump.Hex("rx: ", raw);
            // The dump starts with the prefix and upper-case hex, so 230 and 231 give E6 E7. A
            // line break falls before the 21st byte, FA.
            Assert.StartsWith("rx: E6 E7", dump);
            Assert.EndsWith("F9\r\nFA", dump);
        }

        [Fact]
        public void AnalogRampsEndAtTheLimitsAndRaiseStopsAtMax()
        {
            SOLNOTECAnalog down = new SOLNOTECAnalog(), up = new SOLNOTECAnalog(), raise = new SOLNOTECAnalog();
            var seen = new List<ushort>();
            down.onAnalog += v => { lock (seen) seen.Add(v); };
            // Starting values are near the limits: 20 ramps down to 0, 65515 up to 65535, and 98
            // rises to 100.
            down.updateAnalog(20);
            up.updateAnalog(65515);
            raise.updateAnalog(98);
            down.Ramp(0);
            up.Ramp(65535);
            raise.Raise(true);
            Assert.True(DriverHost.WaitFor(() => down.uShortValue == 0 && up.uShortValue == 65535 && raise.uShortValue == 100, 4000));
            // After the pause the values must still sit at their limits. The last value sent to
            // onAnalog must be 0.
            Thread.Sleep(600);
            Assert.Equal(new ushort[] { 0, 65535, 100 }, new[] { down.uShortValue, up.uShortValue, raise.uShortValue });
            lock (seen) Assert.Equal(0, seen.Last());
            // Converting 50 to the Crestron scale and back gives 50 again.
            Assert.Equal(50, SOLNOTECAnalog.FromCrestron(SOLNOTECAnalog.ToCrestron(50)));
        }

        [Fact]
        public void PropertyListSendsInsertDeleteAndReplace()
        {
            UiOwner o = Show();
            SOLNOTECPropertyList<string> list = new SOLNOTECPropertyList<string>(o, "rooms");
            // Traced: [Den, Attic], then Insert(1, Porch) gives [Den, Porch, Attic], RemoveAt(0)
            // gives [Porch, Attic], and Replace(1, Garage) gives [Porch, Garage].
            list.Value = new[] { "Den", "Attic" };
            list.Insert(1, "Porch");
            list.RemoveAt(0);
            list.Replace(1, "Garage");
            // The rooms property seen by the host matches the list after each change.
            Assert.Equal("[Porch, Garage]", Prop(o, "rooms"));
            Assert.Equal(new[] { "Porch", "Garage" }, list.Value);
        }

        [Fact]
        public void PlatformPairCreatesThePairedClassOfADomain()
        {
            TestPlatform platform = new TestPlatform();
            platforms.Add(platform);
            // A known domain name gives its paired class. An unknown one, such as Toaster, gives
            // null.
            Assert.IsType<CPLLCSDKPairedLight>(PlatformPair.CreatePairedObject("Light", platform, new SOLNOTECLightDevice { ID = "pair-light" }));
            Assert.Null(PlatformPair.CreatePairedObject("Toaster", platform, new SOLNOTECBaseDevice { ID = "x" }));
        }

        [Fact]
        public void PasswordsAreMaskedInTheConfiguration()
        {
            var attributes = new Dictionary<string, ICPLLCAttribute>();
            var login = new CPLLCIO(attributes, "Test", "login", null);
            login.addStep("Setup");
            login.addLogin("admin", "pw");
            var ip = new CPLLCIO(attributes, "Test", "ip", null);
            ip.establishIP("127.0.0.1", 23, "admin", "pw");
            // Both a login step and an IP setup must mask exactly one item, Password.
            foreach (CPLLCIO io in new[] { login, ip })
                Assert.Equal(new[] { "Password" }, io.Args.Definition.Items.Where(i => i.Masked).Select(i => i.Id));
        }

        [Fact]
        public void EntityValuesOfEntriesListsAndOtherTypes()
        {
            UiOwner o = Show();
            // An Entries dictionary becomes an entity value whose text lists each key with its
            // value.
            var entries = SOLNOTECGetType.getDriverEntityValue(o, PropertyTypes.Entries, new Dictionary<string, long> { { "a", 1 }, { "b", 2 } });
            Assert.Equal("{a: 1, b: 2}", entries.ToString());
            Assert.Equal(new object[] { 1, 2 }, SOLNOTECGetType.convertToIEnumerable(new List<int> { 1, 2 }));
            Assert.Equal("12/11/2026 00:00:00", SOLNOTECEntityConvert.toValue(new DateTime(2026, 12, 11)).ToString());
        }

        [Fact]
        public void FillInsSetTheDefaultsOfConfigurationItems()
        {
            string file = "/NVRAM/fillins/SOLNOTEC.SDK.RensaNo.json";   // where FillIns reads the driver's file
            bool made = !Directory.Exists("/NVRAM");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var item = new ConfigurationItemDefinition { Id = "SdkPartsFillIn", DefaultValue = "a" };
            try
            {
                // The key is lower case while the item id is mixed case. The value's spaces are
                // trimmed, and it becomes both the default and the current value.
                File.WriteAllText(file, "[{\"key\":\"sdkpartsfillin\",\"value\":\" b \"}]");
                CPLLCIO.fillIn(new List<ConfigurationItemDefinition> { item });
                Assert.Equal("b b", item.DefaultValue + " " + item.CurrentValue);
                // A file that is not JSON leaves the default as it was, "a".
                File.WriteAllText(file, "{ not json");
                item.DefaultValue = "a";
                CPLLCIO.fillIn(new List<ConfigurationItemDefinition> { item });
                Assert.Equal("a", item.DefaultValue);
            }
            finally
            {
                File.Delete(file);
                // /NVRAM is removed only when this test created it, so an existing directory is
                // kept.
                if (made) Directory.Delete("/NVRAM", true);
            }
        }
    }
}
