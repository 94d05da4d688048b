/*
 * Repeats monthly. When the series' original start date is given, the rule keeps that day of the
 * month, clamped to the length of the target month.
 */
using System;

namespace Obberio.Models.Planification
{
    public class Monthly : Repeat
    {
        public override Repeat Copy()
        {
            return new Monthly();
        }

        public override DateTimeOffset GenerateNewDate(DateTimeOffset date)
        {
            return date.AddMonths(1);
        }

        public override DateTimeOffset GenerateNewDate(DateTimeOffset date, DateTimeOffset? originalStartDate)
        {
            if (!originalStartDate.HasValue)
            {
                return GenerateNewDate(date);
            }

            // Starting from the first of the month before adding a month keeps AddMonths from
            // clamping the day. With a start on 31 January and a current date of 28 February, the
            // result is 31 March, not 28 March.
            DateTimeOffset nextMonth = new DateTimeOffset(date.Year, date.Month, 1, date.Hour, date.Minute, date.Second, date.Offset).AddMonths(1);
            int daysInMonth = DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month);
            int daysToAdd = Math.Min(originalStartDate.Value.Day, daysInMonth);
            
            return new DateTimeOffset(nextMonth.Year, nextMonth.Month, daysToAdd, date.Hour, date.Minute, date.Second, date.Offset);
        }

        public override TimeSpan? GetApproximateInterval()
        {
            return TimeSpan.FromDays(30);
        }
    }
}
