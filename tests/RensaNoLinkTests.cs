/*
 * Links SOLNOTECRensaNo to local FanServer instances, either by address and port or by discovery,
 * and checks the devices it reports, speed round trips and the loss of a link. The onAdd and
 * onUpdate callbacks fill the added and updated lists under locks because they arrive on other
 * threads while the test polls those lists through WaitFor. Each test gets a new instance, and
 * Dispose shuts the link object down before the servers it talks to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using Xunit;
using FanServer = FanStandIn.FanServer;

namespace SOLNOTEC.SDK.RensaNo.Tests
{
    // Runs inside ../shared/netns: the fan stand-in listens on loopback and answers mDNS there.
    [Collection("network")]
    public class RensaNoLinkTests : IDisposable
    {
        readonly List<FanServer> fans = new List<FanServer>();
        readonly SOLNOTECRensaNo rensaNo = new SOLNOTECRensaNo();
        readonly List<SOLNOTECBaseDevice> added = new List<SOLNOTECBaseDevice>();
        readonly List<SOLNOTECBaseDevice> updated = new List<SOLNOTECBaseDevice>();

        public RensaNoLinkTests()
        {
            rensaNo.onAdd = d => { lock (added) added.Add(d); };
            rensaNo.onUpdate = d => { lock (updated) updated.Add(d); };
        }

        public void Dispose()
        {
            rensaNo.Dispose();
            fans.ForEach(f => f.Dispose());
        }

        /// <summary>
        /// Polls every 50 ms and returns false once the deadline has passed; the condition is
        /// checked before the deadline on each round, so a condition that becomes true late still
        /// counts.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        FanServer StartFan(string name, bool mdns = false)
        {
            // Port 0 leaves the port choice to the server, and the test reads it back through
            // Port; the last MAC part grows with the number of servers started, so the first gets
            // 10 and the second 11.
            FanServer fan = new FanServer(0, name, "20:F8:5E:00:00:" + (fans.Count + 10)) { EnableMdns = mdns };
            fan.Start();
            fans.Add(fan);
            return fan;
        }

        T Added<T>() where T : SOLNOTECBaseDevice
        {
            // Returns the first device of that type, or null while none has been reported, which
            // is what callers poll on.
            lock (added) return added.OfType<T>().FirstOrDefault();
        }

        [Fact]
        public void LinkByAddressBuildsFanAndLightAndSpeedComesBack()
        {
            FanServer server = StartFan("Patio Fan");
            // Set before linking so the initial state the fan reports already carries speed 2.
            server.Set(FanServer.FieldSpeed, 2);
            server.Set(FanServer.FieldFanMode, FanServer.ModeOn);

            Assert.True(rensaNo.Link("127.0.0.1", server.Port));
            Assert.True(WaitFor(() => Added<RensaNoFan>() != null && Added<RensaNoLight>() != null));
            RensaNoFan fan = Added<RensaNoFan>();
            Assert.Equal("Patio Fan", fan.Name);
            Assert.Equal(2, fan.speed.value);

            fan.setFanSpeed(5);

            // The command reaches the server first, then its echo is parsed into the owner's
            // properties, and only after that does the fan's speed value follow.
            Assert.True(WaitFor(() => server.Get(FanServer.FieldSpeed) == 5));
            Assert.True(WaitFor(() => fan.Owner.Properties.speed == 5));   // the fan's echo, parsed
            Assert.True(WaitFor(() => fan.speed.value == 5));
        }

        [Fact]
        public void DiscoveryFindsAndLinksStandIn()
        {
            FanServer server = StartFan("Attic Fan", mdns: true);

            // With mDNS on, the server answers discovery on loopback; exactly one connection must
            // result, and it must be on that server's port.
            Assert.True(rensaNo.Link(3));

            Assert.True(WaitFor(() => Added<RensaNoFan>() != null));
            Assert.Equal("Attic Fan", Added<RensaNoFan>().Name);
            Assert.Equal(server.Port, rensaNo.Connections.Single().Port);
        }

        [Fact]
        public void FanThatDropsTheLinkIsUnavailable()
        {
            FanServer server = StartFan("Porch Fan");
            rensaNo.Link("127.0.0.1", server.Port);
            Assert.True(WaitFor(() => Added<RensaNoFan>() != null));
            RensaNoFan fan = Added<RensaNoFan>();
            Assert.True(fan.isAvailable);

            // Stopping the server drops the link: the fan becomes unavailable, the connection goes
            // offline and the fan is passed to onUpdate.
            server.Stop();

            Assert.True(WaitFor(() => !fan.isAvailable));
            Assert.False(rensaNo.Connections.Single().isOnline);
            Assert.True(WaitFor(() => { lock (updated) return updated.Contains(fan); }));   // handed on to the platform
        }

        [Fact]
        public void FanWithoutLightAddsNoLight()
        {
            FanServer server = new FanServer(0, "Garage Fan") { EnableMdns = false, HasLight = false };
            server.Start();
            fans.Add(server);

            rensaNo.Link("127.0.0.1", server.Port);

            Assert.True(WaitFor(() => Added<RensaNoFan>() != null));
            // Gives a light the time it would need to appear, so its absence means something.
            Thread.Sleep(300);
            Assert.Null(Added<RensaNoLight>());
        }
    }
}
