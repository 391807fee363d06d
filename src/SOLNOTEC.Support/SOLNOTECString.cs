using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Static helpers for config strings; each returns null for null input rather than throwing.
    /// </summary>
    public static class SOLNOTECString
    {
        /// <summary>
        /// Converts an incoming text startTime (eg "06:00") into its corresponding
        /// TimeSpan component, anchored at midnight so <see cref="TimeSpan.TotalMinutes"/>/<see cref="TimeSpan.TotalSeconds"/>
        /// give elapsed minutes/seconds since midnight, tolerating fractions of a second.
        /// Returns null if the input is empty or can't be parsed.
        /// </summary>
        public static TimeSpan? toDateTime(string input)
        {
            if (String.IsNullOrWhiteSpace(input)) { return null; }

            TimeSpan result;
            // Invariant culture keeps the separators fixed whatever the device locale; a bare
            // number such as "6" parses as six days, not hours.
            if (!TimeSpan.TryParse(input.Trim(), CultureInfo.InvariantCulture, out result)) { return null; }

            return result;
        }

        /// <summary>
        /// Resolves \xNN hex escapes (e.g. \x5B for '[') in <paramref name="input"/>
        /// to their literal characters - all that's needed to write a literal
        /// bracket/marker in a config string.
        /// Returns null if the input is null or holds a malformed escape.
        /// </summary>
        public static string toString(string input)
        {
            if (input == null) { return null; }

            StringBuilder result = new StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '\\' && i + 1 < input.Length && input[i + 1] == 'x')
                {
                    // A \x with fewer than two characters after it makes the whole result null
                    // instead of passing the partial escape through.
                    if (i + 3 >= input.Length) { return null; }

                    int hi = _hex(input[i + 2]);
                    int lo = _hex(input[i + 3]);
                    if (hi < 0 || lo < 0) { return null; }

                    // Two hex digits give one char in 0-255, e.g. \x5B: (5 << 4) | 11 = 91.
                    result.Append((char)((hi << 4) | lo));
                    // Skips the x and both digits; the loop's own increment steps past the
                    // backslash.
                    i += 3;
                }
                else
                {
                    result.Append(input[i]);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns -1 for any non-hex character, which the caller treats as a malformed escape.
        /// </summary>
        private static int _hex (char c)
        {
            if (c >= '0' && c <= '9') { return c - '0'; }
            if (c >= 'a' && c <= 'f') { return c - 'a' + 10; }
            if (c >= 'A' && c <= 'F') { return c - 'A' + 10; }
            return -1;
        }

        /// <summary>
        /// Skips any leading <c>?</c> and returns the list of event numbers the input describes.
        /// Each token is either a single event number (e.g. <c>"4"</c>) or an inclusive
        /// range (e.g. <c>"1-9"</c>), separated by commas, e.g. <c>"1-2,4"</c> -> [1, 2, 4].
        /// Returns null if the input is null; empty or malformed tokens are skipped.
        /// </summary>
        public static List<int> toEvents(string input)
        {
            if (input == null) { return null; }

            List<int> result = new List<int>();
            // Only leading question marks are dropped; one anywhere else makes its token fail to
            // parse.
            string[] tokens = input.TrimStart('?').Split(',');
            foreach (string token in tokens)
            {
                if (String.IsNullOrWhiteSpace(token)) { continue; }

                string[] bounds = token.Split('-');
                // A token such as "-3" splits into an empty lower bound and is skipped, so
                // negative numbers are never returned.
                if (bounds.Length > 2) { continue; }

                short from, to;
                // Values outside the short range fail to parse and drop the whole token.
                if (!short.TryParse(bounds[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out from)) { continue; }

                if (bounds.Length == 1) { to = from; }
                else if (!short.TryParse(bounds[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out to)) { continue; }

                // i is an int, so a range ending at 32767 stops instead of wrapping; a reversed
                // range such as "9-1" adds nothing, and overlapping tokens keep duplicates.
                for (int i = from; i <= to; i++) { result.Add(i); }
            }

            return result;
        }
    }
}
