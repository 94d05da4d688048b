/*
 * Empty<T> returns one cached empty array per element type, held in a generic static class, so
 * repeated calls reuse the same instance.
 */
using System.Collections.Generic;

namespace Peak.Tools
{
    public static class ReadOnlyCollection
    {
        public static IReadOnlyCollection<T> Empty<T>()
        {
            return CachedValueProvider<T>.Value;
        }

        private static class CachedValueProvider<T>
        {
            public static readonly IReadOnlyCollection<T> Value = new T[] {};
        }
    }
}
