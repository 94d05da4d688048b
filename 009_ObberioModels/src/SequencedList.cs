/*
 * Sorted list keyed by integer sequence numbers. Add and AddRange append after the highest key,
 * and Insert opens a slot by shifting the contiguous run of keys that starts at the target key.
 * The remaining members read entries by position or return the last entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class SequencedList<T> : SortedList<int, T>
    {
        public void Add(T value)
        {
            var key = Count > 0 ? GetLastKey() + 1 : 0;
            base.Add(key, value);
        }

        public void AddRange(IEnumerable<T> values)
        {
            // Starts at the last key, or -1 when empty, and increments before each add, so the
            // values get consecutive keys; for keys 0,1,5 the next keys are 6 and 7.
            var key = Count > 0 ? GetLastKey() : -1;
            foreach (var value in values)
            {
                key++;
                base.Add(key, value);
            }
        }

        public bool Remove(T value)
        {
            // Removes only the first entry whose value equals the argument, found by its position
            // in Values.
            var index = Values.IndexOf(value);
            return index >= 0 && base.Remove(Keys[index]);
        }

        public void Insert(int key, T value)
        {
            if (key < 0)
                throw new ArgumentOutOfRangeException();

            if (!ContainsKey(key))
            {
                this[key] = value;
                return;
            }

            // Example: with keys 0,1,2,5, Insert(1, x) collects 1 and 2, stops at 5, moves 2 to 3
            // and 1 to 2, then stores x at 1.
            List<int> keys = new List<int>();
            keys.Add(key);

            var last = key;
            var greaterKeys = Keys.Where(k => k > key);
            foreach (var greaterKey in greaterKeys)
            {
                if (last + 1 != greaterKey)
                    break;

                keys.Add(greaterKey);
                last = greaterKey;
            }

            // Move down
            foreach (var copyKey in keys.OrderByDescending(k => k))
            {
                this[copyKey + 1] = this[copyKey];
            }

            // Insert
            this[key] = value;
        }

        public KeyValuePair<int, T> ElementAt(int index)
        {
            if (index > Count - 1)
                throw new IndexOutOfRangeException();

            return new KeyValuePair<int, T>(Keys[index], Values[index]);
        }

        public int GetLastKey()
        {
            if (Count == 0)
                throw new InvalidOperationException();

            return Keys[Count - 1];
        }

        public T GetLastValue()
        {
            if (Count == 0)
                throw new InvalidOperationException();

            return Values[Count - 1];
        }

        public KeyValuePair<int, T> Last()
        {
            if (Count == 0)
                throw new InvalidOperationException();

            return ElementAt(Count - 1);
        }
    }
}
