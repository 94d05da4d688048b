using System;
using Peak.Tools;
using UIUtilities;

namespace Obberio.Rendering
{
    public static class ConverterExtensions
    {
        public static T Convert<T>(this string value)
        {
            return Converters.ConverterManager.Convert<T>(value);
        }

        public static string Convert<T>(this T value)
        {
            return Converters.ConverterManager.Convert(value);
        }

        public static bool IsNA(this string value)
        {
            return NAHelper.IsNA(value);
        }

        public static string GetFormattedDateValue(this DateTimeOffset dateTimeOffset)
        {
            return DateFormatter.GetFormattedDateValue(dateTimeOffset);
        }

        public static string GetFormattedTimeValue(this DateTimeOffset dateTimeOffset)
        {
            return DateFormatter.GetFormattedTimeValue(dateTimeOffset);
        }

        public static string GetFormattedDateTimeValue(this DateTimeOffset dateTimeOffset)
        {
            return DateFormatter.GetFormattedDateTimeValue(dateTimeOffset);
        }

        public static string GetFormattedJulianDateValue(this DateTimeOffset dateTimeOffset, bool withYear)
        {
            return DateFormatter.GetFormattedJulianDateValue(dateTimeOffset, withYear);
        }
    }
}
