/*
 * Receives UDP datagrams on one port and passes each to callbacks, once as raw bytes and once as a
 * UTF-8 string, together with the sender's endpoint. Link creates and binds the socket. Start
 * launches a background thread that runs Receiver on that socket, calling Link first if none
 * exists. Stop clears the running flag and closes the socket, so the blocked Receive throws and
 * the loop ends. The socket reference is swapped under _lock, while _running is a volatile flag
 * the loop reads on each pass.
 */
using Crestron.SimplSharp;                          					// For Basic SIMPL# Classes
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SOLNOTEC.Support
{
	public class SOLNOTECUdpListener : IDisposable
	{
		public Action<string> onConsole;
		public Action<IPEndPoint, string> onDataString;
		public Action<IPEndPoint, byte[]> onDataBytes;
		public Action<string, Exception> onException;

		private int _port;
		private UdpClient _udp;                 // shared socket
		private Thread _rxThread;                   // receive loop thread
		private volatile bool _running;             // to signal loop stop
		private readonly object _lock = new object();
		/// <summary>
		/// No byte-order mark, and invalid bytes do not throw: malformed input decodes with
		/// replacement characters instead of failing dispatch.
		/// </summary>
		private readonly UTF8Encoding _utf8 = new UTF8Encoding(false, false);
		/// <summary>
		/// On by default, so every datagram is logged until it is switched off.
		/// </summary>
		private bool _traceRx = true;

		/// <summary>
		/// The port is set only here, so a listener stays on one port for its lifetime.
		/// </summary>
		public SOLNOTECUdpListener(int port = 30007)
		{
			_port = port;
		}

		public bool IsRunning => _running;

		public bool traceRx
		{
			get { return _traceRx; }
			set { _traceRx = value; }
		}

		public void Dispose()
		{
			onConsole?.Invoke("Dispose ->");
			Stop();
		}
		/// <summary>
		/// Calls Stop first, so calling Link on a running listener ends its receive thread, and
		/// Start must then be called again.
		/// </summary>
		public bool Link()
		{
			UdpClient local = null;
			bool result;
			try
			{
				onConsole?.Invoke($"UdpListener Link on {_port} ->");

				// Stop any prior receiver and its socket first, so Start() reads the new one
				Stop();

				// Create socket & allow address reuse
				local = new UdpClient();
				// Both options are set before Bind so they take effect. Together they let another
				// socket bind the same port rather than fail at Bind.
				local.Client.SetSocketOption(
					SocketOptionLevel.Socket,
					SocketOptionName.ExclusiveAddressUse,
					false);
				local.Client.SetSocketOption(
					SocketOptionLevel.Socket,
					SocketOptionName.ReuseAddress,
					true);

				// Allow broadcasts
				local.Client.SetSocketOption(
					SocketOptionLevel.Socket,
					SocketOptionName.Broadcast,
					true);

				// Bind to any address on the given port
				local.Client.Bind(new IPEndPoint(IPAddress.Any, _port));

				// The socket is published only after a successful bind, so Start never sees a
				// socket that is not bound.
				lock (_lock)
				{
					_udp = local; // publish
				}
				result = true;
			}
			catch (Exception ex)
			{
				// On failure the partly built socket is closed, and _udp stays null as Stop left
				// it.
				try { local?.Close(); } catch { }
				onException?.Invoke("UdpListener Link", ex);
				result = false;
			}
			return result;
		}
		public void Start()
		{
			try
			{
				onConsole?.Invoke($"UdpListener Start on {_port} ->");
				// A second Start while running returns here, so only one receive thread exists.
				if (_running) return;

				UdpClient local;
				lock (_lock) local = _udp;
				if (local == null)
				{
					if (!Link()) return;
					lock (_lock) local = _udp;
				}
				_running = true;

				// The thread uses the captured socket rather than re-reading _udp, so the loop
				// keeps the socket it started with.
				_rxThread = new Thread(() => Receiver(local))
				{
					IsBackground = true,
					Name = $"UdpListener on {_port}"
				};
				_rxThread.Start();
			}
			catch (Exception e)
			{
				// Cleared so that a later Start can try again.
				_running = false;
				onException?.Invoke("UdpListener Start", e);
			}
		}
		public void Stop()
		{
			try
			{
				_running = false;        // signal loop to exit
				CloseSocketQuiet();      // unblock Receive() so loop can exit
				var t = _rxThread;
				_rxThread = null;
				// Skips the join when called from the receive thread, such as from a callback.
				// Otherwise it waits up to 1.5 seconds, and if the thread has not ended by then it
				// only logs.
				if (t != null && t != Thread.CurrentThread)
				{
					if (t.IsAlive && !t.Join(1500))
					{
						onConsole?.Invoke($"UdpListener Stop Join(1500) ->");
					}
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("UdpListener Stop", e);
			}
		}
		private void CloseSocketQuiet()
		{
			UdpClient local;
			lock (_lock)
			{
				local = _udp;
				_udp = null;
			}
			try { local?.Close(); } catch { }
		}
		private void Receiver(UdpClient udp)
		{
			if (onConsole != null) onConsole("Receiver Start->");
			while (_running)
			{
				byte[] data;
				// A fresh any-address endpoint on each pass; Receive overwrites it with the
				// sender's address.
				var remote = new IPEndPoint(IPAddress.Any, 0);
				try
				{
					data = udp.Receive(ref remote);
				}
				catch (ObjectDisposedException)
				{
					// Socket closed by Stop()
					break;
				}
				catch (SocketException ex)
				{
					// Once Stop has cleared the flag, socket errors are expected, so the loop
					// exits instead of reporting them.
					if (!_running) break;
					// ConnectionReset is skipped without a report or backoff; other socket errors
					// are reported and followed by a 250 ms pause.
					if (ex.SocketErrorCode == SocketError.ConnectionReset) continue;
					onException?.Invoke("Receiver: Exception on Read", ex);
					Thread.Sleep(250); // small backoff to avoid hot loop on repeated error
					continue;
				}
				catch (Exception ex)
				{
					if (!_running) break;
					onException?.Invoke("Receiver: UDP Exception", ex);
					Thread.Sleep(250);
					continue;
				}

				try
				{
					if (traceRx) onConsole?.Invoke($"Receiver: rx {data.Length} bytes from {remote}");
					// The bytes callback runs first; if it throws, the string callback is skipped
					// for that datagram and the error is reported.
					onDataBytes?.Invoke(remote, data);
					onDataString?.Invoke(remote, _utf8.GetString(data));
				}
				catch (Exception ex)
				{
					onException?.Invoke("Receiver: Exception on dispatch", ex);
				}
			}

			if (onConsole != null) onConsole("Receiver Exit->");
		}
	}
}
