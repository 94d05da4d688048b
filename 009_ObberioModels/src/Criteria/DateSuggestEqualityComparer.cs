/*
 * Compares date suggestions on Type, Add and Exact only, ignoring labels; the hash sums those
 * fields in a long and reduces it modulo int.MaxValue, so the cast cannot overflow.
 */
using System;
using System.Collections.Generic;

namespace Obberio.Models.Criteria
{
    public class DateSuggestEqualityComparer : IEqualityComparer<DateSuggest>
    {
        public bool Equals(DateSuggest x, DateSuggest y)
        {
            return x.Type == y.Type && x.Add == y.Add && x.Exact == y.Exact;
        }

        public int GetHashCode(DateSuggest obj)
        {
            long result = obj.Type.GetHashCode()
                + obj.Add.GetHashCode();
            if (obj.Exact != null)
            {
                result += obj.Exact.GetHashCode();
            }
            return (int)(result % int.MaxValue);
        }
    }
}
