/*
 * Base for repeat rules. Subclasses produce the next date and a copy, and may override matching,
 * the approximate interval and the start-date overload, which by default ignores the original
 * start.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models.Planification
{
    public abstract class Repeat
    {
        public abstract DateTimeOffset GenerateNewDate(DateTimeOffset date);
        public abstract Repeat Copy();

        public virtual DateTimeOffset GenerateNewDate(DateTimeOffset date, DateTimeOffset? originalStartDate)
        {
            return GenerateNewDate(date);
        }

        public virtual bool IsDateMatch(DateTimeOffset date)
        {
            return true;
        }

        public virtual TimeSpan? GetApproximateInterval()
        {
            return null;
        }

        public override bool Equals(object obj)
        {
            // Two instances of the same runtime type are equal here, so types with no settings
            // always compare equal.
            return obj != null &&
                   GetType() == obj.GetType();
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
    }
}
