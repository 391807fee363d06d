using System.Text;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECCopy
    {

        /// <summary>
        /// Converts a raw SIMPL byte[] into a CHARACTER string, one byte per char
        /// </summary>
        public static string BytesToString(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            var chars = new char[data.Length];
            for (var i = 0; i < data.Length; i++)
            {
                chars[i] = (char)data[i];
            }
            return new string(chars);
        }

        /// <summary>
        /// Converts a CHARACTER string into a SIMPL byte[], one char per byte
        /// </summary>
        public static byte[] StringToBytes(string data)
        {
            if (data == null)
            {
                return new byte[0];
            }
            var bytes = new byte[data.Length];
            for (var i = 0; i < data.Length; i++)
            {
                bytes[i] = (byte)data[i];
            }
            return bytes;
        }

        /// <summary>
        /// Expands \xNN tokens into their binary characters
        /// An invalid token passes through as it is
        /// </summary>
        public static string ToBinaryString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            var sb = new StringBuilder(input.Length);
            for (var i = 0; i < input.Length; i++)
            {
                // A token needs four characters, so i + 3 must still be inside the string. A
                // trailing "\x4" is copied literally.
                if (input[i] == '\\' && i + 3 < input.Length && input[i + 1] == 'x')
                {
                    var hi = HexValue(input[i + 2]);
                    var lo = HexValue(input[i + 3]);
                    if (hi >= 0 && lo >= 0)
                    {
                        // Two hex digits form one char 0-255, e.g. "\x41" gives (4 << 4) | 1 = 65.
                        sb.Append((char)((hi << 4) | lo));
                        // Together with the loop increment this steps past all four characters of
                        // the token.
                        i += 3;
                        continue;
                    }
                }
                sb.Append(input[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decodes a single hex character, -1 if it is not hex
        /// </summary>
        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return -1;
        }

    }

}
