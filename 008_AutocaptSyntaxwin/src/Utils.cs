using System.Globalization;

namespace Obberio.Nest;

/// <summary>
/// TryParseInvariant turns commas into dots before parsing, so "1,5" yields 1.5 under any current
/// culture.
/// </summary>
public static class Utils
{
    /// <summary>
    ///     Conduct the float.TryParse with NumberStyles.Float and InvariantCulture
    /// </summary>
    /// <param name="raw">A string to be converted to float.</param>
    /// <param name="value">A float value as a result of conversion.</param>
    public static bool TryParseInvariant(string raw, out float value) =>
        float.TryParse(raw.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}
