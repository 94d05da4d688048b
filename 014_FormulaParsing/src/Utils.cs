using System.Globalization;

namespace Obberio.Nest
{
    /// <summary>
    /// Provides common string/object converting utilities
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Tries parsing given string to float
        /// </summary>
        public static bool TryParseInvariant(string raw, out float value)
        {
            // Commas become dots, so "3,5" parses as 3.5. A grouped number like "1,000.5" becomes
            // "1.000.5" and fails.
            return float.TryParse(raw.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
