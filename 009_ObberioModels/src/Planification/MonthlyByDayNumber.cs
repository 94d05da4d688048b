/*
 * Repeats on a fixed day number every Interval months. A day number past the end of a month counts
 * as that month's last day.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models.Planification
{
    public class MonthlyByDayNumber : Repeat
    {
        public MonthlyByDayNumber()
        {
            Interval = 1;
            DayNumber = 1;
        }

        public MonthlyByDayNumber(int interval, int dayNumber)
        {
            Interval = interval;
            DayNumber = dayNumber;
        }

        [JsonProperty(Order = 1)]
        public int Interval { get; set; }

        [JsonProperty(Order = 2)]
        public int DayNumber { get; set; }

        public override bool IsDateMatch(DateTimeOffset date)
        {
            // A DayNumber of 31 matches 30 April, and 28 February in a non-leap year.
            var dayNumber = Math.Min(DayNumber, DateTime.DaysInMonth(date.Year, date.Month));
            return date.Day == dayNumber;
        }

        public override Repeat Copy()
        {
            return new MonthlyByDayNumber(Interval, DayNumber);
        }

        public override TimeSpan? GetApproximateInterval()
        {
            // Counts every month as 30 days, so Interval 3 gives 90 days.
            return TimeSpan.FromDays(Interval * 30);
        }

        public override DateTimeOffset GenerateNewDate(DateTimeOffset date)
        {
            // Moves from the first of the month so that AddMonths never clamps. With Interval 2
            // and DayNumber 31, 15 December gives 28 February in a non-leap year, and that date
            // then gives 30 April. Hour, minute, second and offset carry over.
            DateTimeOffset nextMonth = new DateTimeOffset(date.Year, date.Month, 1, date.Hour, date.Minute, date.Second, date.Offset).AddMonths(Interval);
            var daysInMonth = DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month);
            var daysToAdd = Math.Min(DayNumber, daysInMonth);
            return new DateTimeOffset(nextMonth.Year, nextMonth.Month, daysToAdd, date.Hour, date.Minute, date.Second, date.Offset);
        }

        public override bool Equals(object obj)
        {
            MonthlyByDayNumber value = obj as MonthlyByDayNumber;
            if (value == null)
            {
                return false;
            }

            return Interval == value.Interval &&
                   DayNumber == value.DayNumber;
        }

        public override int GetHashCode()
        {
            return (int)(((long)base.GetHashCode() + Interval.GetHashCode() + DayNumber.GetHashCode()) % int.MaxValue);
        }
    }
}
