/*
 * Manages one TCP link to a single RensaNo device and turns its messages into fan and light
 * devices. Link tears down any earlier link, then builds a receive queue and a TCP client.
 * Received bytes pass through the SLIP decoder, each complete frame is queued, and processMessage
 * parses it on the queue thread into the shared Properties object. The first complete
 * configuration creates the fan and, if one is reported, the light, both announced through onAdd.
 * Later messages resync them and raise onUpdate only when their ToString snapshot changes.
 * Commands from the fan and light go out through send, and a query runs on connect and on every
 * heartbeat.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using System.Threading;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// One TCP connection to one RensaNo device.
    /// One connection provides the ceiling fan and, when present, its light.
    /// </summary>
    public class RensaNoConnection : SOLNOTECBaseActions
    {
        /// <summary>
        /// Handed to the TCP client as its heartbeat interval in Link. Each heartbeat calls Query,
        /// so status is polled every 60 seconds while linked.
        /// </summary>
        public const int refreshSeconds = 60;
        /// <summary>
        /// Raised when Link gets a blank address, or when the TCP client reports it cannot resolve
        /// the address.
        /// </summary>
        public Action onInvalidAddress;

        private SOLNOTECTcp tcp;
        private PCQueue<byte[]> tcpQueue;

        /// <summary>
        /// The decoder lives for the whole connection. Link, dispose and tcpConnected only reset
        /// it, so the onFrame wiring made in the constructor stays in place.
        /// </summary>
        private readonly SlipDecoder slipDecoder = new SlipDecoder();
        
        // address the connection was linked to
        private string addr = string.Empty;
        private int port = SOLNOTECRensaNo.defaultPort;

        // when found through discovery, the device advertisement
        private SOLNOTECRensaNoFound found_;

        // tcp link is up
        private bool online_ = false;

        // consolidated device properties
        private RensaNoProperties properties_ = new RensaNoProperties();

        // fan and light devices, created once the device has reported its configuration
        private RensaNoFan fan_;
        private RensaNoLight light_;


        public RensaNoConnection()
        {
            // Wired once here, because dispose() resets the decoder but never replaces it.
            slipDecoder.onFrame = tcpRxMessage;
        }

        public string Address
        {
            get { return addr; }
            private set { addr = value; }
        }

        public int Port
        {
            get { return port; }
            private set { port = value; }
        }

        public SOLNOTECRensaNoFound Found
        {
            get { return found_; }
            internal set { found_ = value; }
        }

        public bool isOnline
        {
            get { return online_; }
            private set { online_ = value; }
        }

        public RensaNoProperties Properties
        {
            get { return properties_; }
            private set { properties_ = value; }
        }

        public RensaNoFan Fan
        {
            get { return fan_; }
            private set { fan_ = value; }
        }

        public RensaNoLight Light
        {
            get { return light_; }
            private set { light_ = value; }
        }

        public string Name
        {
            // Identity getters return an empty string until the device reports the value, so the
            // fan and light constructors that read them never get null.
            get { return Properties.name ?? string.Empty; }
        }

        public string Model
        {
            get { return Properties.model ?? string.Empty; }
        }

        public string MAC
        {
            get { return Properties.macAddress ?? string.Empty; }
        }

        public string Uuid
        {
            get { return Properties.dnsSdUuid ?? string.Empty; }
        }

        public string FirmwareVersion
        {
            get { return Properties.firmwareVersion ?? string.Empty; }
        }

        public string ApiVersion
        {
            get { return Properties.apiVersion ?? string.Empty; }
        }

        public override void Dispose()
        {
            onConsole?.Invoke("Dispose of RensaNo connection at " + Address);

            // Only the link is torn down; the fan and light objects stay referenced.
            dispose();
        }

        // change console action at runtime
        public void setConsole(Action<string> console)
        {
            onConsole = console;
            onConsole?.Invoke("changing console display of RensaNo connection at " + Address);

            // Any of these may not exist yet: tcp and the queue appear only after Link, the fan
            // and light only after the configuration arrives.
            if (tcp != null)
                tcp.onConsole = console;
            if (tcpQueue != null)
                tcpQueue.onConsole = console;
            if (Fan != null)
                Fan.onConsole = console;
            if (Light != null)
                Light.onConsole = console;
        }

        /// <summary>
        /// Link a connection, either to a discovered device or to an address entered by the user.
        /// </summary>
        /// <param name="address">hostname or ip address of the device</param>
        /// <param name="port">SDK port</param>
        public bool Link(string address, int port = SOLNOTECRensaNo.defaultPort)
        {
            onConsole?.Invoke(string.Format("link RensaNo at {0}:{1}", address, port));

            try
            {
                onBegin?.Invoke();

                if (string.IsNullOrWhiteSpace(address))
                {
                    onInvalidAddress?.Invoke();
                    onEnd?.Invoke();

                    return false;
                }

                // Drops any earlier link and its queued frames before the new one is built, so
                // relinking the same object replaces its connection rather than adding one.
                dispose();

                Address = address.Trim();
                // A port of zero or less falls back to the default, e.g. 0 becomes
                // SOLNOTECRensaNo.defaultPort.
                Port = port > 0 ? port : SOLNOTECRensaNo.defaultPort;

                // The fan and light survive a relink, so only the address they report is updated.
                if (Fan != null)
                    Fan.Address = Address;
                if (Light != null)
                    Light.Address = Address;

                // Built before the TCP client so that frames decoded from the first received bytes
                // have somewhere to go. processMessage runs on this queue's thread, which keeps
                // parsing off the receive path.
                tcpQueue = new PCQueue<byte[]>("RensaNo.Queue tx Thread on connection at " + Address, ThreadPriority.Highest, 100);
                tcpQueue.onConsole = onConsole;
                tcpQueue.onException = onException;
                tcpQueue.onDequeued = processMessage;

                tcp = new SOLNOTECTcp();
                tcp.onConsole = onConsole;
                tcp.onException = onException;
                tcp.traceRx = false;
                // The TCP client handles reconnects itself. Each reconnect lands in tcpConnected,
                // which resets the decoder and queries again.
                tcp.autoReconnect = true;
                tcp.heartbeatInterval = refreshSeconds;   // periodic status poll
                tcp.onInvalidAddress = linkDnsException;
                tcp.onConnected = tcpConnected;
                tcp.onDisconnected = tcpDisconnected;
                tcp.onHeartbeat = Query;
                // Raw received bytes go to the decoder, which calls tcpRxMessage once for each
                // complete frame.
                tcp.onRx = slipDecoder.Process;

                bool success = tcp.Link(Address, Port, true);
                // A failed link is reported through onError as well as returned.
                if (!success)
                    onError?.Invoke(string.Format("linking RensaNo at {0}:{1}", Address, Port));

                onEnd?.Invoke();

                return success;
            }
            catch (Exception e)
            {
                onException?.Invoke("in RensaNoConnection.Link", e);
                // onEnd still runs here so that every onBegin is paired with an onEnd even when
                // setup throws.
                onEnd?.Invoke();
            }

            return false;
        }

        // tear down a connection, keeping the fan and light devices for a future link
        private void dispose()
        {
            onConsole?.Invoke("dispose RensaNo connection at " + Address);

            tcp?.Dispose();
            tcp = null;

            tcpQueue?.Dispose();
            tcpQueue = null;

            // Clears any partial frame so that bytes from the old link cannot merge with the next
            // one.
            slipDecoder.Reset();

            isOnline = false;
        }

        private void tcpConnected()
        {
            onConsole?.Invoke("connected RensaNo at " + Address);

            // discard a partial rx message left over from a previous connection
            slipDecoder.Reset();

            // The fan and light copy this flag into isAvailable the next time they synchronize.
            isOnline = true;

            // request the device configuration and status
            Query();
        }

        private void tcpDisconnected()
        {
            onConsole?.Invoke("disconnected RensaNo at " + Address);

            isOnline = false;
            // Each device is flagged unavailable and reported. A device that is still null,
            // because no configuration was received, is skipped.
            offlineUpdate(Fan);
            offlineUpdate(Light);
        }

        private void offlineUpdate(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke("offline mark to " + device?.ID);

            // Only the change from available to unavailable is reported. Repeated disconnects
            // raise at most one onUpdate per device until a synchronize marks it available again.
            if (device == null || !device.isAvailable)
                return;

            device.isAvailable = false;

            onUpdate?.Invoke(device);
        }

        // query device configuration and current status
        public void Query()
        {
            onConsole?.Invoke("query RensaNo at " + Address);

            tcpSend(RensaNoProtocol.BuildQuery());
        }

        // send a set step for one attribute
        internal void send(int attribute, long value)
        {
            onConsole?.Invoke(string.Format("send RensaNo at {0} attribute {1} value {2}", Address, attribute, value));

            // The fan and light call this for every setting. The message goes out immediately, or
            // is dropped if the link is down.
            tcpSend(RensaNoProtocol.BuildCommand(attribute, value));
        }

        // - - - - communication to the device

        // send to the device when connected
        private void tcpSend(byte[] message)
        {
            onConsole?.Invoke(string.Format("enqueue RensaNo at {0} {1}-byte message", Address, message.Length));

            try
            {
                // Nothing is buffered while offline: the message is dropped and reported through
                // onError, and the query after reconnect refreshes the state.
                if (tcp == null || !tcp.isConnected)
                {
                    onError?.Invoke("send RensaNo not connected at " + Address + ", message not sent");
                    return;
                }

                tcp.TxSend(message);
            }
            catch (Exception e)
            {
                onException?.Invoke("in RensaNoConnection.tcpSend", e);
            }
        }

        // rx message dequeued, decode it and update the devices
        private void processMessage(byte[] message)
        {
            onConsole?.Invoke(string.Format("tx command RensaNo at {0} {1}-byte message", Address, message.Length));

            try
            {
                // rx a device configuration or event message
                RensaNoProtocol.Parse(message, Properties);

                // build the fan device when the configuration is complete
                if (Fan == null)
                {
                    // The fan waits until name, model, MAC and the capability report are all
                    // known, because its constructor reads its ID, name and serial number from
                    // them. Earlier messages only fill Properties.
                    if (Properties.name == null || Properties.model == null || Properties.macAddress == null || !Properties.hasCapabilities)
                        return;

                    Fan = new RensaNoFan(this);
                    Fan.onConsole = onConsole;
                    Fan.onException = onException;
                    Fan.synchronize(Properties);
                    onAdd?.Invoke(Fan);

                    // not every device has a light
                    if (Properties.hasLight == true || Properties.hasUplight == true)
                    {
                        // When both are reported, the main light wins: hasLight true gives a main
                        // light, and hasUplight alone gives an uplight. The light is created only
                        // here, together with the fan; later messages only synchronize an existing
                        // one.
                        Light = new RensaNoLight(this, Properties.hasLight != true);   // main light, or uplight
                        Light.onConsole = onConsole;
                        Light.onException = onException;
                        Light.synchronize(Properties);
                        onAdd?.Invoke(Light);
                    }
                }
                else
                {
                    // Comparing ToString before and after synchronize fires onUpdate only when a
                    // printed field changes. For example, a change in rpm alone, which the fan's
                    // ToString leaves out, raises no update.
                    string cacheFan = Fan.ToString();
                    Fan.synchronize(Properties);
                    if (Fan.ToString() != cacheFan)
                        onUpdate?.Invoke(Fan);

                    if (Light == null)
                        return;

                    string cacheLight = Light.ToString();
                    Light.synchronize(Properties);
                    if (Light.ToString() != cacheLight)
                        onUpdate?.Invoke(Light);
                }
            }
            catch (FormatException e)
            {
                // A malformed message is only logged and skipped; the link stays up.
                onConsole?.Invoke("ERROR malformed message from the RensaNo at " + Address + ": " + e.Message);
            }
            catch (Exception e)
            {
                onException?.Invoke("in RensaNoConnection.processMessage", e);
            }
        }

        // rx message complete, queue it for processing
        private void tcpRxMessage(byte[] message)
        {
            // The queue is null after dispose(), so a frame arriving during teardown is dropped
            // instead of throwing.
            tcpQueue?.TryEnqueue(message);
        }

        // unable to resolve hostname
        private void linkDnsException(Exception e)
        {
            // The exception itself is not passed on; only the invalid-address callback is raised.
            onInvalidAddress?.Invoke();
        }
    }
}
