using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// A tolerant TCP client for device drivers talking to raw socket
    /// endpoints: it connects to a single host, keeps a read loop running
    /// on its own background thread, reconnects itself after a delay
    /// whenever the link drops (if <see cref="autoReconnect"/> is set),
    /// and logs its connection lifecycle and received data through the console.
    /// </summary>
    public class SOLNOTECTcp : IDisposable
    {
        /// <summary>
        /// Diagnostic logging, e.g. set to <c>Crestron.SimplSharp.CrestronConsole.PrintLine</c>.
        /// </summary>
        public Action<string> onConsole = null;

        /// <summary>
        /// Called whenever an exception is caught, with a short description of
        /// what was being attempted. Decouples the class from the console;
        /// see <see cref="onConsole"/>.
        /// </summary>
        public Action<string, Exception> onException = null;

        /// <summary>
        /// Called when the address given to <see cref="Link"/> is empty, or its
        /// host name can't be resolved on the first attempt - supply a fresh
        /// address and call <see cref="Link"/> again for another attempt.
        /// </summary>
        public Action<Exception> onInvalidAddress = null;

        /// <summary>
        /// Called, from a background thread, with a copy of every raw packet
        /// received (only invoked when at least one byte actually arrived).
        /// </summary>
        public Action<byte[]> onRx = null;

        /// <summary>
        /// Called, from a background thread, with every received packet - see <see cref="onRx"/> -
        /// decoded as UTF-8 with whitespace (including carriage-return/line-feed) trimmed
        /// from both ends.
        /// </summary>
        public Action<string> onRxTrim = null;

        /// <summary>
        /// Called, from a background thread, each time the link (re-)establishes a connection -
        /// the initial one just after <see cref="Link"/>, or any later reconnect.
        /// </summary>
        public Action onConnected = null;

        /// <summary>
        /// Called, from a background thread, whenever an established connection is lost,
        /// or when a connection attempt fails without <see cref="autoReconnect"/> set -
        /// to allow the device driver to clear its volatile state.
        /// </summary>
        public Action onDisconnected = null;

        /// <summary>
        /// Called, from a background thread, once per wait of <see cref="reconnectDelay"/>
        /// seconds before retrying the connection.
        /// </summary>
        public Action onReconnecting = null;

        /// <summary>
        /// Called, from a background thread, each time a connection comes back up after
        /// having been lost - i.e. excludes the first time <see cref="onConnected"/>
        /// would be - to allow the device driver to query the device's volatile
        /// state to catch up on what it may have missed.
        /// </summary>
        public Action onReconnected = null;

        /// <summary>
        /// Called, from a background thread, once <see cref="heartbeatInterval"/> seconds
        /// have passed without any data received (disabled if zero) - the driver can
        /// then send something to prompt the device. If still nothing arrives within
        /// <see cref="heartbeatTimeout"/> further seconds, the connection is dropped.
        /// </summary>
        public Action onHeartbeat = null;

        private string _host;
        private int _port;
        private TcpClient _client;
        private NetworkStream _stream;
        private Thread _thread;
        private volatile bool _linked;
        private int _generation;    // Link generation: bumped by every Link/UnLink/Dispose so a dying link's teardown can only ever touch its own connection
        private volatile bool _disposed;      // Set by Dispose - makes the link permanently terminal so a late Link can't restart it
        private int _heartbeatInterval;
        private bool _autoReconnect;
        private readonly object _lock = new object();
        private readonly object _txLock = new object();     // serialises TxSend only, so teardown's lock never waits behind a blocked Write
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _firstAttemptEvent = new ManualResetEvent(false);
        private int _keepAliveStart = 10;
        private int _keepAliveRepeat = 10;
        private int _connectTimeout = 10;
        private int _reconnectDelay = 5;
        private int _writeTimeout = 10;
        private int _heartbeatTimeout = 15;
        private bool _traceRx = true;

        /// <summary>
        /// OS-level keep-alive: seconds of idle before the first probe, applied when a
        /// connection is established (see also <see cref="keepAliveRepeat"/>).
        /// </summary>
        public int keepAliveStart
        {
            get { return _keepAliveStart; }
            set { _keepAliveStart = value; }
        }

        /// <summary>
        /// OS-level keep-alive: seconds between probes.
        /// </summary>
        public int keepAliveRepeat
        {
            get { return _keepAliveRepeat; }
            set { _keepAliveRepeat = value; }
        }

        /// <summary>
        /// Seconds to wait for a connection attempt before treating it as failed.
        /// </summary>
        public int connectTimeout
        {
            get { return _connectTimeout; }
            set { _connectTimeout = value; }
        }

        /// <summary>
        /// Seconds to wait before retrying a dropped or failed connection.
        /// </summary>
        public int reconnectDelay
        {
            get { return _reconnectDelay; }
            set { _reconnectDelay = value; }
        }

        /// <summary>
        /// Seconds to wait for a send to complete, applied when a connection is
        /// established; defaults to 10. A send that fails closes the connection.
        /// </summary>
        public int writeTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        /// <summary>
        /// Seconds without received data before <see cref="onHeartbeat"/> is invoked -
        /// defaults to zero, disabled. Any data at all restarts the wait.
        /// </summary>
        public int heartbeatInterval
        {
            get { return _heartbeatInterval; }
            set { _heartbeatInterval = value; }
        }

        /// <summary>
        /// Seconds after a heartbeat to wait for data before the connection is dropped - defaults to 15.
        /// </summary>
        public int heartbeatTimeout
        {
            get { return _heartbeatTimeout; }
            set { _heartbeatTimeout = value; }
        }

        /// <summary>
        /// Whether every received packet is echoed to <see cref="onConsole"/> as
        /// hex - defaults to true; turn it off for chatty
        /// devices/long-running links where the console output isn't needed.
        /// </summary>
        public bool traceRx
        {
            get { return _traceRx; }
            set { _traceRx = value; }
        }

        /// <summary>
        /// Whether a dropped connection is retried after <see cref="reconnectDelay"/> seconds,
        /// until <see cref="UnLink"/> is called - otherwise, loss of link is permanent.
        /// </summary>
        public bool autoReconnect
        {
            get { return _autoReconnect; }
            set { _autoReconnect = value; }
        }

        public bool isLinked { get { return _linked; } }
        public bool isConnected
        {
            get
            {
                // Taken under _lock so client and stream are read as the pair the link installs or
                // clears together.
                lock (_lock)
                {
                    try
                    {
                        if (_client == null || _stream == null) { return false; }

                        // Connected reflects the socket as of its last I/O, so a peer that
                        // vanished silently still reads as connected until a read or write fails.
                        return _client.Connected;
                    }
                    catch { return false; }
                }
            }
        }

        /// <summary>
        /// Stops the link for good and closes the underlying socket - safe to call more than once.
        /// Unlike <see cref="UnLink"/>, the link can't be started again afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) { return; }

            _disposed = true;
            if (onConsole != null) { onConsole("TCP: Disposing link"); }
            // False means the link thread may still be running, so the wait handles it uses are
            // left open rather than closed under it.
            if (!_stop())
            {
                return;     // Called from within the link thread, or it didn't exit in time
            }
            
            try { _stopEvent.Close(); } catch { }
            try { _firstAttemptEvent.Close(); } catch { }
        }

        /// <summary>
        /// Stops the connection and link thread - calling Link afterwards starts a new link.
        /// </summary>
        public void UnLink()
        {
            if (_disposed) { return; }  // Disposing already 

            if (onConsole != null) { onConsole("TCP: Closing link"); }
            _stop();
        }

        /// <summary>
        /// Starts a link to the given address and port on a background thread, stopping any link
        /// already running, without blocking the calling thread for the life of the connection.
        /// If <paramref name="waitForFirstAttempt"/> is set, waits (up to connectTimeout + 2 seconds)
        /// for the first connection attempt and returns whether it connected; otherwise returns false
        /// straight away. The link thread carries on reconnecting if <see cref="autoReconnect"/> is set.
        /// Returns false without throwing once disposed (see <see cref="onException"/>) or when the
        /// address is empty (see <see cref="onInvalidAddress"/>).
        /// </summary>
        public bool Link(string ipAddress, int ipPort, bool waitForFirstAttempt = true)
        {
            if (onConsole != null) { onConsole(String.Format("TCP: Link {0} : {1}", ipAddress, ipPort)); }

            if (_disposed)
            {
                if (onException != null) { onException("TCP: Link while Disposed", new ObjectDisposedException(nameof(SOLNOTECTcp))); }
                return false;
            }

            // Runs before the address check, so an empty address still stops whatever link was
            // running.
            _stop();       // Disconnect an existing link if one is currently running

            if (String.IsNullOrWhiteSpace(ipAddress)) { if (onInvalidAddress != null) { onInvalidAddress(new ArgumentException("TCP: No address")); } return false; }

            _host = ipAddress.Trim();
            _port = ipPort;

            // Both events are cleared before the new thread starts, so a signal left from the
            // previous link can't cut short the new connect attempt or the wait below.
            _stopEvent.Reset();
            _firstAttemptEvent.Reset();
            _linked = true;
            // The thread keeps this generation; any later Link, UnLink or Dispose bumps it and the
            // thread then winds down.
            int gen = Interlocked.Increment(ref _generation);
            _thread = new Thread(() => _linkThread(gen)) { IsBackground = true, Name = string.Format("SOLNOTECTcp - {0} : {1}", _host, _port) };
            _thread.Start();

            if (!waitForFirstAttempt) { return false; }
            // Two seconds beyond the connect timeout, e.g. 12 s with the default 10. The thread's
            // finally also sets the event, so the wait ends early if the thread finishes.
            _firstAttemptEvent.WaitOne(TimeSpan.FromSeconds(connectTimeout + 2));
            // Reports the state at this moment, so a connection dropped right after the first
            // attempt returns false; with waitForFirstAttempt off, false says nothing about the
            // outcome.
            return isConnected;
        }

        private bool _isCurrent(int gen)
        {
            return _linked && gen == Volatile.Read(ref _generation);      // This thread's link, and its shutdown not already requested
        }

        /// <summary>
        /// Runs one link generation: connect, read until the connection ends, then retry while
        /// autoReconnect is set and the generation is still current.
        /// </summary>
        private void _linkThread(int gen)
        {
            bool first = true;
            bool reconnected = false;
            int attempt = 0;

            try
            {
                while (_isCurrent(gen))
                {
                    bool ok = _connect(first, gen);
                    if (first)
                    {
                        first = false;
                        // Guarded so a thread already replaced can't release the wait of the Link
                        // that replaced it, which reset this event before starting its own thread.
                        if (_isCurrent(gen)) { _firstAttemptEvent.Set(); }  // First attempt made - telegraph Link() that it can stop blocking now
                    }

                    if (ok)
                    {
                        // The attempt number in the log restarts after every successful
                        // connection.
                        attempt = 0;
                        // reconnected is only true after a first success, so onReconnected fires
                        // on the second and every later connection, after onConnected.
                        if (reconnected) { onReconnected?.Invoke(); }
                        reconnected = true;

                        _readLoop(gen);       // wait for data to come in, will exit on error/timeout
                        _closeIfCurrent(gen);      // close the link, so the reconnect below is always at a clean starting point

                        if (!_isCurrent(gen)) { break; }

                        if (onConsole != null) { onConsole(String.Format("TCP: Disconnected: {0} : {1}", _host, _port)); }
                        onDisconnected?.Invoke();
                    }
                    else if (!this.autoReconnect && _isCurrent(gen))
                    {
                        // Without autoReconnect a failed attempt is final, so the driver is told
                        // here; with it, failed attempts only log and retry.
                        onDisconnected?.Invoke();
                    }
                        

                    if (!this.autoReconnect || !_isCurrent(gen)) { break; }

                    if (onConsole != null) { onConsole(String.Format("TCP: Reconnecting: {0} : {1} attempt #{2} in {3}s", _host, _port, ++attempt, reconnectDelay)); }
                    onReconnecting?.Invoke();
                    if (_stopEvent.WaitOne(TimeSpan.FromSeconds(reconnectDelay))) { break; }      // UnLink telegraphing us to stop reconnecting even if waiting
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                if (onException != null) { onException("TCP: Link thread", ex); }
            }
            finally
            {
                if (gen == Volatile.Read(ref _generation))      // A link UnLink/Dispose already replaced must not tear down its successor's connection
                {
                    _linked = false;
                    _closeIfCurrent(gen);
                    _firstAttemptEvent.Set();      // Just in case
                }
                
                if (onConsole != null) { onConsole(String.Format("TCP: Link ended: {0} : {1}", _host, _port));  }
            }
        }

        /// <summary>
        /// Returns true only once the new connection is installed for this generation; connect
        /// failures are reported through the callbacks and return false.
        /// </summary>
        private bool _connect(bool first, int gen)
        {
            if (onConsole != null) { onConsole(String.Format("TCP: Connecting: {0} : {1}", _host, _port)); }

            _closeIfCurrent(gen);       // drop any connection already open, so the attempt below starts from a clean state

            TcpClient client = null;
            try
            {
                client = new TcpClient();
                IAsyncResult ar = client.BeginConnect(_host, _port, null, null);
                // Index 0 is the connect completing, 1 is _stopEvent set by _stop; anything else
                // is WaitHandle.WaitTimeout after connectTimeout seconds.
                int fired = WaitHandle.WaitAny(new WaitHandle[] { ar.AsyncWaitHandle, _stopEvent }, TimeSpan.FromSeconds(connectTimeout));
                if (fired != 0)
                {
                    if (onConsole != null) { onConsole(fired == 1 ? "TCP: Cancelling connect attempt" : "TCP: Connect attempt timed out"); }
                    try { client.Close(); } catch { }           
                    return false;
                }
                
                // A refused or otherwise failed connect throws a SocketException here, handled
                // below.
                client.EndConnect(ar);

                client.NoDelay = true;      // Nagle off
                _enableKeepAlive(client);      // enable OS keep-alive (fast dead-connection detection)
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = -1;     // the read loop uses Socket.Poll for its read-timeout/heartbeat tick instead
                // Milliseconds, e.g. 10000 for the default 10 s; a write blocked longer throws
                // IOException in TxSend.
                stream.WriteTimeout = (writeTimeout * 1000);

                lock (_lock)
                {
                    if (!_isCurrent(gen))      // UnLink/Dispose landed while connecting - don't install on a dying generation
                    {
                        try { client.Close(); } catch { }
                        return false;
                    }
                    _client = client;
                    _stream = stream;
                }

                if (onConsole != null) { onConsole(String.Format("TCP: Connected: {0} : {1}", _host, _port)); }
                onConnected?.Invoke();
                return true;
            }
            catch (SocketException ex)
            {
                try { client?.Close(); } catch { }

                if (onConsole != null) { onConsole(string.Format("TCP: Socket connect failed: {0} : {1} - {2}", _host, _port, ex.SocketErrorCode)); }
                // Only an unresolvable host on the first attempt reaches onInvalidAddress; later
                // failures and other errors just retry or end the link.
                if (first &&  ex.SocketErrorCode == SocketError.HostNotFound) { if (onInvalidAddress != null) { onInvalidAddress(ex); } }
                return false;
            }
            catch (ObjectDisposedException)     // UnLink/Dispose closed the handle mid-connect - the generation guard bows out next pass
            {
                try { client?.Close(); } catch { }
                return false;
            }
            catch (Exception ex)
            {
                try { client?.Close(); } catch { }
                if (onException != null) { onException("TCP: Connect", ex); }
                return false;
            }
        }

        // Stops the running link and waits for its thread to exit
        private bool _stop()      // Returns true once the link thread is gone, false if called from it or it didn't exit in time
        {
            _linked = false;
            Interlocked.Increment(ref _generation);  // the dying thread (if any) must never tear down whatever connection the next link has open

            _stopEvent.Set();      // Break out of any connect attempt or reconnect wait
            // Closes without a generation check, since the generation was just bumped and
            // _closeIfCurrent would now skip it.
            _closeAll();      // Close the connection, so the read loop exits

            Thread old = _thread;       // Wait for the link thread to exit, if not null
            _thread = null;
            if (old == null) { return true; }       // done
            if (old == Thread.CurrentThread) { return false; }  // called itself

            try
            {
                // The join runs outside _lock, so the thread's own teardown, which takes that
                // lock, can still finish.
                if (old.Join(TimeSpan.FromSeconds(3))) { return true; }      // end nicely, supposedly
                if (onConsole != null) { onConsole("TCP: Link thread didn't exit after 3s"); }
            }
            catch (Exception ex)
            {
                if (onException != null) { onException("TCP: Join link thread", ex); }
            }
            return false;
        }

        // Closes whatever connection is open, regardless of which link opened it
        private void _closeAll()
        {
            lock (_lock)
            {
                try { _stream?.Close(); } catch { }
                try { _client?.Close(); } catch { }
                _stream = null;
                _client = null;
            }
        }

        // Link thread only - does not close if its link has already been replaced
        private void _closeIfCurrent (int gen)       
        {
            lock (_lock)
            {
                if (gen != Volatile.Read(ref _generation)) { return; }        // Replaced by a newer link - its connection isn't ours to close
                try { _stream?.Close(); } catch { }
                try { _client?.Close(); } catch { }
                _stream = null;
                _client = null;
            }
        }

        // Closes the connection after a failed write, as long as it hasn't already been replaced in the meantime
        private void _closeIfStream(NetworkStream expected)
        {
            lock (_lock)
            {
                // Compared with the stream the failing write used, so a connection installed by a
                // reconnect in the meantime stays open.
                if (expected == null || _stream != expected) { return; }        // Already been replaced, do nothing
                try { _stream?.Close(); } catch { }
                try { _client?.Close(); } catch { }
                _stream = null;
                _client = null;
            }
        }

        // Turns OS keep-alive probing off on the current connection
        public void disableKeepAlive()
        {
            // Acts only on the connection open now; each new connection turns keep-alive back on
            // in _connect.
            lock (_lock) { _setKeepAlive(_client, 0); }
        }

        // Turns OS keep-alive probing on for the current connection
        public void enableKeepAlive()
        {
            lock (_lock) { _setKeepAlive(_client, 1); }
        }

        private void _enableKeepAlive(TcpClient client)
        {
            try
            {
                if (client?.Client == null) { return; }

                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                _setKeepAlive(client, 1); // SIO_KEEPALIVE_VALS
            }
            catch (Exception ex)
            {
                if (onConsole != null) { onConsole("TCP: Enable keep-alive failed: " + ex.Message); }
            }
        }

        // Passes the keep-alive on/off switch and timings (in milliseconds) to the socket
        private void _setKeepAlive(TcpClient client, int onOff)
        {
            try
            {
                if (client?.Client == null) { return; }

                if (onConsole != null) { onConsole(String.Format("TCP: Keep-alive: {0} start {1}s repeat {2}s", onOff, keepAliveStart, keepAliveRepeat)); }
                // Three uint words - on/off, idle time, probe interval - in milliseconds, e.g.
                // start 10 and repeat 10 give 1, 10000, 10000.
                int word = Marshal.SizeOf(typeof(uint));
                byte[] vals = new byte[word * 3];
                Buffer.BlockCopy(BitConverter.GetBytes((uint)onOff), 0, vals, 0, word);
                Buffer.BlockCopy(BitConverter.GetBytes((uint)(keepAliveStart * 1000)), 0, vals, word, word);
                Buffer.BlockCopy(BitConverter.GetBytes((uint)(keepAliveRepeat * 1000)), 0, vals, word * 2, word);
                // KeepAliveValues maps to SIO_KEEPALIVE_VALS; where the platform rejects it, the
                // failure is only logged and the connection carries on.
                client.Client.IOControl(IOControlCode.KeepAliveValues, vals, null);
            }
            catch (Exception ex)
            {
                if (onConsole != null) { onConsole("TCP: Keep-alive tuning failed: " + ex.Message); }
            }
        }

        /// <summary>
        /// Returns on stop, read error, remote close or heartbeat timeout; the link thread closes
        /// the connection afterwards.
        /// </summary>
        private void _readLoop(int gen)
        {
            if (onConsole != null) { onConsole("TCP: Reading"); }

            byte[] buffer = new byte[8192];
            int n = 0;
            bool heartbeatSent = false;
            // GetMaxCharCount leaves room for bytes the decoder carries over from the previous
            // read, so GetChars can't overrun this buffer.
            char[] charBuffer = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];     // allocated once per connection, not for every packet
            // One decoder per connection keeps its state across reads, so a UTF-8 character split
            // between two packets decodes once its remainder arrives.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            DateTime heartbeating = DateTime.UtcNow;

            while (_isCurrent(gen))
            {
                Socket socket;
                NetworkStream stream;
                lock (_lock)
                {
                    if (gen != Volatile.Read(ref _generation))      // UnLink/Link replaced us - don't read from their connection
                    {
                        break;
                    }
                    // Only the references are taken under the lock; Poll and Read run outside it
                    // so teardown never waits behind a blocked read.
                    socket = _client?.Client;
                    stream = _stream;
                }
                
                if (socket == null || stream == null) { return; }       // connection gone, back to the link thread to recover

                try
                {
                    if (!socket.Poll(1000000, SelectMode.SelectRead))       // 1 second wait, so heartbeats and shutdown are checked every second
                    {
                        // With no onHeartbeat handler nothing is timed, and the connection is
                        // never dropped for silence.
                        if (heartbeatInterval > 0 && onHeartbeat != null)
                        {
                            // Measured from the last data, or the start of this connection, e.g.
                            // interval 30 and timeout 15 send the heartbeat at about 30 s and drop
                            // at about 45 s, checked once a second.
                            double gap = (DateTime.UtcNow - heartbeating).TotalSeconds;
                            if (!heartbeatSent && gap >= heartbeatInterval)
                            {
                                heartbeatSent = true;
                                if (onConsole != null) { onConsole(String.Format("TCP: Heartbeat {0}s", gap)); }
                                // A throwing handler is reported but still counts as sent, so the
                                // drop timer keeps running.
                                try { onHeartbeat(); } catch (Exception ex) { if (onException != null) { onException("TCP: Heartbeat", ex); } }
                            }
                            else if (heartbeatSent && gap >= heartbeatInterval + heartbeatTimeout)  // exit loop if wait time for heartbeat was exceeded.
                            {
                                if (onConsole != null) { onConsole(String.Format("TCP: Heartbeat timed out in {0}s", heartbeatTimeout)); }
                                break;
                            }
                        }
                        continue;
                    }

                    // Poll also reports readable when the peer closes or resets, which this Read
                    // then shows as 0 bytes or an exception.
                    n = stream.Read(buffer, 0, buffer.Length);
                }
                catch (ObjectDisposedException)     // Link closed the stream out from under the read, i.e. on reconnect.
                {
                    break;
                }
                catch (System.IO.IOException ex)
                {
                    if (onConsole != null) { onConsole("TCP: Read error: " + ex.Message); }
                    break;
                }
                catch (SocketException ex)
                {
                    if (onConsole != null) { onConsole(String.Format("TCP: Read error: {0}", ex.SocketErrorCode)); }
                    break;
                }

                if (n == 0)     // The remote end closed the connection
                {
                    if (onConsole != null) { onConsole("TCP: Remote disconnected"); }
                    break;
                }

                heartbeating = DateTime.UtcNow;     // Data arrived, so the connection is still alive
                heartbeatSent = false;      // back to timing for another heartbeat

                if (traceRx)
                {
                    if (onConsole != null) { onConsole(String.Format("TCP: Rx {0} bytes: {1}", n, BitConverter.ToString(buffer, 0, n).Replace('-', ' '))); }
                }

                try
                {
                    byte[] full = new byte[n];      // A copy of this packet
                    Buffer.BlockCopy(buffer, 0, full, 0, n);        
                    // A copy is handed out so a handler may keep it after the buffer is refilled
                    // by the next read.
                    onRx?.Invoke(full);

                    int chars = decoder.GetChars(buffer, 0, n, charBuffer, 0);      // Decode as UTF-8, then trim
                    // Zero chars means the packet held only part of a character; onRxTrim waits
                    // for the rest while onRx has already fired.
                    if (chars > 0)
                    {
                        onRxTrim?.Invoke(new string(charBuffer, 0, chars).Trim());
                    }
                }
                catch (Exception ex)
                {
                    // Handler failures are reported without ending the read loop or the
                    // connection.
                    if (onException != null) { onException("TCP: Rx handler", ex); }
                }
            }
        }

        /// <summary>
        /// Sends a string with an appended string, the default being \x0D (\r)
        /// </summary>
        public void TxAppend(string data, string append = "\r")
        {
            if (onConsole != null) { onConsole("TCP: Tx serial @ " + data); }
            Tx(data + append);
        }

        /// <summary>
        /// Sends a string as is, see TxSend(string data)
        /// </summary>
        public void Tx(string data)
        {
            TxSend(data);
        }

        /// <summary>
        /// Sends raw bytes as is, see TxSend(byte[] data)
        /// </summary>
        public void Tx(byte[] data)
        {
            TxSend(data);
        }

        /// <summary>
        /// Encodes the string to UTF8 and converts to a byte data format for sending, sends using TxSend(byte[] data) - With no appended ASCII characters added to the end of the command.
        /// </summary>
        public bool TxSend(string data)
        {
            if (onConsole != null) { onConsole("TCP: Tx UTF8 encoding raw string @ " + data + " with no appended characters"); }
            return TxSend(Encoding.UTF8.GetBytes(data ?? string.Empty));
        }

        /// <summary>
        /// Returns whether the send completed, otherwise false. A failed write closes the connection.
        /// </summary>
        public bool TxSend(byte[] data)
        {
            if (onConsole != null) { onConsole(String.Format("TCP: Tx writing {0} bytes", data?.Length ?? 0)); }

            NetworkStream stream;
            // Snapshot under _lock; the write runs outside it, under _txLock, so _stop can close
            // the stream and unblock a stuck write.
            lock (_lock) { stream = _stream; }
            if (!_linked || stream == null)
            {
                if (onConsole != null) { onConsole("TCP: Link not open { " + BitConverter.ToString(data ?? new byte[] { }).Replace('-', ' ') + " }"); }
                return false;
            }

            // An empty send counts as success only while a connection is open; without one it
            // returned false above.
            if (data == null || data.Length == 0) { return true; }       // nothing to send

            try
            {
                lock (_txLock)              // serialises concurrent sends only - never
                {                       // the teardown lock
                    stream.Write(data, 0, data.Length);
                    stream.Flush();     
                }
                return true;
            }
            catch (System.IO.IOException ex)
            {
                if (onConsole != null) { onConsole("TCP: Write error (frame discarded): " + ex.Message); }
                _closeIfStream(stream);      // dispose of connection
                return false;
            }
            catch (SocketException ex) 
            {
                if (onConsole != null) { onConsole("TCP: Write error (frame discarded): " + ex.Message); }
                _closeIfStream(stream);      // dispose of connection
                return false;
            }
            catch (ObjectDisposedException ex)
            {
                if (onConsole != null) { onConsole("TCP: Write error (frame discarded): " + ex.Message); }
                _closeIfStream(stream);      // dispose of connection
                return false;
            }
            catch (Exception ex)
            {
                // Other exceptions are reported but leave the connection open.
                if (onException != null) { onException("TCP: Write", ex); }
                return false;
            }
        }
    }
}
