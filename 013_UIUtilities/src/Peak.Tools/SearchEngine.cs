using System;
using System.Collections.Generic;
using System.Linq;

namespace Peak.Tools
{
    /// <summary>
    /// A text item kept with its lower-case, accent-free form so that it can be searched quickly.
    /// </summary>
    public class EscapedItem
    {
        protected EscapedItem()
        {
        }

        public EscapedItem(string item)
        {
            Update(item);
        }

        public string Item { get; private set; }
        public string EscapedValue { get; private set; }

        public void Update(string item)
        {
            Item = item;
            EscapedValue = (item ?? string.Empty).RemoveAccents().ToLower();
        }
    }

    public static class SearchEngine
    {
        private static readonly char[] Separators = { ' ', '\t', '\n', '\r' };

        /// <summary>
        /// Keeps the items whose text holds every word of the search terms.
        /// </summary>
        /// <param name="searchTerms">Lower-case, accent-free words separated by spaces</param>
        /// <param name="items">The items to filter</param>
        public static IEnumerable<EscapedItem> MultiSearchTerms(string searchTerms, IEnumerable<EscapedItem> items)
        {
            var terms = (searchTerms ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries);

            return items.Where(i => terms.All(t => i.EscapedValue != null && i.EscapedValue.Contains(t)));
        }
    }
}
