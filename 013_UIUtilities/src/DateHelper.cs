/*
 * Builds localized phrases for a single date or a date range, described against today's date, plus
 * "last updated" text. Every date overload ends in the six-argument range version: single-date
 * callers pass the same date as both ends, and a null relative-day resource turns off that today,
 * yesterday or tomorrow word. French, Spanish and Portuguese get day-month patterns, while other
 * languages get the month name plus the day with its ordinal suffix. All comparisons use calendar
 * days against DateTime.Now.
 */
using System;
using Peak.Tools;
using UIUtilities.Properties;

namespace UIUtilities
{
    public static class DateHelper
    {
        public static string GetDateString(DateTime date, string ofTodayResource, string ofYesterdayResource,
            string ofResource)
        {
            return GetDateString(date, ofTodayResource, ofYesterdayResource, ofResource, false);
        }

        public static string GetDateString(DateTime date, string ofResource, bool showTime)
        {
            // No relative-day resources are passed, so the date is always written out after
            // ofResource.
            return GetDateString(date, null, null, null, ofResource, showTime);
        }

        public static string GetDateString(DateTime date, string ofTodayResource, string ofYesterdayResource,
            string ofResource, bool showTime)
        {
            return GetDateString(date, ofTodayResource, ofYesterdayResource, null, ofResource, showTime);
        }

        public static string GetDateString(DateTime date, string ofTodayResource, string ofYesterdayResource,
            string ofTomorrowResource, string ofResource, bool showTime)
        {
            // The same date is passed as both ends so the range code takes its single-day branch.
            var value = GetDateString(date, date, ofTodayResource, ofYesterdayResource, ofTomorrowResource, ofResource);

            // When ofResource is null the phrase starts with a space; the Trim below removes it.
            if (showTime)
                value += $"{LocalizationSystem.GetLocalizedString(LocalizationSystem.Language, string.Empty,
                               string.Empty, ",", ",")} {date.ToString(LocalizationSystem.TimeFormat)}";

            return value.Trim();
        }

        public static string GetDateString(DateTime fromDate, DateTime toDate, string ofTodayResource,
            string ofYesterdayResource, string ofResource)
        {
            return GetDateString(fromDate, toDate, ofTodayResource, ofYesterdayResource, null, ofResource);
        }

        public static string GetDateString(DateTime fromDate, DateTime toDate, string ofTodayResource,
            string ofYesterdayResource, string ofTomorrowResource, string ofResource)
        {
            // Time of day is dropped so the equality checks against each other and against today
            // compare calendar days only.
            fromDate = fromDate.Date;
            toDate = toDate.Date;

            var language = LocalizationSystem.Language;
            var today = DateTime.Now.Date;

            string value = null;
            // Relative words are tried in the order today, yesterday, tomorrow, each only when its
            // resource is non-null; otherwise the date is written out.
            if (fromDate == toDate)
            {
                if (ofTodayResource != null && fromDate == today)
                {
                    value = ofTodayResource;
                }
                else if (ofYesterdayResource != null && fromDate == today.AddDays(-1).Date)
                {
                    value = ofYesterdayResource;
                }
                else if (ofTomorrowResource != null && fromDate == today.AddDays(1).Date)
                {
                    value = ofTomorrowResource;
                }
                else if (fromDate.Year == today.Year)
                {
                    // Within the current year the year is left out; "M" is the current culture's
                    // month-day pattern, while other languages get, for 5 March, ofResource,
                    // "March", then 5 with its GetDayOrdinal suffix.
                    if (language == "fr" || language == "es" || language == "pt")
                        value = $"{ofResource} {fromDate:M}";
                    else
                        value =
                            $"{ofResource} {fromDate:MMMM} {fromDate.Day}{fromDate.GetDayOrdinal()}";
                }
                else
                {
                    // In other years the three languages use the resource date format, and the
                    // rest add ", " and the year after the ordinal day.
                    if (language == "fr" || language == "es" || language == "pt")
                        value = ofResource + " "
                                           + fromDate.ToString(Resources.DateDisplayFormat);
                    else
                        value =
                            $"{ofResource} {fromDate:MMMM} {fromDate.Day}{fromDate.GetDayOrdinal()}, {fromDate.Year}";
                }
            }
            else
            {
                // A range within one month names the month once, for example 3 to 7 March gives
                // BetweenThe, "March", 3 and its suffix, AndThe, 7 and its suffix, with the year
                // added only outside the current year.
                if (fromDate.Year == toDate.Year)
                {
                    if (fromDate.Month == toDate.Month)
                    {
                        if (fromDate.Year == today.Year)
                        {
                            if (language == "fr" || language == "es" || language == "pt")
                                value =
                                    $"{Resources.BetweenThe} {fromDate.Day} {Resources.AndThe} {toDate:M}";
                            else
                                value =
                                    $"{Resources.BetweenThe} {toDate:MMMM} {fromDate.Day}{fromDate.GetDayOrdinal()} {Resources.AndThe} {toDate.Day}{toDate.GetDayOrdinal()}";
                        }
                        else
                        {
                            if (language == "fr" || language == "es" || language == "pt")
                                value =
                                    $"{Resources.BetweenThe} {fromDate.Day} {Resources.AndThe} {toDate.ToString(Resources.DateDisplayFormat)}";
                            else
                                value =
                                    $"{Resources.BetweenThe} {fromDate:MMMM} {fromDate.Day}{fromDate.GetDayOrdinal()} {Resources.AndThe} {toDate.Day}{toDate.GetDayOrdinal()}, {toDate.Year}";
                        }
                    }
                    else if (fromDate.Year == today.Year)
                    {
                        // Different months within the current year give each end its own month and
                        // day; different months in another year leave value null for the fallback
                        // below.
                        if (language == "fr" || language == "es" || language == "pt")
                            value =
                                $"{Resources.BetweenThe} {fromDate:M} {Resources.AndThe} {toDate:M}";
                        else
                            value =
                                $"{Resources.BetweenThe} {fromDate:MMMM} {fromDate.Day}{fromDate.GetDayOrdinal()} {Resources.AndThe} {toDate:MMMM} {toDate.Day}{toDate.GetDayOrdinal()}";
                    }
                }

                // Reached for ranges across years, or across months outside the current year; both
                // full dates are written with their years.
                if (value.IsNullOrEmpty())
                {
                    if (language == "fr" || language == "es" || language == "pt")
                        value =
                            $"{Resources.BetweenThe} {fromDate.ToString(Resources.DateDisplayFormat)} {Resources.AndThe} {toDate.ToString(Resources.DateDisplayFormat)}";
                    else
                        value =
                            $"{Resources.BetweenThe} {fromDate:MMMM} {fromDate.Day}{fromDate.GetDayOrdinal()}, {fromDate.Year} {Resources.AndThe} {toDate:MMMM} {toDate.Day}{toDate.GetDayOrdinal()}, {toDate.Year}";
                }
            }

            return value;
        }

        public static bool GetLastUpdatedText(DateTime lastTimeUpdated, string currentText, out string newText,
            bool includeJustNowText)
        {
            // Now is moved one second ahead before subtracting, so an update 59.5 seconds ago
            // measures 60.5 seconds and already reads as a minute ago.
            var interval = DateTime.Now.AddSeconds(1) - lastTimeUpdated;

            string dateDescription;
            // Thresholds are checked in rising order and the first match wins; without
            // includeJustNowText anything under 60 seconds gives SecondsAgo. The counted forms use
            // the Minutes, Hours or Days component, so 3 hours 40 minutes gives 3 hours.
            if (includeJustNowText && interval < TimeSpan.FromSeconds(30))
                dateDescription = Resources.JustNow;
            else if (interval < TimeSpan.FromSeconds(60))
                dateDescription = Resources.SecondsAgo;
            else if (interval < TimeSpan.FromSeconds(120))
                dateDescription = Resources.AMinuteAgo;
            else if (interval < TimeSpan.FromHours(1))
                dateDescription = string.Format(Resources.XMinutesAgo, interval.Minutes);
            else if (interval < TimeSpan.FromHours(2))
                dateDescription = Resources.AnHourAgo;
            else if (interval < TimeSpan.FromHours(24))
                dateDescription = string.Format(Resources.XHoursAgo, interval.Hours);
            else if (interval < TimeSpan.FromDays(2))
                dateDescription = Resources.Yesterday;
            else
                dateDescription = string.Format(Resources.XDaysAgo, interval.Days);

            // An unchanged phrase returns false with a null output; a changed one returns true
            // with the new phrase.
            if (dateDescription == currentText)
            {
                newText = null;
                return false;
            }

            newText = dateDescription;
            return true;
        }
    }
}
