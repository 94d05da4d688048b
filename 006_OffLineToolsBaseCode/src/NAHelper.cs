/*
 * Recognizes not-applicable markers. IsNA lowercases the value and matches na, n/a or nan, so
 * "N/A" is true, null is false, and surrounding spaces are not trimmed.
 */
namespace Peak.Tools
{
    public class NAHelper
    {
        public static class Constants
        {
            public static readonly string[] NAValues = { "na", "n/a", "nan"};
            public static readonly string DisplayableNAValue = "N/A";
            public static readonly string RetrocompatibleDisplayableNAValue = "NA";
        }

        public static bool IsNA(string value)
        {
            return value != null && Constants.NAValues.Contains(value.ToLower());
        }
    }
}
