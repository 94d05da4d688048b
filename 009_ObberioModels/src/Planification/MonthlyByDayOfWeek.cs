/*
 * Repeats on the nth or last given weekday of a month, every Interval months. Matching works out a
 * date's week number from its day of the month. Generation moves to the target month and finds
 * that weekday there, falling back to the last one when the nth does not exist.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models.Planification
{
    public class MonthlyByDayOfWeek : Repeat
    {
        public MonthlyByDayOfWeek()
        {
            Interval = 1;
        }

        public MonthlyByDayOfWeek(int interval, WeekOccurrence occurrence, DayOfWeek dayOfWeek)
        {
            Interval = interval;
            Occurrence = occurrence;
            DayOfWeek = dayOfWeek;
        }

        [JsonProperty(Order = 1)]
        public int Interval { get; set; }

        [JsonProperty(Order = 2)]
        public WeekOccurrence Occurrence { get; set; }

        [JsonProperty(Order = 3)]
        public DayOfWeek DayOfWeek { get; set; }

        public override bool IsDateMatch(DateTimeOffset date)
        {
            if (date.DayOfWeek != DayOfWeek)
            {
                return false;
            }
            int day = date.Day;
            if (Occurrence == WeekOccurrence.Last)
            {
                int daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);
                // A date is the last such weekday when the same weekday a week later would fall
                // past the month's end: day 25 of a 31-day month gives 32 > 31.
                return day + 7 > daysInMonth;
            }
            else
            {
                // Days 1 to 7 are week 1, days 8 to 14 are week 2, and so on; day 15 gives 14 / 7
                // + 1 = 3. The result is compared with the numeric value of Occurrence.
                return (day - 1) / 7 + 1 == (int)Occurrence;
            }
        }

        public override Repeat Copy()
        {
            return new MonthlyByDayOfWeek(Interval, Occurrence, DayOfWeek);
        }

        public override TimeSpan? GetApproximateInterval()
        {
            return TimeSpan.FromDays(Interval * 30);
        }

        public override DateTimeOffset GenerateNewDate(DateTimeOffset date)
        {
            // Only the year and month of the moved date are used. The hour, minute and second of
            // the input carry over, but fractions of a second do not.
            DateTimeOffset nextMonth = new DateTimeOffset(date.Year, date.Month, 1, date.Hour, date.Minute, date.Second, date.Offset).AddMonths(Interval);
            return GetOccurrenceInMonth(nextMonth.Year, nextMonth.Month, date.TimeOfDay, date.Offset);
        }

        private DateTimeOffset GetOccurrenceInMonth(int year, int month, TimeSpan time, TimeSpan offset)
        {
            if (Occurrence == WeekOccurrence.Last)
            {
                return GetLastOccurrenceInMonth(year, month, time, offset);
            }            

            var firstDayOfMonth = new DateTimeOffset(year, month, 1, time.Hours, time.Minutes, time.Seconds, offset);
            // Counts the days from the first of the month to the wanted weekday. A month starting
            // on Wednesday with Monday wanted gives (1 - 3 + 7) % 7 = 5, which is the 6th.
            var daysToAdd = ((int)DayOfWeek - (int)firstDayOfMonth.DayOfWeek + 7) % 7;
            var firstOccurrence = firstDayOfMonth.AddDays(daysToAdd);

            var weeksToAdd = (int)Occurrence - 1;
            var nthOccurrence = firstOccurrence.AddDays(weeksToAdd * 7);

            // An occurrence that runs past the month, such as a fifth Monday in a month with only
            // four, falls back to the last one.
            if (nthOccurrence.Month != month)
            {
                return GetLastOccurrenceInMonth(year, month, time, offset);
            }

            return nthOccurrence;
        }

        private DateTimeOffset GetLastOccurrenceInMonth(int year, int month, TimeSpan time, TimeSpan offset)
        {
            int daysInMonth = DateTime.DaysInMonth(year, month);
            var lastDayOfMonth = new DateTimeOffset(year, month, daysInMonth, time.Hours, time.Minutes, time.Seconds, offset);            
            // Counts the days back from the month's last day to the wanted weekday. A 30th on
            // Tuesday with Friday wanted gives (2 - 5 + 7) % 7 = 4, which is the 26th.
            int daysToSubtract = ((int)lastDayOfMonth.DayOfWeek - (int)DayOfWeek + 7) % 7;
            var lastOccurrence = lastDayOfMonth.AddDays(-daysToSubtract);

            return lastOccurrence;
        }

        public override bool Equals(object obj)
        {
            MonthlyByDayOfWeek value = obj as MonthlyByDayOfWeek;
            if (value == null)
            {
                return false;
            }

            return Interval == value.Interval &&
                   Occurrence == value.Occurrence &&
                   DayOfWeek == value.DayOfWeek;
        }

        public override int GetHashCode()
        {
            return (int)(((long)base.GetHashCode() + Interval.GetHashCode() + Occurrence.GetHashCode() + DayOfWeek.GetHashCode()) % int.MaxValue);
        }
    }
}
