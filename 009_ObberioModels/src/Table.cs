/*
 * Table is itself the ordered list of its top-level entries, which are either all rows or all row
 * groups, the first entry deciding which. Lookups flatten the hierarchy through Data's helpers or
 * walk it recursively; removal deletes a row by Id and prunes any group it visits that ends up
 * with no children. IndexOfRowId gives a row's position in flattened order.
 */
using Newtonsoft.Json;
using Peak.Tools;
using Obberio.Models.Document;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models
{
    public partial class Data
    {
        public class Table : SequencedList<IRow>, IRowContainer
        {
            public IEnumerable<Row> Rows
            => GetRows(this);

            public bool HasRowGroup
                => this.Count > 0 && this.Values.First() is RowGroup;

            #region IRowContainer
            SequencedList<IRow> IRowContainer.SequencedRows => this;
            #endregion

            /// <summary>
            /// Throws KeyNotFoundException for an empty table or an unknown Id; the grouped walk is
            /// lazy here, so it stops at the first match.
            /// </summary>
            public Row this[Guid rowId]
            {
                get
                {
                    if (Count == 0)
                        throw new KeyNotFoundException();

                    var rows = this.Values.Cast<Row>();
                    if (HasRowGroup)
                        rows = GetRowsFromRowGroupRecursive(this.Values);

                    var row = rows.FirstOrDefault(r => r.Id == rowId);
                    if (row == null)
                        throw new KeyNotFoundException();

                    return row;
                }
            }

            public RowGroup GetFirstMatchingRowGroupByCaption(string caption)
            {
                if (!HasRowGroup)
                    return null;

                // Depth-first, parent before children; an empty caption matches nothing, and with
                // no id the id test is false for every group.
                return GetRowGroupRecursive(this.Values, null, caption);
            }

            public RowGroup GetRowGroup(Guid id)
            {
                if (!HasRowGroup)
                    return null;

                return GetRowGroupRecursive(this.Values, id);
            }

            /// <summary>
            /// Returns the group directly holding the row or group with this Id, or null, including
            /// for ungrouped tables; top-level entries are never compared. Example: for
            /// [G1[G2[r]]], G1 is popped and G2 pushed, then G2 holds r and is returned.
            /// </summary>
            public RowGroup GetRowGroupOf(Guid id)
            {
                if (!HasRowGroup)
                    return null;

                var stack = new Stack<RowGroup>();
                stack.PushMany(this.Values.Cast<RowGroup>());

                while (stack.Count > 0)
                {
                    var rowGroup = stack.Pop();
                    if (rowGroup.HasRowGroup)
                    {
                        foreach (var childRowGroup in rowGroup.Childs.Values)
                        {
                            if (childRowGroup.Id == id)
                                return rowGroup;
                            stack.Push((RowGroup)childRowGroup);
                        }
                    }
                    else if (rowGroup.Childs.Values.Any(r => r.Id == id))
                        return rowGroup;
                }

                return null;
            }

            public bool Contains(Guid rowId)
            => Rows.Any(r => r.Id == rowId);

            public bool TryGetRow(Guid rowId, out Data.Row row)
            {
                row = Rows.FirstOrDefault(r => r.Id == rowId);
                return row != null;
            }

            /// <summary>
            /// Counts only rows, carrying the count across leaf containers. Example: [A[r1,r2],
            /// B[r3]] gives 2 for r3 and -1 for an absent Id.
            /// </summary>
            public int IndexOfRowId(Guid rowId)
            {
                int index = 0;

                bool SearchRecursive(IRowContainer container)
                {
                    if (container.HasRowGroup)
                    {
                        foreach (var childContainer in container.SequencedRows.Values.Cast<IRowContainer>())
                        {
                            if (SearchRecursive(childContainer))
                                return true;
                        }
                    }
                    else
                    {
                        foreach (var row in container.SequencedRows.Values)
                        {
                            if (row.Id == rowId)
                                return true;
                            index++;
                        }
                    }

                    return false;
                }

                if (!SearchRecursive(this))
                    return -1;

                return index;
            }

            /// <summary>
            /// An unknown Id throws KeyNotFoundException from the indexer before anything is
            /// removed.
            /// </summary>
            public void Remove(Guid rowId)
            {
                Remove(this[rowId]);
            }

            /// <summary>
            /// Removes the group's rows one at a time from a ToList snapshot, since each removal
            /// changes the hierarchy and may prune emptied groups, then passes the group to the
            /// base list's Remove.
            /// </summary>
            public void Remove(RowGroup rowGroupToRemove)
            {
                foreach (var row in rowGroupToRemove.Rows.ToList())
                    Remove(row);
                base.Remove(rowGroupToRemove);
            }

            public void Remove(Row rowToRemove)
            {
                // Iterates a snapshot of top-level entries since removal mutates the list, and
                // stops after the first entry whose subtree reported a removal.
                foreach (var currentHierarchyRow in this.ToList())
                {
                    if (RemoveRecursive(rowToRemove, this, currentHierarchyRow))
                        return;
                }
            }

            /// <summary>
            /// Matches rows by Id, not by reference. A group recurses into every child, then
            /// removes itself from its parent by key when it has no children left, even if it was
            /// empty before the call, and returns whether anything below it was removed.
            /// </summary>
            private bool RemoveRecursive(Row rowToRemove, SequencedList<IRow> parent, KeyValuePair<int, IRow> currentRow)
            {
                if (currentRow.Value is RowGroup)
                {
                    var hasRemove = false;
                    var rowGroup = (RowGroup)currentRow.Value;
                    foreach (var currentHierarchyRow in rowGroup.Childs.ToList())
                    {
                        if (RemoveRecursive(rowToRemove, rowGroup.Childs, currentHierarchyRow))
                            hasRemove = true;
                    }
                    if (rowGroup.Childs.Count == 0)
                        parent.Remove(currentRow.Key);
                    return hasRemove;
                }
                else
                {
                    var row = (Row)currentRow.Value;
                    if (row.Id == rowToRemove.Id)
                    {
                        parent.Remove(currentRow.Key);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// The foreach casts every entry to RowGroup, so it only descends into children when
            /// HasRowGroup says they are groups.
            /// </summary>
            private RowGroup GetRowGroupRecursive(IEnumerable<IRow> groups, Guid? id = null, string caption = null)
            {
                foreach (RowGroup rowGroup in groups)
                {
                    if (id == rowGroup.Id || (!caption.IsNullOrEmpty() && caption == rowGroup.Caption))
                        return rowGroup;

                    if (rowGroup.Childs.Count > 0 && rowGroup.HasRowGroup)
                    {
                        var result = GetRowGroupRecursive(rowGroup.Childs.Values, id, caption);
                        if (result != null)
                            return result;
                    }
                }

                return null;
            }

            /// <summary>
            /// Yields non-empty values of one column in flattened row order, skipping rows without
            /// that cell. As an iterator, a null columnId throws only when enumeration starts, not
            /// at the call.
            /// </summary>
            public IEnumerable<string> GetColumnValues(string columnId)
            {
                if (columnId == null) { throw new ArgumentNullException(nameof(columnId)); }

                foreach (var row in Rows)
                {
                    if (row.Cells.TryGetValue(columnId, out var cellValue) && !cellValue.IsNullOrEmpty())
                        yield return cellValue;
                }
            }
        }

    }
}
