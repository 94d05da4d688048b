/*
 * Repeats on chosen weekdays every Interval weeks, with weeks running Sunday to Saturday. The next
 * date is the next chosen day left in the current week. If none is left, it is the first chosen
 * day in the week Interval weeks on.
 */
using Newtonsoft.Json;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models.Planification
{
    public class WeeklyOnDays : Repeat
    {
        public WeeklyOnDays()
        {
            DaysOfWeek = new HashSet<DayOfWeek>();
            Interval = 1;
        }

        public WeeklyOnDays(int interval, IEnumerable<DayOfWeek> daysOfWeek) : this()
        {
            Interval = interval;
            DaysOfWeek.AddRange(daysOfWeek);
        }

        [JsonProperty(Order = 1)]
        public int Interval { get; set; }

        [JsonProperty(Order = 2)]
        public HashSet<DayOfWeek> DaysOfWeek { get; private set; }

        public override bool IsDateMatch(DateTimeOffset date)
        {
            if (DaysOfWeek == null || DaysOfWeek.Count == 0)
            {
                return true;
            }
            return DaysOfWeek.Contains(date.DayOfWeek);
        }

        public override Repeat Copy()
        {
            // The constructor fills a new set, so the copy does not share DaysOfWeek with this
            // instance.
            return new WeeklyOnDays(Interval, DaysOfWeek);
        }

        public override TimeSpan? GetApproximateInterval()
        {
            int totalDays = Interval * 7;
            if (DaysOfWeek == null || DaysOfWeek.Count == 0)
            {
                return TimeSpan.FromDays(totalDays);
            }
            else
            {
                // Interval 2 with three chosen days gives 14 / 3, about 4.67 days.
                return TimeSpan.FromDays(totalDays / (double)DaysOfWeek.Count);
            }
        }

        public override DateTimeOffset GenerateNewDate(DateTimeOffset date)
        {
            DateTimeOffset value = date.AddDays(1);
            // Counts the days up to Saturday, since Sunday is 0 and Saturday is 6; a Wednesday
            // gives 3.
            int daysToAdd = 6 - (int)date.DayOfWeek;
            DateTimeOffset sixDaysLater = date.AddDays(daysToAdd);

            while (value <= sixDaysLater)
            {
                if (DaysOfWeek.Contains(value.DayOfWeek))
                {
                    return value;
                }
                value = value.AddDays(1);
            }

            // Finds the Sunday of the week Interval weeks on. From a Wednesday with Interval 2 and
            // only Monday chosen, no chosen day is left this week, so this is the Sunday after
            // next, and the search returns the Monday that follows it.
            DateTimeOffset weekSkippedDay = sixDaysLater.AddDays(1 + 7 * (Interval - 1));

            for (int i = 0; i < 7; i++)
            {
                DateTimeOffset potentialDate = weekSkippedDay.AddDays(i);
                if (DaysOfWeek.Contains(potentialDate.DayOfWeek))
                {
                    return potentialDate;
                }
            }

            // With no chosen days the search finds nothing, so that Sunday is returned.
            return weekSkippedDay;
        }

        public override bool Equals(object obj)
        {
            WeeklyOnDays value = obj as WeeklyOnDays;
            if (value == null)
            {
                return false;
            }

            return Interval == value.Interval &&
                   DaysOfWeek.ScrambledEquals(value.DaysOfWeek, EqualityComparer<DayOfWeek>.Default);
        }

        public override int GetHashCode()
        {
            // Each weekday adds one bit, so the sum does not depend on the order the days were
            // added in.
            return (int)(((long)base.GetHashCode() + Interval.GetHashCode() + DaysOfWeek.Sum(d => 1 << (int)d)) % int.MaxValue);
        }

        public bool ShouldSerializeDaysOfWeek()
        {
            return DaysOfWeek != null && DaysOfWeek.Count > 0;
        }
    }
}
