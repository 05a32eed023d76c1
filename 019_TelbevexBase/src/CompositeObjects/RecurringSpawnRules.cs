using System.Globalization;
using System.Text.RegularExpressions;

namespace Telbevex.Base.CompositeObjects
{
    /// <summary>
    /// Names the next instance of a recurring activity. A trailing quoted
    /// instance number is stripped from the previous name before the new
    /// number is appended, so the numbering follows the series.
    /// </summary>
    public static class RecurringSpawnRules
    {
        private const int MaxName = 255;

        /// <summary>
        /// The lazy group with Singleline captures everything before the last quoted number,
        /// including line breaks. Whitespace between the base and the quotes is dropped.
        /// </summary>
        private static readonly Regex TrailingInstance =
            new(@"^(.*?)\s*[""'](\d+)[""']\s*$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Returns the previous name's base followed by a quoted four-digit instance number.
        /// </summary>
        public static string NextName(string previousName, string verb, int newInstance)
        {
            // The number is zero-padded to four digits with the invariant culture, so instance 7
            // gives a suffix of space, quote, 0007, quote. Numbers above 9999 keep all their
            // digits.
            string suffix = " \"" + newInstance.ToString("0000", CultureInfo.InvariantCulture) + "\"";
            string baseName = (previousName ?? string.Empty).Trim();

            // Either kind of quote around the digits is recognised, so a previous name ending in
            // '0003' or "0003" is reduced to its base before the new suffix is added.
            var match = TrailingInstance.Match(baseName);
            if (match.Success)
            {
                baseName = match.Groups[1].Value;
            }

            // A null, blank or all-suffix previous name falls back to the trimmed verb, or to
            // "Recurring" when the verb is blank too.
            if (baseName.Length == 0)
            {
                baseName = string.IsNullOrWhiteSpace(verb) ? "Recurring" : verb.Trim();
            }

            // The base is cut, never the suffix, so the result is at most 255 characters and the
            // instance number always survives. With a seven-character suffix, the base keeps at
            // most 248 characters.
            if (baseName.Length + suffix.Length > MaxName)
            {
                baseName = baseName.Substring(0, MaxName - suffix.Length);
            }

            return baseName + suffix;
        }
    }
}
