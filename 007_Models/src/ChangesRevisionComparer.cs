/*
 * Orders revisions for change listings: live revisions come before deleted ones, then the higher
 * history level comes first, then the revision text in descending ordinal order.
 * RevisionHelper.OrderRevisionsForChanges sorts with the single shared instance.
 */
using System;
using System.Collections.Generic;

namespace DatabaseHelper
{
    internal class ChangesRevisionComparer : IComparer<Models.IChangesRevision>
    {
        public virtual int Compare(Models.IChangesRevision x, Models.IChangesRevision y)
        {
            if (x.IsDeleted && !y.IsDeleted)
            {
                return 1;
            }

            if (!x.IsDeleted && y.IsDeleted)
            {
                return -1;
            }

            var xHistoryLevel = RevisionHelper.GetHistoryLevel(x.Revision);
            var yHistoryLevel = RevisionHelper.GetHistoryLevel(y.Revision);

            if (xHistoryLevel != yHistoryLevel)
            {
                // The arguments are swapped, so "3-b" sorts before "2-a".
                return yHistoryLevel.CompareTo(xHistoryLevel);
            }

            return string.Compare(y.Revision, x.Revision, StringComparison.Ordinal);
        }

        public static ChangesRevisionComparer Instance { get; } = new ChangesRevisionComparer();

        private ChangesRevisionComparer() { }
    }
}
