/*
 * Reverses the order of any wrapped comparer by negating its result, so sorts that use it run from
 * largest to smallest.
 */
using System.Collections.Generic;

namespace Peak.Tools
{
    public class DescendingComparer<T> : IComparer<T>
    {
        public IComparer<T> Comparer { get; }

        public DescendingComparer(IComparer<T> comparer)
        {
            this.Comparer = comparer;
        }

        public int Compare(T x, T y)
        {
            return this.Comparer.Compare(x, y) * -1;
        }
    }
}
