using System.Text;

namespace SOLNOTEC.Support
{

    public static class SOLNOTECDump
    {

        /// <summary>
        /// Dumps the CHARACTER string as space separated hex, one byte per char, with the given lead
        /// </summary>
        public static string Hex(string lead, string data)
        {
            return Hex(lead, SOLNOTECCopy.StringToBytes(data));
        }

        /// <summary>
        /// Dumps a byte array as space separated hex, twenty bytes to a line, with the given lead
        /// </summary>
        public static string Hex(string lead, byte[] data)
        {
            if (lead == null)
            {
                lead = string.Empty;
            }
            if (data == null || data.Length == 0)
            {
                // Null or empty data yields only the lead, with no trailing separator.
                return lead;
            }
            // Capacity estimate only. Each byte takes two digits plus a separator, and 45 bytes
            // give 3 lines.
            var lines = (data.Length + 19) / 20;
            var sb = new StringBuilder(lead.Length + data.Length * 3 + lines * 2);
            sb.Append(lead);
            for (var i = 0; i < data.Length; i++)
            {
                if (i > 0)
                {
                    // Every twentieth byte starts a new line instead of a space, so 21 bytes give
                    // a full line and a second line of one byte.
                    if (i % 20 == 0)
                    {
                        sb.Append("\r\n");
                    }
                    else
                    {
                        sb.Append(' ');
                    }
                }
                sb.Append(data[i].ToString("X2"));
            }
            return sb.ToString();
        }

    }

}
