// Stand-in for Crestron's driver SDK (Crestron Home is the host program; it is not rebuilt).
// The processor's console, error log and network facts.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string message) => Console.Out.WriteLine(message);
    }

    public static class ErrorLog
    {
        public static void Error(string message) => Console.Error.WriteLine("Error: " + message);
        public static void Warn(string message) => Console.Error.WriteLine("Warning: " + message);
        public static void Exception(string message, Exception ex) => Console.Error.WriteLine("Exception: " + message + ": " + ex);
    }

    public static class CrestronEthernetHelper
    {
        public enum ETHERNET_PARAMETER_TO_GET { GET_MAC_ADDRESS_FOR_CS_API }

        /// <summary> The MAC address (aa:bb:cc:dd:ee:ff) of this machine's first interface that has one. </summary>
        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapter)
        {
            byte[] mac = NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .FirstOrDefault(b => b.Length == 6 && b.Any(x => x != 0));
            return mac == null ? string.Empty : string.Join(":", mac.Select(b => b.ToString("x2")));
        }
    }
}
