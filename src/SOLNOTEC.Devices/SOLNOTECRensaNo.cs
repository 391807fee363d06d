using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

/*
 * Control of RensaNo ceiling fans and lights.
 * 
 * Each device carries its own TCP connection.
 * The fan is provided along with the light.
 * Presence is maintained by a periodic status query on each connection.
 * All messages are specific to RensaNo.
 */
namespace SOLNOTEC.Devices
{
    public class SOLNOTECRensaNo : SOLNOTECBaseActions
    {
        /// <summary>
        /// Used when neither the caller nor the advertisement supplies a port.
        /// </summary>
        public const int defaultPort = 31415;
        public const int minApiVersion = 4;

        public Action onInvalidAddress;       // cannot reach device by name - integration board defined

        private readonly object connectionsLocker = new object();
        private readonly List<RensaNoConnection> connections_ = new List<RensaNoConnection>();


        public SOLNOTECRensaNo()
        {
        }

        public List<RensaNoConnection> Connections
        {
            // Returns a copy so callers can iterate without holding the lock while connections are
            // added.
            get { lock (connectionsLocker) return new List<RensaNoConnection>(connections_); }
        }

        public override void Dispose()
        {
            onConsole?.Invoke("dispose of all RensaNo connections");

            // Disposed through the copy outside the lock; the list is cleared only afterwards.
            foreach (RensaNoConnection c in Connections)
                c.Dispose();

            lock (connectionsLocker)
                connections_.Clear();
        }

        // change console action at runtime
        public void setConsole(Action<string> console)
        {
            // Stored here too, so connections created later get the new console through
            // newConnection.
            onConsole = console;
            onConsole?.Invoke("changing console display of all RensaNo connections");

            foreach (RensaNoConnection c in Connections)
                c.setConsole(console);
        }

        /// <summary>
        /// Discover all RensaNo on the network, and link one connection per device.
        /// </summary>
        /// <param name="seconds">mDNS browse window</param>
        /// <returns>false when none was found, the discovery window elapsed</returns>
        public bool Link(int seconds = 3)
        {
            onConsole?.Invoke(string.Format("discover and link RensaNo, {0} seconds", seconds));

            try
            {
                onBegin?.Invoke();

                List<SOLNOTECRensaNoFound> fans = Discover(seconds, onConsole, onException);

                foreach (SOLNOTECRensaNoFound found in fans)
                    linkDiscovered(found);

                // Counts every connection, including ones linked earlier, so a repeat discovery
                // that finds nothing new still returns true.
                int count = Connections.Count;
                if (count == 0)
                    onError?.Invoke("no RensaNo discovered on the network");

                onEnd?.Invoke();

                return (count > 0);
            }
            catch (Exception e)
            {
                onException?.Invoke("in SOLNOTECRensaNo.Link", e);
            }

            return false;
        }

        /// <summary>
        /// Link a single connection to a device at a known address.
        /// </summary>
        public bool Link(string address, int port = defaultPort)
        {
            onConsole?.Invoke(string.Format("link RensaNo at address {0}:{1}", address, port));

            try
            {
                if (string.IsNullOrWhiteSpace(address))
                {
                    onInvalidAddress?.Invoke();

                    return false;
                }

                // address already integrated
                RensaNoConnection connection = findConnection(address.Trim(), null);
                if (connection != null)
                    return connection.isOnline;

                // Created without an advertisement, so it has no UUID until the device reports
                // one.
                return newConnection(null).Link(address.Trim(), port);
            }
            catch (Exception e)
            {
                onException?.Invoke("in SOLNOTECRensaNo.Link", e);
            }

            return false;
        }

        /// <summary>
        /// Query every integrated device for its configuration and current status.
        /// </summary>
        public void Query()
        {
            onConsole?.Invoke("query all RensaNo");

            foreach (RensaNoConnection c in Connections)
                c.Query();
        }

        // begin a connection to a discovered device
        private void linkDiscovered(SOLNOTECRensaNoFound found)
        {
            onConsole?.Invoke(string.Format("linking RensaNo discovered at {0}", found));

            // Matches by UUID first, then by address.
            RensaNoConnection connection = findConnection(found.Address, found.Uuid);

            if (connection == null)
            {
                newConnection(found).Link(found.Address, found.Port);
                return;
            }

            // device already integrated, remember the advertisement
            connection.Found = found;

            // reconnect when the device address or port changed
            if (connection.Address != found.Address || connection.Port != found.Port)
                connection.Link(found.Address, found.Port);
        }

        // existing integration of the device, or null
        private RensaNoConnection findConnection(string address, string uuid)
        {
            onConsole?.Invoke("find RensaNo device connection at " + address + " " + uuid);

            lock (connectionsLocker)
            {
                // by UUID, the device keeps it across address changes and mixed hostname forms
                RensaNoConnection connection = string.IsNullOrEmpty(uuid) ? null : connections_.Find(c => c.Uuid == uuid);

                // by address, for discovered devices not yet reporting their UUID
                if (connection == null)
                    connection = connections_.Find(c => string.Compare(c.Address, address, StringComparison.OrdinalIgnoreCase) == 0);

                return connection;
            }
        }

        // create and remember a connection to a device
        private RensaNoConnection newConnection(SOLNOTECRensaNoFound found)
        {
            onConsole?.Invoke("new RensaNo connection derived from " + found);

            RensaNoConnection connection = new RensaNoConnection();
            connection.Found = found;
            connection.onConsole = onConsole;
            // Callbacks are routed through this object, so handlers assigned here later still
            // reach existing connections.
            connection.onException = linkException;
            connection.onError = linkError;
            connection.onAdd = integrateDevice;
            connection.onUpdate = updateSystem;
            connection.onInvalidAddress = linkInvalidAddress;

            // Stored before the caller starts linking, so a lookup made during linking already
            // finds it.
            lock (connectionsLocker)
                connections_.Add(connection);

            return connection;
        }

        /// <summary>
        /// Discover RensaNo devices advertising on the network.
        /// Only devices at API version 4 or later are reported.
        /// </summary>
        /// <param name="seconds">mDNS browse window</param>
        /// <param name="console">debug messages</param>
        /// <param name="exception">exception messages</param>
        public static List<SOLNOTECRensaNoFound> Discover(int seconds = 3, Action<string> console = null, Action<string, Exception> exception = null)
        {
            if (console != null)
                console(string.Format("discover RensaNo, {0} seconds", seconds));

            List<SOLNOTECRensaNoFound> discovered = new List<SOLNOTECRensaNoFound>();

            try
            {
                using (SOLNOTECMdns mdns = new SOLNOTECMdns())
                {
                    mdns.onConsole = console;
                    mdns.onException = exception;

                    foreach (SOLNOTECMdnsService r in mdns.Browse(RensaNoProtocol.mdnsService, seconds))
                    {
                        string version;
                        int apiVersion;

                        // Records without an address or without a numeric "version" TXT value are
                        // dropped silently.
                        if (string.IsNullOrEmpty(r.Address) || !r.Txt.TryGetValue("version", out version) || !int.TryParse(version, out apiVersion))
                            continue;

                        // older API versions are not supported
                        if (apiVersion < minApiVersion)
                        {
                            if (console != null)
                                console(string.Format("skip RensaNo {0} at API version {1}", r, apiVersion)); 

                            continue;
                        }

                        SOLNOTECRensaNoFound found = new SOLNOTECRensaNoFound()
                        {
                            Instance = r.Name,
                            Address = r.Address,
                            Port = r.Port > 0 ? r.Port : defaultPort,
                            ApiVersion = apiVersion,
                            Name = txtValue(r, "fanName") ?? r.Name,
                            Model = txtValue(r, "deviceModel") ?? string.Empty,
                            Uuid = txtValue(r, "uuid") ?? string.Empty
                        };

                        // The same address and instance seen again is kept once.
                        if (!discovered.Exists(p => p.Address == found.Address && p.Instance == found.Instance))
                        {
                            if (console != null)
                                console(string.Format("RensaNo discovered {0}", found));

                            discovered.Add(found);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure during the browse still returns the devices found up to that point.
                if (exception != null)
                    exception("in SOLNOTECRensaNo.Discover", e);
            }

            if (console != null)
                console(string.Format("RensaNo discovered {0}", discovered.Count));

            return discovered;
        }

        private static string txtValue(SOLNOTECMdnsService service, string key)
        {
            string value;

            // An empty TXT value counts as absent.
            return (service.Txt.TryGetValue(key, out value) && !string.IsNullOrEmpty(value)) ? value : null;
        }

        // from linking module
        private void linkException(string key, Exception e)
        {
            onException?.Invoke(key, e);
        }

        private void linkError(string key)
        {
            onError?.Invoke(key);
        }

        // pass through to device/system processing
        private void integrateDevice(SOLNOTECBaseDevice device)
        {
            onAdd?.Invoke(device);
        }

        // pass through to device/system processing
        private void updateSystem(SOLNOTECBaseDevice device)
        {
            onUpdate?.Invoke(device);
        }

        // could not reach device by name
        private void linkInvalidAddress()
        {
            onInvalidAddress?.Invoke();
        }
    }
}
