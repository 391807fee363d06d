using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support
{

    /// <summary>
    /// Sends UDP datagrams to a broadcast address on the port given at construction. Send never
    /// throws; every failure goes to onException.
    /// </summary>
    public class SOLNOTECBroadcast : IDisposable
    {

        /// <summary>
        /// Console output
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Output exceptions
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Output messages
        /// </summary>
        public Action<string> onMessage;

        /// <summary>
        /// Port parameter
        /// </summary>
        private int _port;

        private UdpClient _client;

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="port"></param>
	    public SOLNOTECBroadcast(int port)
        {
            _port = port;

            // Open an unbound UDP socket
            _client = new UdpClient(AddressFamily.InterNetwork);
            // Without EnableBroadcast the socket refuses datagrams sent to a broadcast address.
            _client.EnableBroadcast = true;
        }

        /// <summary>
        /// Close everything down
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECBroadcast.Dispose ()");
            // The field is cleared before Close, so a later Send sees null and reports
            // ObjectDisposedException, and a second Dispose does nothing.
            var client = _client;
            _client = null;
            try
            {
                client?.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Broadcast an ASCII-encoded message to the local subnet.
        /// Uses subnet 255.255.255.255.
        /// </summary>
        /// <param name="message"></param>
        public void Send(string message)
        {
            Send(message, IPAddress.Broadcast);
        }

        /// <summary>
        /// Broadcast an ASCII string to the target broadcast address
        /// </summary>
        /// <param name="message"></param>
        /// <param name="broadcastAddress"></param>
        public void Send(string message, IPAddress broadcastAddress)
        {
            try
            {
                var client = _client
                    ?? throw new ObjectDisposedException("To Crestron - Broadcast already disposed");
                if (broadcastAddress == null)
                {
                    throw new ArgumentNullException(nameof(broadcastAddress));
                }

                // Debug logs
                onConsole?.Invoke(string.Format("SOLNOTECBroadcast.Send sub-net {0}:{1} [{2}]", broadcastAddress, _port, message));

                // UDP datagram (separate call)
                var data = Encoding.ASCII.GetBytes(message ?? string.Empty);
                // Encoding.ASCII turns characters above 127 into '?', so only 7-bit text arrives
                // unchanged.
                client.Send(data, data.Length, new IPEndPoint(broadcastAddress, _port));

                // Debug logs
                onConsole?.Invoke(string.Format("SOLNOTECBroadcast.Send {0}:{1}", broadcastAddress, _port));
            }
            catch (Exception e)
            {
                // Disposed, null-address and socket errors all end here and are not rethrown. With
                // no handler attached they are silently lost.
                onException?.Invoke("SOLNOTECBroadcast.Send", e);
            }
        }

    }

}
