/*
 * Runs the RensaNo platform driver end to end against FanServer objects listening on loopback
 * addresses. DriverRun starts the fans, builds the driver through its entry point and applies the
 * installer's address list, and the tests then wait for the fan and light sub-controllers to
 * appear. Each control test sends a command with Run, waits with Reached until the fan holds the
 * expected field value, and then waits with Follows until the device property shows it. Other
 * tests change a field at the fan itself and expect the device to follow without any command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Host;
using RensaNoPlatform = SOLNOTEC.SDK.RensaNo.Platform.Platform;
using Xunit;
using FanServer = FanStandIn.FanServer;

namespace SOLNOTEC.SDK.RensaNo.Tests
{
    /// <summary> Crestron Home's part: the driver made through its entry point, the installer's addresses applied. </summary>
    sealed class DriverRun : IDisposable
    {
        /// <summary>
        /// Holds the fans in the order given; the constructor starts them and Dispose disposes
        /// them. Fan is the first of them.
        /// </summary>
        public readonly List<FanServer> Fans = new List<FanServer>();
        public readonly RensaNoPlatform Platform;
        public readonly ConfigurationItemErrors Errors;

        public DriverRun(string addresses, params FanServer[] fans)
        {
            foreach (FanServer fan in fans)
            {
                fan.EnableMdns = false;
                fan.Start();
                Fans.Add(fan);
            }
            // The driver gets a new, uniquely named temporary directory for each run, and its root
            // entity is the platform.
            DispatchingDeviceController controller = (DispatchingDeviceController)new SOLNOTECEntryPoint<RensaNoPlatform>()
                .CreateDriverControllerInstance(new DriverControllerCreationArgs(System.IO.Directory.CreateTempSubdirectory("rensano").FullName));
            Platform = (RensaNoPlatform)controller.Root.Entity;
            // Applies the "Static IP Addresses" field of "RensaNo Controllers" as if the installer
            // had saved it; Errors keeps what Apply returns.
            Errors = DriverHost.Apply(controller.Root.ConfigurationController,
                DataDrivenConfigurationController.ApplyConfigurationAction.SaveFinished, "RensaNo Controllers",
                new Dictionary<string, string> { { "Static IP Addresses", addresses } });
        }

        /// <summary>
        /// Waits up to 20000 ms for two sub-controllers, the fan and its light, then applies each
        /// one's defaults. installer is passed along with them, and InstallerPromptsShapeTheTile
        /// shows its values taking effect. The test fails if ApplyDefaults reports errors.
        /// </summary>
        public static DriverRun WithOneFan(string name = "Living Room Fan", Dictionary<string, string> installer = null)
        {
            DriverRun run = new DriverRun("127.0.0.1", new FanServer(FanServer.DefaultPort, name));
            Assert.True(DriverHost.WaitFor(() => run.Platform.SubControllers.Count == 2, 20000));
            foreach (ConfigurableDriverEntity device in run.Platform.SubControllers)
                Assert.Null(DriverHost.ApplyDefaults(device.ConfigurationController, installer));
            return run;
        }

        public FanServer Fan => Fans[0];
        /// <summary>
        /// Finds the sub-controller whose id ends in "-fan" or "-light"; Single throws unless
        /// exactly one matches.
        /// </summary>
        public BaseDriverEntity Device(string kind) => Platform.SubControllers.Single(d => d.ControllerId.EndsWith("-" + kind)).Entity;

        /// <summary>
        /// Disposes the platform before the fans it is connected to.
        /// </summary>
        public void Dispose()
        {
            Platform.Dispose();
            Fans.ForEach(f => f.Dispose());
        }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another. The fans of these tests all use
    /// FanServer.DefaultPort on loopback addresses, so tests running side by side would clash on
    /// that port.
    /// </summary>
    [Collection("network")]
    public class DriverTests
    {
        /// <summary>
        /// An empty parameter set for commands that take none, such as light:on; it is shared and
        /// never changed.
        /// </summary>
        static readonly Dictionary<string, DriverEntityValue> none = new Dictionary<string, DriverEntityValue>();

        static Dictionary<string, DriverEntityValue> Value(string name, DriverEntityValue value) =>
            new Dictionary<string, DriverEntityValue> { { name, value } };

        static void Run(BaseDriverEntity device, string command, Dictionary<string, DriverEntityValue> parameters)
        {
            // The command name is the failure message, so a failing step names itself.
            Assert.True(DriverHost.Run(device, command, parameters).Success, command);
        }

        // the fan has the value; its echo is let through before the next command (the driver's own updates race a command)
        static void Reached(FanServer fan, int field, long value)
        {
            // On failure, the message carries the field's last value.
            Assert.True(DriverHost.WaitFor(() => fan.Get(field) == value), "field " + field + " is " + fan.Get(field));
            System.Threading.Thread.Sleep(300);
        }

        static void Follows(BaseDriverEntity device, string property, string value)
        {
            // Properties are compared as text, so speed 6 appears as "6" and a level of 0.4 as
            // "0.4". The wait lasts at most 5000 ms.
            Assert.True(DriverHost.WaitFor(() => DriverHost.Property(device, property) == value, 5000),
                property + " is " + DriverHost.Property(device, property) + ", not " + value);
        }

        // - - - - platform start

        [Fact]
        public void StartPublishesFanAndLightNamedByTheFan()
        {
            using (DriverRun run = DriverRun.WithOneFan("Den Fan"))
            {
                // managedDevices is a single text property. The light is named after the fan, with
                // " main light" added.
                string managed = DriverHost.Property(run.Platform, "platform:managedDevices");
                Assert.Contains("uxCategory: fan, name: Den Fan,", managed);
                Assert.Contains("uxCategory: light, name: Den Fan main light,", managed);
            }
        }

        [Fact]
        public void TwoAddressesGiveTwoFans()
        {
            // Both fans use the default port and are told apart by bind address and MAC. With no
            // light, each fan gives one sub-controller, so a count of 2 means both fans were
            // added.
            using (DriverRun run = new DriverRun("127.0.0.1, 127.0.0.2",
                new FanServer(FanServer.DefaultPort, "North Fan", "20:F8:5E:00:00:21") { HasLight = false },
                new FanServer(FanServer.DefaultPort, "South Fan", "20:F8:5E:00:00:22") { HasLight = false, BindAddress = "127.0.0.2" }))
            {
                Assert.True(DriverHost.WaitFor(() => run.Platform.SubControllers.Count == 2, 20000));
                string managed = DriverHost.Property(run.Platform, "platform:managedDevices");
                Assert.Contains("name: North Fan", managed);
                Assert.Contains("name: South Fan", managed);
            }
        }

        [Fact]
        public void UnresolvableAddressIsAnErrorAndAddsNoFan()   // a malformed name: no resolver is reachable here
        {
            // No fan is started here. The error is stored under the "IPAddress" key and no device
            // is managed.
            using (DriverRun run = new DriverRun("fan..local"))
            {
                Assert.True(DriverHost.WaitFor(() => run.Platform._configErrors.ContainsKey("IPAddress"), 20000));
                Assert.Equal("Invalid Machine/Hostname", run.Platform._configErrors["IPAddress"]);
                Assert.Empty(run.Platform.ManagedDevices);
            }
        }

        // - - - - fan control

        [Fact]
        public void FanCommandsReachTheFanAndComeBack()
        {
            using (DriverRun run = DriverRun.WithOneFan())
            {
                BaseDriverEntity fan = run.Device("fan");

                // Each step sets one control, waits for the fan field, then waits for the tile
                // property. Power true gives mode On and label CoverShadeClose. Close40 is the
                // speed (6), toggle45 the direction and toggle50 whoosh, and dropDown120 "Eco"
                // sets the eco field to 1.
                Run(fan, "CoverShade Set", Value("value", new DriverEntityValue(true)));
                Reached(run.Fan, FanServer.FieldFanMode, FanServer.ModeOn);
                Follows(fan, "Label_ST", "CoverShadeClose");
                Run(fan, "SetClose40Value", Value("value", new DriverEntityValue(6L)));
                Reached(run.Fan, FanServer.FieldSpeed, 6);
                Follows(fan, "Close40Value", "6");
                Run(fan, "SetToggle45Value", Value("value", new DriverEntityValue(true)));
                Reached(run.Fan, FanServer.FieldReverse, 1);
                Follows(fan, "toggle45Secondary", "Reverse");
                Run(fan, "SetToggle50Value", Value("value", new DriverEntityValue(true)));
                Reached(run.Fan, FanServer.FieldWhoosh, 1);
                Follows(fan, "toggle50Secondary", "On");
                Run(fan, "SetDropDown120Value", Value("value", new DriverEntityValue("Eco")));
                Reached(run.Fan, FanServer.FieldEco, 1);
                Follows(fan, "dropDown120Value", "Eco");

                // Power false gives mode Off and label CoverShadeOpen, so on the tile closed means
                // on and open means off.
                Run(fan, "CoverShade Set", Value("value", new DriverEntityValue(false)));
                Reached(run.Fan, FanServer.FieldFanMode, FanServer.ModeOff);
                Follows(fan, "Label_ST", "CoverShadeOpen");
            }
        }

        [Fact]
        public void FanChangedAtTheFanShowsWithoutCommand()
        {
            using (DriverRun run = DriverRun.WithOneFan())
            {
                BaseDriverEntity fan = run.Device("fan");

                // These fields are changed only at the fan; no command is sent, yet the device is
                // expected to show them.
                run.Fan.Set(FanServer.FieldSpeed, 3);
                run.Fan.Set(FanServer.FieldReverse, 1);

                Follows(fan, "Close40Value", "3");
                Follows(fan, "toggle45Secondary", "Reverse");
            }
        }

        [Fact]
        public void FanTileFollowsPowerSetByASpeedOrAtTheFan()
        {
            using (DriverRun run = DriverRun.WithOneFan())
            {
                BaseDriverEntity fan = run.Device("fan");

                Run(fan, "SetClose40Value", Value("value", new DriverEntityValue(3L)));     // a speed switches the fan on, also at the speed it has
                Reached(run.Fan, FanServer.FieldFanMode, FanServer.ModeOn);
                Follows(fan, "Label_ST", "CoverShadeClose");
                Follows(fan, "UITileOnly", "CoverClosedShade");

                // Off, set at the fan, turns both the label and the tile-only state back to open.
                run.Fan.Set(FanServer.FieldFanMode, FanServer.ModeOff);
                Follows(fan, "Label_ST", "CoverShadeOpen");
                Follows(fan, "UITileOnly", "CoverOpenShade");
            }
        }

        [Fact]
        public void FanTileHoldsItsControls()
        {
            using (DriverRun run = DriverRun.WithOneFan())
            {
                XElement tile = XElement.Parse(DriverHost.Property(run.Device("fan"), "UITile"));
                // Collects every id attribute anywhere in the tile XML, skipping elements that
                // have none.
                List<string> ids = tile.Descendants().Select(e => (string)e.Attribute("id")).Where(i => i != null).ToList();

                Assert.Contains("Close40Analog", ids);   // speed
                Assert.Contains("toggle45", ids);        // direction
                Assert.Contains("toggle50", ids);        // breeze
                Assert.Contains("dropDown120", ids);     // presets
            }
        }

        [Fact]
        public void InstallerPromptsShapeTheTile()
        {
            Dictionary<string, string> installer = new Dictionary<string, string>
            {
                { "CoverShade Use Home", "True" }, { "CoverShade Use Room", "False" }
            };
            using (DriverRun run = DriverRun.WithOneFan("Den Fan", installer))
            {
                // The installer prompts appear on the tile element as "#true" for the home page
                // and "#false" for the room.
                XElement tile = XElement.Parse(DriverHost.Property(run.Device("fan"), "UITile")).Element("tile");

                Assert.Equal("#true", (string)tile.Attribute("showinhomepage"));
                Assert.Equal("#false", (string)tile.Attribute("showinroom"));
            }
        }

        // - - - - light control

        [Fact]
        public void LightCommandsReachTheFanAndComeBack()
        {
            using (DriverRun run = DriverRun.WithOneFan())
            {
                BaseDriverEntity light = run.Device("light");

                Run(light, "light:on", none);
                Reached(run.Fan, FanServer.FieldLightMode, FanServer.ModeOn);
                Follows(light, "light:isOn", "true");
                // Dimmer levels are fractions, so 0.4 reaches the fan as brightness 40 and is
                // shown back as "0.4". Colour temperature 3000 passes through unchanged.
                Run(light, "lightDimmer:setLevel", Value("level", new DriverEntityValue(0.4)));
                Reached(run.Fan, FanServer.FieldBrightness, 40);
                Follows(light, "lightDimmer:level", "0.4");
                Run(light, "lightEmulatedColorTemperature:setLevel", Value("level", new DriverEntityValue(3000L)));
                Reached(run.Fan, FanServer.FieldColorTemperature, 3000);
                Follows(light, "lightEmulatedColorTemperature:level", "3000");

                // Each pulse moves brightness by one percent: from 40 to 41, then back to 40.
                Run(light, "lightDimmer:raise", Value("action", new DriverEntityValue("pulse")));
                Reached(run.Fan, FanServer.FieldBrightness, 41);
                Run(light, "lightDimmer:lower", Value("action", new DriverEntityValue("pulse")));
                Reached(run.Fan, FanServer.FieldBrightness, 40);
            }
        }

        [Fact]
        public void LightChangedAtTheFanShowsWithoutCommand()
        {
            using (DriverRun run = DriverRun.WithOneFan())
            {
                BaseDriverEntity light = run.Device("light");

                // Brightness 70, set at the fan, shows on the light as level "0.7".
                run.Fan.Set(FanServer.FieldLightMode, FanServer.ModeOn);
                run.Fan.Set(FanServer.FieldBrightness, 70);

                Follows(light, "light:isOn", "true");
                Follows(light, "lightDimmer:level", "0.7");
            }
        }
    }
}
