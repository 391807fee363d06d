/*
 * Derives a license key from a driver name and the controller's MAC address: both are upper-cased
 * and joined around a fixed separator, hashed with MD5 over their UTF-16 bytes, and the hex digest
 * is cut into dash-separated groups. MAC and getKey catch failures, report them to onException and
 * return an empty string.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Crestron.SimplSharp;

namespace SOLNOTEC.License
{
    public static partial class SOLNOTECLicenseKey
    {
        public static Action<String> onConsole = null;
        public static Action<String, Exception> onException = null;

        public static String MAC()
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseKey.MAC() {");

            try
            {
                // Reads the MAC of adapter 0 and upper-cases it, so the same hardware always feeds
                // the same text into the hash.
                return CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS_FOR_CS_API, 0).ToUpper();
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseKey.MAC() {", exc);

                return String.Empty;
            }
        }

        public static String getKey(String dll, String mac)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseKey.getKey() {dll=" + dll);

            try
            {
                return format(hashKey(dll, mac));
            }
            catch (Exception exc)
            {
                Action<String, Exception> exception = onException;
                if (null != exception)
                    exception("SOLNOTECLicenseKey.getKey()", exc);
            }

            return String.Empty;
        }

        private static String hashKey(String dll, String mac)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseKey.hashKey() {dll=" + dll);

            // A null dll or mac throws here, which getKey turns into an empty key.
            String s = dll.ToUpper() + _SOLNOTEC_ + mac.ToUpper();
            Encoder enc = Encoding.Unicode.GetEncoder();
            // Encoding.Unicode writes two bytes per UTF-16 code unit, so the buffer is exactly
            // twice the string length; the 16-byte MD5 result then becomes 32 lower-case hex
            // characters.
            Byte[] utf16 = new Byte[s.Length * 2];
            enc.GetBytes(s.ToCharArray(), 0, s.Length, utf16, 0, true);
            Byte[] hash;

            using (MD5CryptoServiceProvider p = new MD5CryptoServiceProvider())
            {
                hash = p.ComputeHash(utf16);
            }

            StringBuilder sb = new StringBuilder();

            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));

            return sb.ToString();
        }

        private static String format(String s)
        {
            Action<String> console = onConsole;
            if (null != console)
                console("SOLNOTECLicenseKey.format() {");

            StringBuilder sb = new StringBuilder();

            // Uses only the first 28 of the 32 hex characters, as seven groups of four with six
            // dashes, e.g. "0123456789abcdef0123456789abcdef" gives
            // "0123-4567-89ab-cdef-0123-4567-89ab"; the break at j == 28 keeps a trailing dash
            // off.
            for (int i = 0; i < 28; i += 4)
            {
                int j;

                for (j = i; j < 4 + i; j++)
                    sb.Append(s[j]);

                if (j == 28)
                    break;

                sb.Append('-');
            }

            return sb.ToString();
        }
    }
}
