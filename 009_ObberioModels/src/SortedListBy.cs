/*
 * Collection that keeps items ordered by a key that the selector takes from each item, backed by a
 * sorted dictionary keyed on that value. Lookups and changes take a private lock, while Count,
 * Keys and enumeration read the dictionary directly. Two items count as equal when their selected
 * keys are equal, so Contains and Remove act on whichever item holds the same key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Peak.Tools.Serialization;

namespace Obberio.Models
{
    public class SortedListBy<T, TSort> : ICollection<T>, IReadOnlyCollection<T>
    {
        public SortedListBy(Func<T, TSort> keySelector)
        {
            KeySelector = keySelector;
            InternalList = new SortedDictionary<TSort, T>();
            InternalListLock = new object();
        }

        private Func<T, TSort> KeySelector { get; }
        private SortedDictionary<TSort, T> InternalList { get; }
        private object InternalListLock { get; }

        public int Count => InternalList.Count;
        public bool IsReadOnly => false;

        public IEnumerable<TSort> Keys => InternalList.Keys;

        public T this[TSort key]
        {
            get
            {
                lock (InternalListLock)
                {
                    return InternalList[key];
                }
            }
        }

        public void Add(T item)
        {
            lock (InternalListLock)
            {
                // Throws when the selected key is already present, because the dictionary's Add
                // rejects duplicate keys.
                InternalList.Add(KeySelector(item), item);
            }
        }

        public void AddIgnoringDuplicates(T item)
        {
            lock (InternalListLock)
            {
                var key = KeySelector(item);
                // Keeps the item already stored; a later item with the same key is dropped without
                // notice.
                if (!InternalList.ContainsKey(key))
                {
                    InternalList.Add(key, item);
                }
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Each Add takes the lock on its own, so a duplicate part way through throws after the
            // earlier items were already added.
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void AddRangeIgnoringDuplicates(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                AddIgnoringDuplicates(item);
            }
        }

        public void Clear()
        {
            lock (InternalListLock)
            {
                InternalList.Clear();
            }
        }

        public bool Contains(T item)
        {
            // Compares by key only: an item with the same key but different other data still
            // counts as contained.
            return ContainsKey(KeySelector(item));
        }

        public bool ContainsKey(TSort key)
        {
            lock (InternalListLock)
            {
                return InternalList.ContainsKey(key);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (InternalListLock)
            {
                InternalList.Values.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(T item)
        {
            lock (InternalListLock)
            {
                // Removes the entry under this item's key, which may be a different item with an
                // equal key.
                return InternalList.Remove(KeySelector(item));
            }
        }

        public bool RemoveKey(TSort key)
        {
            lock (InternalListLock)
            {
                return InternalList.Remove(key);
            }
        }

        public bool TryGetValue(TSort key, out T value)
        {
            lock (InternalListLock)
            {
                return InternalList.TryGetValue(key, out value);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return InternalList.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            // The text form is whatever PeakSerializer.Serialize produces for the collection.
            return PeakSerializer.Serialize(this);
        }
    }
}
