/*
 * Normalizes short codes and tests them against date-like patterns or a single splitter character;
 * every test first passes the value through TrimmedFormat.
 */
using System;
using System.Text.RegularExpressions;

namespace Peak.Tools
{
    public static class EqualizedListParsingUtils
    {
        #region Methods

        public static bool IsDateFormatted(string? value)
        {
            var isDateFormatted = false;

            // Normalization runs first, so " S1 - J5 " becomes "s1-j5" and matches. The digit
            // counts are not range-checked, so m99 or d0 also match.
            value = TrimmedFormat(value);
            if (value == null)
            {
                return false;
            }
            
            // Bowling format, for example s1-j5 or w13-d7
            isDateFormatted |= Regex.IsMatch(value, "^[sw][0-9]{1,2}-[jd][1-7]$");

            // Months, for example m1 or m12
            isDateFormatted |= Regex.IsMatch(value, "^m[0-9]{1,2}$");

            // Days, for example j1 or d31
            isDateFormatted |= Regex.IsMatch(value, "^[jd][0-9]{1,2}$");

            return isDateFormatted;
        }

        public static bool IsSplitterCharacter(string? value)
        {
            value = TrimmedFormat(value);
            // True only when the normalized value is exactly "!", so " ! " also counts.
            return value?.Length == 1 && value.Equals("!");
        }

        public static string? TrimmedFormat(string? value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            value = value.Trim();
            value = value.ToLower();
            value = value.Replace(" ", String.Empty);

            return value;
        }
        #endregion
    }
}
