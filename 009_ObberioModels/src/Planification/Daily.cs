/*
 * Describes a repeat on chosen weekdays. The next date is found by stepping forward one day at a
 * time until the date falls on a listed weekday. An empty set means every day, and so does a full
 * set of seven for matching and intervals. Copies, equality and hashing all follow the weekday
 * set.
 */
using Newtonsoft.Json;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models.Planification
{
    public class Daily : Repeat
    {
        public Daily()
        {
            DaysOfWeek = new HashSet<DayOfWeek>();
        }

        public Daily(IEnumerable<DayOfWeek> daysOfWeek) : this()
        {
            DaysOfWeek.AddRange(daysOfWeek);
        }

        [JsonProperty(Order = 1)]
        public HashSet<DayOfWeek> DaysOfWeek { get; private set; }

        public override bool IsDateMatch(DateTimeOffset date)
        {
            if (DaysOfWeek == null || DaysOfWeek.Count == 0 || DaysOfWeek.Count == 7)
            {
                return true;
            }
            return DaysOfWeek.Contains(date.DayOfWeek);
        }

        /// <summary>
        /// Always moves forward at least one day, so a date already on a listed weekday still
        /// yields the next one. With {Monday, Thursday}, a Monday gives the Thursday three days
        /// later.
        /// </summary>
        public override DateTimeOffset GenerateNewDate(DateTimeOffset date)
        {
            if (DaysOfWeek == null || DaysOfWeek.Count == 0)
            {
                return date.AddDays(1);
            }
            do
            {
                date = date.AddDays(1);
            } while (!DaysOfWeek.Contains(date.DayOfWeek));

            return date;
        }

        public override Repeat Copy()
        {
            return new Daily { DaysOfWeek = DaysOfWeek.ToHashSetPeak() };
        }

        /// <summary>
        /// Spreads one week over the chosen days: three days give 7 / 3, about 2.33 days.
        /// </summary>
        public override TimeSpan? GetApproximateInterval()
        {
            if (DaysOfWeek == null || DaysOfWeek.Count == 0 || DaysOfWeek.Count == 7)
            {
                return TimeSpan.FromDays(1);
            }
            return TimeSpan.FromDays(7 / (double)DaysOfWeek.Count);
        }

        public override bool Equals(object obj)
        {
            Daily value = obj as Daily;
            if (value == null)
            {
                return false;
            }
            return DaysOfWeek.ScrambledEquals(value.DaysOfWeek, EqualityComparer<DayOfWeek>.Default);
        }

        public override int GetHashCode()
        {
            // Each weekday adds its own bit (Sunday 1, Monday 2, up to Saturday 64), so equal sets
            // give the same sum whatever order the days were added in.
            return (int)(((long)base.GetHashCode() + DaysOfWeek.Sum(d => 1 << (int)d)) % int.MaxValue);
        }

        /// <summary>
        /// Lets Newtonsoft.Json leave the property out when the set is null or empty.
        /// </summary>
        public bool ShouldSerializeDaysOfWeek()
        {
            return DaysOfWeek != null && DaysOfWeek.Count > 0;
        }
    }
}
