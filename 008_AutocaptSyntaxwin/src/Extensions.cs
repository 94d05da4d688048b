/*
 * Holds small helpers used across the parser. IndexOf does a linear search and returns the
 * zero-based position of the first equal element, or -1. Deconstruct lets dictionaries be iterated
 * as (key, value) tuples, and IsNullOrEmpty can be called as an extension even on a null string.
 */
using System;
using System.Collections.Generic;

namespace Obberio.Nest
{
    internal static class Extensions
    {
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T value)
        {
            int index = 0;
            foreach(var item in enumerable)
            {
                if(item.Equals(value))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> kvp, out TKey key, out TValue value)
        {
            key = kvp.Key;
            value = kvp.Value;
        }

        public static bool IsNullOrEmpty(this string str) 
        {
            return string.IsNullOrEmpty(str);
        }
    }
}
