using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{

    /// <summary>
    /// Listens for UDP datagrams on one port across all IPv4 adapters and raises the callbacks on a
    /// background thread. Start and Stop may be called repeatedly, and Dispose only calls Stop.
    /// </summary>
    public class SOLNOTECBroadcastListener : IDisposable
    {

        /// <summary>
        /// Console output
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Exception output
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Received posted messages
        /// </summary>
        public Action<string> onMessageReceived;

        /// <summary>
        /// Message received from another user.
        /// This sender receives its own messages.
        /// If you don't want to receive these, just ignore the timestamp that matches.
        /// </summary>
        public Action<IPEndPoint, string> onMessageReceivedFrom;

        /// <summary>
        /// UDP port to listen to
        /// </summary>
        private int _port;

        /// <summary>
        /// Socket - protected by the sync lock
        /// </summary>
        private UdpClient _listener;

        /// <summary>
        /// Background thread
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// True while listening
        /// </summary>
        private volatile bool _running;

        /// <summary>
        /// Socket sync
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="port"></param>
	    public SOLNOTECBroadcastListener(int port)
        {
            _port = port;
        }

        /// <summary>
        /// Returns true if we're running
        /// </summary>
        public bool IsRunning => _running;

        /// <summary>
        /// Close everything down
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECBroadcastListener.Dispose ()");
            Stop();
        }

        /// <summary>
        /// Start listening
        /// </summary>
        public void Start()
        {
            UdpClient listener = null;
            try
            {
                if (_running)
                {
                    return;
                }

                // Debug
                onConsole?.Invoke(string.Format("SOLNOTECBroadcastListener.Start UDP {0}", _port));

                // Open a UDP socket, reusing any broadcast and accepting all adapters
                listener = new UdpClient(AddressFamily.InterNetwork);
                // Sharing must be allowed before Bind; otherwise a second listener on the same
                // port makes Bind throw.
                listener.ExclusiveAddressUse = false;
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Client.Bind(new IPEndPoint(IPAddress.Any, _port));

                // Pass
                lock (_sync)
                {
                    // Published under the lock so Stop can find and close it.
                    _listener = listener;
                }
                // Set before the thread starts, or the loop would see false and exit at once.
                _running = true;

                // Run thread
                _thread = new Thread(() => Listen(listener))
                {
                    IsBackground = true,
                    Name = string.Format("SOLNOTECBroadcastListener {0}", _port)
                };
                // The thread receives the local socket, not the field, so Stop clearing the field
                // never hands it a null.
                _thread.Start();
            }
            catch (Exception e)
            {
                // Roll back a partial start, clearing the field only if it still holds this
                // attempt's socket.
                _running = false;
                lock (_sync)
                {
                    if (ReferenceEquals(_listener, listener))
                    {
                        _listener = null;
                    }
                }
                try
                {
                    // Close errors are swallowed so the start failure is the one reported.
                    listener?.Close();
                }
                catch
                {
                }
                onException?.Invoke("SOLNOTECBroadcastListener.Start", e);
            }
        }

        /// <summary>
        /// Stop listening
        /// </summary>
        public void Stop()
        {
            try
            {
                // Nothing to do if never started or already stopped, so a second Stop returns
                // here.
                if (!_running && _listener == null)
                {
                    return;
                }
                onConsole?.Invoke("SOLNOTECBroadcastListener.Stop ()");

                // Tell the thread we're no longer running
                _running = false;

                // Close the socket, waking Receive
                UdpClient listener;
                // _running is already false, so the error Receive raises when the socket closes is
                // read as shutdown and not reported.
                lock (_sync)
                {
                    listener = _listener;
                    _listener = null;
                }
                try
                {
                    // Closing the socket is what unblocks the Receive in Listen.
                    listener?.Close();
                }
                catch
                {
                }

                // Wait for thread up to one and a half seconds
                var thread = _thread;
                _thread = null;
                // A handler on the listen thread may call Stop, and a thread cannot wait for its
                // own exit, so the join is skipped there.
                if (thread != null
                    && !ReferenceEquals(thread, Thread.CurrentThread)
                    && thread.IsAlive
                    && !thread.Join(1500))
                {
                    // After 1.5 s the thread is left to finish on its own; being a background
                    // thread, it does not keep the process alive.
                    onConsole?.Invoke("SOLNOTECBroadcastListener.Stop () - thread did not exit within shutdown window");
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECBroadcastListener.Stop", e);
            }
        }

        /// <summary>
        /// Thread loop - receives datagrams until the socket is closed
        /// </summary>
        /// <param name="listener">The socket this thread instance owns</param>
        private void Listen(UdpClient listener)
        {
            onConsole?.Invoke(string.Format("SOLNOTECBroadcastListener.Listen {0}", _port));
            try
            {
                while (_running)
                {
                    // Recreated each pass; Receive fills in the sender's address.
                    var endpoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] datagram;
                    try
                    {
                        datagram = listener.Receive(ref endpoint);
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    catch (SocketException se)
                    {
                        // Once stopped, any socket error is the expected wake-up, not a fault.
                        if (!_running)
                        {
                            break;
                        }
                        // Stale UDP ICMP port-unreachable error - ignore and keep listening
                        if (se.SocketErrorCode == SocketError.ConnectionReset)
                        {
                            continue;
                        }
                        onException?.Invoke("SOLNOTECBroadcastListener.Listen", se);
                        // The pause stops a repeating error from spinning the loop and flooding
                        // onException.
                        Thread.Sleep(250);
                        continue;
                    }

                    // Anything received, raise external events
                    try
                    {
                        var msg = SOLNOTECCopy.BytesToString(datagram);     // one char per byte
                        onConsole?.Invoke(string.Format("SOLNOTECBroadcastListener.Listen {0} {1}", msg, endpoint));
                        // Handler exceptions are caught per datagram, so one bad handler does not
                        // end the loop.
                        onMessageReceived?.Invoke(msg);
                        onMessageReceivedFrom?.Invoke(endpoint, msg);
                    }
                    catch (Exception e)
                    {
                        onException?.Invoke("SOLNOTECBroadcastListener.Receive", e);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions after Stop are expected and not reported.
                if (_running)
                {
                    onException?.Invoke("SOLNOTECBroadcastListener.Listen", e);
                }
            }
            finally
            {
                onConsole?.Invoke(string.Format("SOLNOTECBroadcastListener.UnListen {0}", _port));
            }
        }

    }

}
