/*
 * Repeats every seven days from the given date, with a fixed seven-day approximate interval; all
 * instances are equal.
 */
using System;

namespace Obberio.Models.Planification
{
    public class Weekly : Repeat
    {
        public override Repeat Copy()
        {
            return new Weekly();
        }

        public override DateTimeOffset GenerateNewDate(DateTimeOffset date)
        {
            return date.AddDays(7);
        }

        public override TimeSpan? GetApproximateInterval()
        {
            return TimeSpan.FromDays(7);
        }
    }
}
