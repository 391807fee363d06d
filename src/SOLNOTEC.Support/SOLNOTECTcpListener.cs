using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    // Basic TCP listener; all reads happen on a single background worker thread.
    // Notes:
    // - Only one client at a time is accepted (SIMPL control systems typically use a single connection).
    public class SOLNOTECTcpListener : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<Exception> onInvalidAddress;
        public Action<byte[]> onRx;
        public Action<string> onRxTrim;
        public Action onConnected;
        public Action onDisconnected;
        public Action<IPEndPoint> onClientConnected;
        public Action<IPEndPoint> onClientDisconnected;
        public Action onReconnecting;  // SIMPL+ compatibility; unused by this implementation
        public Action onReconnected;   // SIMPL+ compatibility; unused by this implementation

        private int portNumber = 0;
        private TcpListener listener;
        private TcpClient tcpClient;
        private Thread listenerThread;
        private readonly object objLock = new object();
        private volatile bool isStarted;
        private bool _traceRx = true;

        // Property: is the listener running?
        public bool isLinked => isStarted;

        // Property: enable verbose RX tracing
        public bool traceRx
        {
            get => _traceRx;
            set => _traceRx = value;
        }

        public SOLNOTECTcpListener()
        {
        }

        public bool Link(int ipPort)
        {
            onConsole?.Invoke($"TCP Listener.Link({ipPort})");
            // UnLink first so a repeated Link releases the previous socket and worker before
            // binding again; when nothing was linked it returns without raising onDisconnected.
            UnLink();

            TcpListener tempListener = null;

            try
            {
                // Initialize port number and create the server. Listen on all interfaces; handle one
                // client at a time below.
                portNumber = ipPort;
                // An out-of-range port makes the constructor throw ArgumentOutOfRangeException,
                // which is reported through onException rather than onInvalidAddress.
                tempListener = new TcpListener(IPAddress.Any, portNumber);
                // Start() throws SocketException when the port is already bound, which goes to
                // onInvalidAddress.
                tempListener.Start();
                lock (objLock)
                {
                    // The listener is published only after Start() succeeds, so the worker and
                    // UnLink never see one that is not listening.
                    listener = tempListener;
                }
                // Must be set before the worker starts, or ServerFunction's loop would exit at
                // once.
                isStarted = true;

                // Run the listener on a dedicated background thread.
                listenerThread = new Thread(ServerFunction) 
                { 
                    IsBackground = true, 
                    Name = $"SOLNOTEC.Support.ServerWorker({portNumber})" 
                };
                listenerThread.Start();
                
                onConsole?.Invoke($"TCP Listener.Link({ipPort}) Succeeded!");
                // onConnected means the port is listening; a client arriving is reported through
                // onClientConnected.
                InvokeAction(onConnected, "Error in onConnected callback:");
                return true;
            }
            catch (SocketException ex)
            {
                // Errors from stopping the half-created listener are swallowed so the original
                // exception reaches the callback.
                try { tempListener?.Stop(); } catch { }
                lock (objLock)
                {
                    listener = null;
                }
                isStarted = false;
                onInvalidAddress?.Invoke(ex);
                return false;
            }
            catch (Exception ex)
            {
                try { tempListener?.Stop(); } catch { }
                lock (objLock)
                {
                    listener = null;
                }
                isStarted = false;
                onException?.Invoke("TCP Listener.Link() Error:", ex);
                return false;
            }
        }

        public void Dispose()
        {
            UnLink();
        }

        // Closes all sockets and stops the listening thread politely; safe to call from SIMPL+.
        public void UnLink()
        {
            // End the run loop so the worker thread can finish after cleaning up streams and sockets.
            bool wasStarted = isStarted;
            // Cleared before the sockets are closed, so the worker, woken by exceptions from
            // Stop/Close, sees shutdown and exits instead of logging and retrying.
            isStarted = false;

            TcpListener tempListener;
            TcpClient tempClient;
            Thread tempThread;
            // Swapping the fields out under the lock means a concurrent HandleSession either sees
            // isStarted false or has its client closed below.
            lock (objLock)
            {
                tempListener = listener;
                tempClient = tcpClient;
                listener = null;
                tcpClient = null;
            }

            // Nothing was linked, nothing to do.
            if (tempListener == null && tempClient == null && listenerThread == null)
            {
                return;
            }

            onConsole?.Invoke("TCP Listener.UnLink()");

            // Stop accepting new connections before tearing down the active one.
            try { tempListener?.Stop(); } catch { }
            try { tempClient?.Close(); } catch { }

            tempThread = listenerThread;
            listenerThread = null;
            // Skipped when UnLink runs on the worker itself, for example from a callback, because
            // joining the current thread would never return.
            if (tempThread != null && tempThread != Thread.CurrentThread)
            {
                try
                {
                    // Bounded wait: if a callback blocks the worker, UnLink still returns after 3
                    // s, and the background thread does not keep the process alive.
                    if (!tempThread.Join(TimeSpan.FromSeconds(3)))
                    {
                        onConsole?.Invoke("SOLNOTEC.Support.ServerWorker join timed out");
                    }
                }
                catch (Exception ex)
                {
                    onException?.Invoke("ServerWorker thread join error", ex);
                }
            }

            // Raised only if this call actually stopped a running listener, pairing it with
            // onConnected.
            if (wasStarted)
            {
                InvokeAction(onDisconnected, "Error in onDisconnected callback:");
            }
        }

        /// <summary>
        /// Accept loop; it runs until isStarted is cleared or the listener is removed, and serves
        /// one client at a time, so further connections wait in the OS backlog until HandleSession
        /// returns.
        /// </summary>
        private void ServerFunction()
        {
            onConsole?.Invoke("SOLNOTEC.Support.ServerWorker -> online");
            
            try
            {
                while (isStarted)
                {
                    TcpListener tempListener;
                    lock (objLock)
                    {
                        // Re-read each pass because UnLink sets it to null.
                        tempListener = listener;
                    }
                    if (tempListener == null)
                    {
                        break;
                    }
                    onConsole?.Invoke("SOLNOTEC.Support.ServerWorker -> Process -> Accepting connections...");
                    TcpClient tempClient;
                    try
                    {
                        // Blocks until the next client connects; Stop() from UnLink() ends the wait
                        // with one of the exceptions handled below.
                        tempClient = tempListener.AcceptTcpClient();
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    catch (InvalidOperationException)
                    {
                        break;
                    }
                    catch (SocketException ex)
                    {
                        // Stop() during shutdown surfaces here as a SocketException; isStarted
                        // tells that apart from a real accept error.
                        if (!isStarted)
                        {
                            break;
                        }
                        onConsole?.Invoke($"SOLNOTEC.Support.ServerWorker -> listener.AcceptTcpClient() socket exception {ex.SocketErrorCode}");
                        // Pause so a persistent accept error does not spin the CPU and flood the
                        // console.
                        Thread.Sleep(250);
                        continue;
                    }

                    // Now we are connected, let's enter the receive session. Blocking here keeps
                    // this as a single-session listener, which is appropriate for SIMPL+ usage.
                    HandleSession(tempClient);
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch(Exception ex)
            {
                onException?.Invoke("SOLNOTEC.Support.ServerWorker -> online", ex);
            }
            finally
            {
                onConsole?.Invoke("SOLNOTEC.Support.ServerWorker -> Thread aborted! Ended completely!");
            }
        }

        /// <summary>
        /// The finally block always closes the client and raises onClientDisconnected, also on the
        /// early return below, where the endpoint is null and onClientConnected never fired.
        /// </summary>
        private void HandleSession(TcpClient client)
        {
            IPEndPoint remoteEndPoint = null;
            
            try
            {
                // Register the active client under lock. UnLink() may have run between
                // AcceptTcpClient() returning and us reaching this code; check isStarted
                // before publishing so we don't leak a client into a stopped listener.
                lock (objLock)
                {
                    if (!isStarted)
                    {
                        client.Close();
                        return;
                    }
                    tcpClient = client;
                }

                // The as-cast yields null for a non-IP endpoint, so callbacks may receive null.
                remoteEndPoint = client.Client.RemoteEndPoint as IPEndPoint;
                onConsole?.Invoke($"HandleSession() -> REMOTE {remoteEndPoint}");
                InvokeAction(onClientConnected, remoteEndPoint, "Error in onClientConnected callback:");

                NetworkStream stream = client.GetStream();
                // Receive buffer.
                byte[] bytes = new byte[10000];
                // Max-size decoder buffer so GetChars can never overflow for a full buffer read.
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(bytes.Length)];
                // The decoder keeps state across reads: a 3-byte character split 2+1 over two
                // reads comes out whole with the second read instead of as replacement chars. That
                // carried character is why the buffer is GetMaxCharCount(10000) = 10001 chars.
                Decoder decoder = Encoding.UTF8.GetDecoder();
                int numBytesRead;
                
                // Loop to receive all the data sent by the client.
                // Read() returns 0 on clean peer close (FIN) - exit so the client can be cleaned
                // up and the next accept can proceed.
                while (isStarted && (numBytesRead = stream.Read(bytes, 0, bytes.Length)) != 0)
                {
                    if (_traceRx)
                    {
                        onConsole?.Invoke($"HandleSession() -> Received {numBytesRead} bytes");
                    }

                    try
                    {
                        // Copy exactly the bytes read into a fresh buffer for onRx subscribers.
                        byte[] trimmedBytes = new byte[numBytesRead];
                        // The copy is needed because bytes is overwritten by the next Read while
                        // subscribers may keep the array.
                        Buffer.BlockCopy(bytes, 0, trimmedBytes, 0, numBytesRead);
                        onRx?.Invoke(trimmedBytes);

                        // Decoder.GetChars inserts replacement chars on malformed UTF-8 instead of throwing.
                        int charCount = decoder.GetChars(bytes, 0, numBytesRead, chars, 0);
                        // Zero when the read held only the start of a multi-byte character.
                        if (charCount > 0)
                        {
                            // One read is a TCP chunk, not a message: it may hold several messages
                            // or part of one. Trim strips leading and trailing whitespace,
                            // including CR/LF.
                            onRxTrim?.Invoke(new string(chars, 0, charCount).Trim());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Caught per read so a throwing subscriber does not end the session.
                        onException?.Invoke("TCP listener RX subscriber error", ex);
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                // Closing the client in UnLink also raises this; it is only logged while running.
                if (isStarted)
                {
                    onConsole?.Invoke("HandleSession() -> Receive IOException (peer reset): " + ex.Message);
                }
            }
            catch (SocketException ex)
            {
                if (isStarted)
                {
                    onConsole?.Invoke($"HandleSession() -> Receive SocketException {ex.SocketErrorCode}");
                }
            }
            catch (ObjectDisposedException)
            {
                // Client closed during shutdown - silently treat as session end.
            }
            finally
            {
                // Single cleanup point for the session's client.
                lock (objLock)
                {
                    // Cleared only if still ours; UnLink may already have taken and closed it.
                    if (tcpClient == client) { tcpClient = null; }
                }

                try { client.Close(); } catch { }
                
                onConsole?.Invoke($"HandleSession() -> Client disconnected {remoteEndPoint}");
                InvokeAction(onClientDisconnected, remoteEndPoint, "Error in onClientDisconnected callback:");
            }
        }

        // Helpers to safely call SIMPL+ callbacks without throwing on the worker thread.
        private void InvokeAction(Action callback, string onExceptionMessage)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback();
            }
            catch (Exception ex)
            {
                onException?.Invoke(onExceptionMessage, ex);
            }
        }

        private void InvokeAction(Action<IPEndPoint> callback, IPEndPoint endpoint, string onExceptionMessage)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback(endpoint);
            }
            catch (Exception ex)
            {
                onException?.Invoke(onExceptionMessage, ex);
            }
        }

    }
}
