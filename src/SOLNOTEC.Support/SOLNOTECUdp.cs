/*
 * Receives and sends UDP datagrams through one UdpClient. Start binds that client to every local
 * address on the given port and applies the socket options, joining the multicast group named by
 * the ip when asked. It then starts a background thread that loops on Receive and passes each
 * datagram to onDataBytes and then, decoded, to onDataString. Stop clears the running flag and
 * closes the client so the blocked Receive ends. The Send and SendAsync overloads target the
 * endpoint parsed from the ip by default. They reuse the receive socket while it is running and
 * otherwise use a short-lived socket. Failures are reported through onException and are never
 * thrown to the caller.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{
    public class SOLNOTECUdp : IDisposable
    {
        public Action<string> onConsole;
        public Action<IPEndPoint, string> onDataString;
        public Action<IPEndPoint, byte[]> onDataBytes;
        public Action<string, Exception> onException;

        private string _ip;
        private int _port;

        private bool _multicast;
        private bool _loopback;
        private bool _broadcast;
        private bool _reuseAddress;

        private UdpClient _client;
        private readonly object _lock = new object();

        /// <summary>
        /// Parsed once in the constructor and null when the ip is not a literal address. In that
        /// case the default-target sends and the multicast join report errors instead of running.
        /// </summary>
        private IPEndPoint _remoteEP;
        private Thread _workerThread;
        /// <summary>
        /// This flag is read by the worker loop and written from other threads. Stop clears it
        /// before closing the socket so the loop treats the resulting exception as a shutdown.
        /// </summary>
        private volatile bool _running;

        /// <summary>
        /// The same encoding is used for decoding received text and encoding outgoing strings.
        /// </summary>
        private Encoding _textEncoding = Encoding.UTF8;
        private bool _traceRx = true;
        
        public SOLNOTECUdp(
            string ip,
            int port,
            bool multicast = false,
            bool loopback = false,
            bool broadcast = true,
            bool reuseAddress = true)
        {
            _ip = ip?.Trim();
            _port = port;

            _multicast = multicast;
            _loopback = loopback;
            _broadcast = broadcast;
            _reuseAddress = reuseAddress;

            _remoteEP = IPAddress.TryParse(_ip ?? string.Empty, out var addr)
                ? new IPEndPoint(addr, _port)
                : null;
        }

        public bool IsRunning => _running;

        public Encoding textEncoding
        {
            get => _textEncoding;
            set => _textEncoding = value;
        }

        public bool traceRx
        {
            get => _traceRx;
            set => _traceRx = value;
        }

        public void Start()
        {
            UdpClient client = null;

            try
            {
                // Calling Start again while already running does nothing; Stop must run first.
                if (_running)
                {
                    return;
                }

                onConsole?.Invoke($"Starting UDP IP[{_ip}] Port[{_port}] Multicast[{_multicast}] Loopback[{_loopback}] Broadcast[{_broadcast}] ReuseAddress[{_reuseAddress}] ... ");

                // Start only reports this and keeps going, because receiving binds to any address.
                // The parsed endpoint is needed only for the multicast join and for the
                // default-target sends.
                if (_remoteEP == null)
                {
                    onException?.Invoke(
                        "Start() error:",
                        new ArgumentException("Invalid IP address for UDP start: " + _ip + "."));
                }

                // We're building the UDP reception client
                client = new UdpClient(AddressFamily.InterNetwork);

                try
                {
                    // Some platforms reject this option, so a failure is logged as a warning and
                    // does not abort Start.
                    client.DontFragment = true;
                }
                catch (Exception ex)
                {
                    onConsole?.Invoke("Warning: Setting DontFragment unsupported: " + ex.Message);
                }

                try
                {
                    client.MulticastLoopback = _loopback;
                }
                catch (Exception ex)
                {
                    onConsole?.Invoke("Warning: Setting MulticastLoopback unsupported: " + ex.Message);
                }

                // Broadcast and ReuseAddress must be set before Bind().
                client.EnableBroadcast = _broadcast;

                try
                {
                    // A failure here is reported, but binding is still attempted.
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, _reuseAddress);
                }
                catch (Exception ex)
                {
                    onException?.Invoke("UDP Client Socket Option Error:", ex);
                }

                // ExclusiveAddressUse=false allows shared-port broadcast/multicast reception.
                // Must be set before Bind() and before any multicast joins.
                try
                {
                    client.Client.ExclusiveAddressUse = false;
                }
                catch
                {
                }

                // Binding to IPAddress.Any receives on every interface for this port. If the bind
                // fails, for example because the port is held exclusively, control jumps to the
                // outer catch, which closes the client.
                client.Client.Bind(new IPEndPoint(IPAddress.Any, _port));

                if (_multicast)
                {
                    try
                    {
                        if (_remoteEP == null)
                        {
                            throw new ArgumentException("Invalid IP address for UDP start: " + _ip + " (multicast).");
                        }

                        onConsole?.Invoke($"Joining Multicast for IP ADDRRESS: {_remoteEP.Address}");

                        // A failed join is reported, but the client is still published and keeps
                        // receiving unicast and broadcast traffic.
                        client.JoinMulticastGroup(_remoteEP.Address);
                    }
                    catch (Exception ex)
                    {
                        onException?.Invoke("Join Multicast Group Error:", ex);
                    }
                }
                
                // Publish the client under lock so Stop() and Send() see a consistent state.
                lock (_lock)
                {
                    // The client is published before _running is set. The worker gets the client
                    // as a parameter, so it never reads _client.
                    _client = client;
                }
                _running = true;

                // This is our thread - begin listening for data from the UDP sender(s)
                _workerThread = new Thread(() => ListenForUDPData(client))
                {
                    IsBackground = true,
                    Name = $"SOLNOTEC.Support.ListenUdpPort {_port.ToString()}"
                };
                _workerThread.Start();
            }
            catch (Exception ex)
            {
                // This undoes any partial start: clear the flag, unpublish the client only if it
                // is the one created here, then close it.
                _running = false;

                lock (_lock)
                {
                    if (_client == client)
                    {
                        _client = null;
                    }
                }

                try { client?.Close(); } catch { }
                onException?.Invoke("Start() error:", ex);
            }
        }

        public void Stop()
        {
            try
            {
                // A Stop with nothing running returns before logging or touching any state.
                if (!_running)
                {
                    return;
                }

                onConsole?.Invoke("ListenForUDPData is about to stop ...");

                // This shuts down the receive loop on the thread
                _running = false;

                UdpClient localClient;
                lock (_lock)
                {
                    // Taking and clearing the client under the same lock that Send uses means
                    // later sends fall back to a short-lived socket.
                    localClient = _client;
                    _client = null;
                }

                // Closing the client makes the worker's blocked Receive throw. Because _running is
                // already false, the loop exits.
                try { localClient?.Close(); } catch { }

                Thread localThread = _workerThread;
                _workerThread = null;

                // Brief join to let the worker exit its Receive() call.
                try
                {
                    // Stop may be called from a subscriber callback on the worker itself, and a
                    // thread cannot wait for its own exit.
                    if (localThread != null && localThread != Thread.CurrentThread && localThread.IsAlive)
                    {
                        // The wait is capped at 500 ms and its result is ignored. The thread is a
                        // background thread, so it does not keep the process alive.
                        localThread.Join(500);
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                onException?.Invoke("ListenForUDPData is about to stop ...", ex);
            }
        }

        /// <summary>
        /// Disposing only stops the receiver. A later Start creates a new client.
        /// </summary>
        public void Dispose() => Stop();

        private void ListenForUDPData(UdpClient client)
        {
            onConsole?.Invoke("ListenForUDPData() -> online");

            while (_running)
            {
                byte[] receivedBytes;
                // A fresh endpoint is created on every pass; Receive overwrites it with the
                // sender's address.
                var remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

                try
                {
                    receivedBytes = client.Receive(ref remoteEndPoint);
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (SocketException ex)
                {
                    // An exception raised after Stop comes from the closed socket, so it ends the
                    // loop rather than being reported.
                    if (!_running)
                    {
                        break;
                    }

                    // Non-fatal per-datagram condition: swallow silently and continue.
                    if (ex.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        // On Windows, an ICMP port-unreachable reply to an earlier send shows up
                        // as ConnectionReset on the next Receive. The loop reads again at once,
                        // with no delay.
                        continue;
                    }

                    onException?.Invoke("ListenForUDPData() -> Receive() SocketException", ex);
                    // The pause keeps a persistent socket error from spinning the loop and
                    // flooding onException.
                    Thread.Sleep(250);
                    continue;
                }
                catch (Exception ex)
                {
                    if (!_running)
                    {
                        break;
                    }

                    onException?.Invoke("ListenForUDPData() -> Receive() SocketException", ex);
                    Thread.Sleep(250);
                    continue;
                }

                // UDP RX Trace for each frame received
                if (traceRx)
                {
                    onConsole?.Invoke($"ListenForUDPData() -> Received UDP RX Datagram [{receivedBytes.Length} bytes] From {remoteEndPoint}");
                }

                try
                {
                    // Each subscriber call has its own try block, so a throwing onDataBytes
                    // handler neither blocks onDataString nor stops the loop.
                    onDataBytes?.Invoke(remoteEndPoint, receivedBytes);
                }
                catch (Exception ex)
                {
                    onException?.Invoke("onDataBytes subscriber error:", ex);
                }

                try
                {
                    // Each datagram is decoded on its own with the current textEncoding. Under the
                    // default encodings, invalid bytes become replacement characters rather than
                    // throwing.
                    onDataString?.Invoke(remoteEndPoint, textEncoding.GetString(receivedBytes));
                }
                catch (Exception ex)
                {
                    onException?.Invoke("onDataString subscriber error:", ex);
                }
            }

            onConsole?.Invoke("ListenForUDPData() -> Stopped!");
        }

        /// <summary>
        /// This sends to the endpoint parsed in the constructor. If that endpoint is null, the byte
        /// overload reports an ArgumentNullException.
        /// </summary>
        public void Send(string data) => Send(data, _remoteEP);
        
        public void Send(string data, IPEndPoint ep)
        {
            try
            {
                // A null or empty string is dropped without logging anything.
                if (string.IsNullOrEmpty(data))
                    return;

                onConsole?.Invoke($"Sending UDP Datagram: {data}");

                byte[] bytes = textEncoding.GetBytes(data);

                Send(bytes, ep);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"Send(string) UDP Async Send Error:", ex);
            }
        }

        public void Send(byte[] data) => Send(data, _remoteEP);

        public void Send(byte[] data, IPEndPoint ep)
        {
            try
            {
                // Null or empty data is a silent no-op, checked before the endpoint, so an empty
                // send with a null endpoint reports nothing.
                if (data == null || data.Length == 0)
                    return;

                if (ep == null)
                {
                    throw new ArgumentNullException(
                        nameof(ep),
                        $"Invalid UDP endpoint for send (_ip: {_ip})");
                }

                onConsole?.Invoke($"Sending UDP Datagram Bytes [{data.Length} bytes] → {ep}");

                UdpClient localClient;
                lock (_lock)
                {
                    // This is a snapshot. If Stop closes the client right afterwards, the send
                    // throws and the error is reported through the catch below.
                    localClient = _client;
                }

                // When RX is running, send on the existing receive socket.
                if (localClient != null)
                {
                    // Sending from the bound receive socket makes the source port equal _port, so
                    // replies come back to this receiver.
                    localClient.Send(data, data.Length, ep);
                    return;
                }

                // Otherwise send on a short-lived socket with an OS-assigned port.
                System.Net.Sockets.Socket tempEphemeralSocket = new System.Net.Sockets.Socket(
                    AddressFamily.InterNetwork,
                    SocketType.Dgram,
                    ProtocolType.Udp);

                try
                {
                    // The short-lived socket needs its own broadcast flag, or sends to a broadcast
                    // address fail.
                    tempEphemeralSocket.EnableBroadcast = _broadcast;

                    tempEphemeralSocket.SendTo(data, ep);
                }
                finally
                {
                    tempEphemeralSocket.Dispose();
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke($"Send(byte[]) UDP Async Send Error:", ex);
            }
        }

        /// <summary>
        /// The returned Task is discarded. The core catches all exceptions itself, so nothing is
        /// left unobserved.
        /// </summary>
        public void SendAsync(string data) => SendAsyncCore(data, _remoteEP);
        
        public void SendAsync(string data, IPEndPoint ep) => SendAsyncCore(data, ep);

        /// <summary>
        /// Encodes the string with <see cref="textEncoding"/> and sends it asynchronously.
        /// Exceptions are reported to <c>onException</c>.
        /// </summary>
        private async Task SendAsyncCore(string data, IPEndPoint ep)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }

                onConsole?.Invoke($"Async UDP Send: {data}");
                byte[] bytes = textEncoding.GetBytes(data);
                // Encoding errors are caught here; send errors are handled inside the byte
                // overload.
                await SendAsyncCore(bytes, ep).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SendAsync(string) error:", ex);
            }
        }

        public void SendAsync(byte[] data) => SendAsyncCore(data, _remoteEP);

        public void SendAsync(byte[] data, IPEndPoint ep) => SendAsyncCore(data, ep);

        /// <summary>
        /// Core async send. Uses the existing receive socket when RX is running,
        /// otherwise sends on a short-lived socket on the thread pool.
        /// </summary>
        private async Task SendAsyncCore(byte[] data, IPEndPoint ep)
        {
            try
            {
                if (data == null || data.Length == 0)
                {
                    return;
                }

                if (ep == null)
                {
                    throw new ArgumentNullException(
                        nameof(ep),
                        $"Invalid UDP endpoint for send (_ip: {_ip})");
                }

                onConsole?.Invoke($"Async UDP Send [{data.Length} bytes] → {ep}");

                UdpClient rxActiveClient;
                lock (_lock)
                {
                    rxActiveClient = _client;
                }
                if (rxActiveClient != null)
                {
                    // When the receive socket is active, the send is awaited on it directly, with
                    // the same source-port behaviour as the synchronous path.
                    await rxActiveClient.SendAsync(data, data.Length, ep).ConfigureAwait(false);
                    return;
                }

                // The synchronous SendTo runs on the thread pool so the caller is not blocked. The
                // inner catch reports errors from that work before they reach the awaiting code.
                await Task.Run(() =>
                {
                    try
                    {
                        using (var tempEphemeralSocket = new Socket(
                            AddressFamily.InterNetwork,
                            SocketType.Dgram,
                            ProtocolType.Udp))
                        {
                            tempEphemeralSocket.EnableBroadcast = _broadcast;
                            tempEphemeralSocket.SendTo(data, ep);
                        }
                    }
                    catch (Exception ex)
                    {
                        onException?.Invoke("SendAsync(byte[]) background send error:", ex);
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SendAsync(byte[]) error:", ex);
            }
        }
    }
}
