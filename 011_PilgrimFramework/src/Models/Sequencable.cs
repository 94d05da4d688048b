/*
 * Internal list of items tagged with the SequenceCheckpoint.Range they came from, so a batch of
 * ids or documents carries its sequence span through replication. Items are only ever appended.
 * Both the generic and the non-generic enumeration walk the inner list in insertion order.
 */
using System.Collections;
using System.Collections.Generic;

namespace PilgrimFramework.Models
{
    internal class Sequencable<T> : IEnumerable<T>
    {
        public Sequencable(SequenceCheckpoint.Range sequenceRange)
        {
            SequenceRange = sequenceRange;
            Elements = new List<T>();
        }

        /// <summary>
        /// Throws ArgumentNullException for null items, which comes from List.AddRange.
        /// </summary>
        public Sequencable(SequenceCheckpoint.Range sequenceRange, IEnumerable<T> items) : this(sequenceRange)
        {
            AddRange(items);
        }

        public SequenceCheckpoint.Range SequenceRange { get; private set; }

        List<T> Elements { get; set; }

        public int Count => Elements.Count;

        public void Add(T element)
        {
            Elements.Add(element);
        }

        public void AddRange(IEnumerable<T> elements)
        {
            Elements.AddRange(elements);
        }

        /// <summary>
        /// This method is virtual, so a subclass can change generic enumeration; the non-generic
        /// version below still reads the list directly.
        /// </summary>
        public virtual IEnumerator<T> GetEnumerator()
        {
            return Elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Elements.GetEnumerator();
        }
    }
}
