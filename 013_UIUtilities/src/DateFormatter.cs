/*
 * Formats dates, times, day-of-year values and time spans as display strings. Date patterns come
 * from the resource date format and time patterns from the localization system's time format; the
 * combined form joins the two with a comma. The short time-span overload passes the resource unit
 * words to the full overload, which writes each shown unit as "value unit " pairs.
 */
using System;
using System.Text;
using Peak.Tools;
using UIUtilities.Properties;

namespace UIUtilities
{
    public static class DateFormatter
    {
        public static string GetTimeSpanDisplayedValue(TimeSpan timeSpan, bool withTime)
        {
            return GetTimeSpanDisplayedValue(timeSpan, withTime, Resources.Days, Resources.Day, Resources.Hours,
                Resources.Hour, Resources.Minutes, Resources.Minute);
        }

        public static string GetFormattedDateValue(DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.ToString(Resources.DateDisplayFormat);
        }

        public static string GetFormattedTimeValue(DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.ToString(LocalizationSystem.TimeFormat);
        }

        public static string GetFormattedDateTimeValue(DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.ToString($"{Resources.DateDisplayFormat}, {LocalizationSystem.TimeFormat}");
        }

        public static string GetTimeSpanDisplayedValue(TimeSpan timeSpan, bool withTime, string daysResource,
            string dayResource, string hoursResource, string hourResource, string minutesResource, string minuteResource)
        {
            var parts = new StringBuilder();

            // The sign is written once at the start, and every part below uses absolute values, so
            // a span of minus one day and two hours gives "-1 day 2 hours " with the resource
            // words.
            if (timeSpan.Ticks < 0)
                parts.Append("-");

            // Days appear when nonzero, and always when time is left out; the singular word is
            // used for 0 and 1, so a sub-day span without time gives "0 " plus the singular day
            // word.
            if (timeSpan.Days != 0 || !withTime)
                parts.AppendFormat("{0} {1} ", Math.Abs(timeSpan.Days),
                    Math.Abs(timeSpan.Days) > 1 ? daysResource : dayResource);

            if (withTime)
            {
                if (timeSpan.Hours != 0)
                    parts.AppendFormat("{0} {1} ", Math.Abs(timeSpan.Hours),
                        Math.Abs(timeSpan.Hours) > 1 ? hoursResource : hourResource);

                // Minutes are forced when nothing has been written yet, so a zero span with time
                // gives "0 " plus the singular minute word.
                if (timeSpan.Minutes != 0 || parts.Length == 0)
                    parts.AppendFormat("{0} {1} ", Math.Abs(timeSpan.Minutes),
                        Math.Abs(timeSpan.Minutes) > 1 ? minutesResource : minuteResource);
            }

            // The text keeps its trailing space, and seconds are never shown.
            return parts.ToString();
        }

        public static string GetFormattedJulianDateValue(DateTimeOffset dateTimeOffset, bool withYear)
        {
            var value = new StringBuilder();

            if (withYear) value.Append(dateTimeOffset.ToString("yy"));

            // The day of year is padded to three digits, so 5 February 2024 with the year gives
            // "24036".
            value.Append(dateTimeOffset.DayOfYear.ToString("000"));

            return value.ToString();
        }
    }
}
