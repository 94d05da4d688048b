/*
 * Orders revision strings ascending by numeric history level, then by ordinal text.
 * GetWinningRevision takes the greatest revision under this order.
 */
using System;
using System.Collections.Generic;

namespace DatabaseHelper
{
    public class RevisionComparer : IComparer<string>
    {
        public virtual int Compare(string x, string y)
        {
            var xHistoryLevel = RevisionHelper.GetHistoryLevel(x);
            var yHistoryLevel = RevisionHelper.GetHistoryLevel(y);

            if (xHistoryLevel != yHistoryLevel)
            {
                // Comparing levels as numbers puts "10-a" after "9-z", which a plain ordinal
                // compare would not.
                return xHistoryLevel.CompareTo(yHistoryLevel);
            }

            return string.Compare(x, y, StringComparison.Ordinal);
        }

        public static RevisionComparer Instance { get; } = new RevisionComparer();

        private RevisionComparer() { }
    }
}
