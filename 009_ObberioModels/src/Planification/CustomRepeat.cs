/*
 * A Repeat that moves a date forward by Time units of a single TimeUnit. It gives an approximate
 * interval based on fixed day counts and an exact next date based on calendar arithmetic, and for
 * months a Time of -1 is treated as a special case.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models.Planification
{
    public class CustomRepeat : Repeat
    {
        public CustomRepeat(int time, TimeUnit unit)
        {
            Time = time;
            Unit = unit;
        }

        [JsonProperty(Order = 1)]
        public int Time { get; set; }

        [JsonProperty(Order = 2)]
        public TimeUnit Unit { get; set; }

        public override Repeat Copy()
        {
            return new CustomRepeat(Time, Unit);
        }

        /// <summary>
        /// Approximates a week as 7 days, a month as 30 and a year as 365, so Time 2 with Month
        /// gives 60 days. An unhandled unit returns null.
        /// </summary>
        public override TimeSpan? GetApproximateInterval()
        {
            switch (Unit)
            {
                case TimeUnit.Minute:
                    return TimeSpan.FromMinutes(Time);
                case TimeUnit.Hour:
                    return TimeSpan.FromHours(Time);
                case TimeUnit.Day:
                    return TimeSpan.FromDays(Time);
                case TimeUnit.Week:
                    return TimeSpan.FromDays(7 * Time);
                case TimeUnit.Month:
                    return TimeSpan.FromDays(30 * Time);
                case TimeUnit.Year:
                    return TimeSpan.FromDays(365 * Time);
                default:
                    return default;
            }
        }

        /// <summary>
        /// Uses calendar arithmetic, so results can differ from GetApproximateInterval; an
        /// unhandled unit throws instead of returning null.
        /// </summary>
        public override DateTimeOffset GenerateNewDate(DateTimeOffset date)
        {
            switch (Unit)
            {
                case TimeUnit.Minute:
                    return date.AddMinutes(Time);
                case TimeUnit.Hour:
                    return date.AddHours(Time);
                case TimeUnit.Day:
                    return date.AddDays(Time);
                case TimeUnit.Week:
                    return date.AddDays(7 * Time);
                case TimeUnit.Month:
                    return GenerateNewMonth(date);
                case TimeUnit.Year:
                    return date.AddYears(Time);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// With Time -1, adds the number of days in the month after date. From 31 January in a
        /// non-leap year, nextMonth is clamped to 28 February, which has 28 days, so the result is
        /// 28 February; from 31 March it adds 30 and gives 30 April. Other values use AddMonths,
        /// which clamps the day to the target month's length.
        /// </summary>
        private DateTimeOffset GenerateNewMonth(DateTimeOffset date)
        {
            if (Time == -1)
            {
                var nextMonth = date.AddMonths(1);
                return date.AddDays(DateTime.DaysInMonth(nextMonth.Year,
                    nextMonth.Month)); // end of next month
            }

            return date.AddMonths(Time);
        }

        /// <summary>
        /// Only Time and Unit are compared; any other type, including other Repeat kinds, is
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CustomRepeat other))
            {
                return false;
            }

            return Time.Equals(other.Time) && Unit.Equals(other.Unit);
        }

        /// <summary>
        /// The sum is taken in long so it cannot overflow, then reduced modulo int.MaxValue so it
        /// fits in an int; a negative sum stays negative.
        /// </summary>
        public override int GetHashCode()
        {
            return (int) (((long) base.GetHashCode() + Time.GetHashCode() + Unit.GetHashCode()) % int.MaxValue);
        }
    }
}
