/*
 * Repeats every year using AddYears, so 29 February moves to 28 February in a non-leap year. The
 * approximate interval is 365 days.
 */
using System;

namespace Obberio.Models.Planification
{
    public class Yearly : Repeat
    {
        public override Repeat Copy()
        {
            return new Yearly();
        }

        public override DateTimeOffset GenerateNewDate(DateTimeOffset date)
        {
            return date.AddYears(1);
        }

        public override TimeSpan? GetApproximateInterval()
        {
            return TimeSpan.FromDays(365);
        }
    }
}
