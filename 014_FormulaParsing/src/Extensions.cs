/*
 * Adds a linear IndexOf for any sequence: it returns the position of the first element that Equals
 * the value, or -1 if no element does.
 */
using System.Collections.Generic;

namespace Obberio.Nest
{
    internal static class Extensions
    {
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T value)
        {
            var index = 0;
            foreach (var current in enumerable)
            {
                if (current.Equals(value))
                {
                    return index;
                }
                index++;
            }

            return -1;
        }
    }
}
