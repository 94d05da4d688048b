/*
 * Holds a document's values: top-level field values by id, tables of rows whose cells hold values
 * by column id, and optional signatures, translations and AI discussions. A Target picks one
 * value: in-table targets go through table, row and cell, others go through Fields, and row
 * targets are rejected. Optional dictionaries are written to JSON only when non-empty. The
 * protected helpers flatten row-group hierarchies and are shared by the nested Table and RowGroup
 * types.
 */
using Newtonsoft.Json;
using Obberio.Models.Document;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models
{
    public partial class Data
    {
        public Data()
        {
            Tables = new SortedDictionary<string, Table>();
            Fields = new SortedDictionary<string, string>();
            Signatures = new SortedDictionary<string, string>();
            FieldsTranslations = new SortedDictionary<string, Dictionary<string, string>>();
            AiDiscussionsByFieldId = new SortedDictionary<string, List<AiDiscussion>>();
        }

        [JsonProperty(Order = 1)]
        public SortedDictionary<string, Table> Tables { get; private set; }

        [JsonProperty(Order = 2)]
        public SortedDictionary<string, string> Fields { get; private set; }

        /// <summary>
        /// Each ShouldSerialize method, found by Json.NET through its name, drops the matching
        /// dictionary from output when it is null or empty.
        /// </summary>
        public bool ShouldSerializeSignatures() => Signatures != null && Signatures.Count > 0;
        [JsonProperty(Order = 3)]
        public SortedDictionary<string, string> Signatures { get; private set; }

        public bool ShouldSerializeFieldsTranslations() => FieldsTranslations != null && FieldsTranslations.Count > 0;
        [JsonProperty(Order = 4)]
        public SortedDictionary<string, Dictionary<string, string>> FieldsTranslations { get; private set; }

        public bool ShouldSerializeAiDiscussionsByFieldId() => AiDiscussionsByFieldId != null && AiDiscussionsByFieldId.Count > 0;
        [JsonProperty(Order = 5)]
        public SortedDictionary<string, List<AiDiscussion>> AiDiscussionsByFieldId { get; set; }

        /// <summary>
        /// Reading is forgiving: a missing table, row or cell returns null, as does a missing
        /// field.
        /// </summary>
        public string this[Target target]
        {
            get
            {
                if (target == null)
                { throw new ArgumentNullException(nameof(target)); }

                if (target.IsRow)
                    throw new ArgumentException($"The target can't be a row", nameof(target));

                if (target.IsInTable)
                {
                    if (!Tables.TryGetValue(target.TableId, out var table))
                        return null;

                    // table.Rows flattens row groups, so a row nested at any depth is found by its
                    // Id.
                    var row = table.Rows.FirstOrDefault(r => r.Id == target.RowId);
                    if (row == null)
                        return null;

                    if (row.Cells.TryGetValue(target.Id, out var cellValue))
                        return cellValue;

                    return null;
                }
                else
                {
                    if (Fields.TryGetValue(target.Id, out var fieldValue))
                        return fieldValue;

                    return null;
                }
            }
            set
            {
                if (target == null)
                { throw new ArgumentNullException(nameof(target)); }

                if (target.IsRow)
                    throw new ArgumentException($"The target can't be a row", nameof(target));

                // Writing to a cell is strict: an unknown table or row throws
                // InvalidOperationException instead of creating it.
                if (target.IsInTable)
                {
                    if (!Tables.TryGetValue(target.TableId, out var table))
                        throw new InvalidOperationException($"The tableId {target.TableId} doesn't exists");
                    var row = table.Rows.FirstOrDefault(r => r.Id == target.RowId);
                    if (row == null)
                        throw new InvalidOperationException($"The rowId {target.RowId} doesn't exists");

                    // Null or empty values remove the cell rather than storing an empty string, so
                    // reading it back yields null.
                    if (string.IsNullOrEmpty(value))
                    {
                        row.Cells.Remove(target.Id);
                    }
                    else
                    {
                        row[target.Id] = value;
                    }
                }
                else
                {
                    // Same rule for fields: setting an empty string removes the key.
                    if (string.IsNullOrEmpty(value))
                    {
                        Fields.Remove(target.Id);
                    }
                    else
                    {
                        Fields[target.Id] = value;
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors the indexer getter for AI discussion lists, returning null when any level is
        /// missing.
        /// </summary>
        public List<AiDiscussion> GetAiDiscussionsByTarget(Target target)
        {
            if (target == null)
            { throw new ArgumentNullException(nameof(target)); }

            if (target.IsRow)
                throw new ArgumentException($"The target can't be a row", nameof(target));

            if (target.IsInTable)
            {
                if (!Tables.TryGetValue(target.TableId, out var table))
                    return null;

                var row = table.Rows.FirstOrDefault(r => r.Id == target.RowId);
                if (row == null)
                    return null;

                if (row.AiDiscussionsByCellId.TryGetValue(target.Id, out var aiDiscussions))
                    return aiDiscussions;

                return null;
            }
            else
            {
                if (AiDiscussionsByFieldId.TryGetValue(target.Id, out var aiDiscussions))
                    return aiDiscussions;

                return null;
            }
        }
        public void SetAiDiscussionsByTarget(Target target, List<AiDiscussion> aiDiscussions)
        {
            // Only cell targets go into a row; a missing table or row leaves everything unchanged,
            // and every other target is stored by its Id in AiDiscussionsByFieldId.
            if (target.IsCell)
            {
                if (Tables.TryGetValue(target.TableId, out var table))
                {
                    var row = table.Rows.FirstOrDefault(r => r.Id == target.RowId);
                    if (row != null)
                    {
                        // A null list deletes the entry instead of storing null.
                        if (aiDiscussions != null)
                            row.AiDiscussionsByCellId[target.Id] = aiDiscussions;
                        else
                            row.AiDiscussionsByCellId.Remove(target.Id);
                    }
                }
            }
            else
            {
                if (aiDiscussions != null)
                    AiDiscussionsByFieldId[target.Id] = aiDiscussions;
                else
                    AiDiscussionsByFieldId.Remove(target.Id);
            }
        }

        /// <summary>
        /// Returns all rows of a container in order: a lazy view cast straight from the list when
        /// it holds rows, or an array flattened from nested groups when the first entry is a
        /// RowGroup.
        /// </summary>
        protected static IEnumerable<Row> GetRows(IRowContainer rowContainer)
        {
            if (rowContainer.SequencedRows.Count == 0)
                return Enumerable.Empty<Row>();
            // Cast assumes every entry is a Row once the first is not a group; a RowGroup later in
            // the list would throw InvalidCastException when enumerated.
            var rows = rowContainer.SequencedRows.Values.Cast<Row>();
            if (rowContainer.HasRowGroup)
                rows = GetRowsFromRowGroupRecursive(rowContainer.SequencedRows.Values).ToArray();
            return rows;
        }

        /// <summary>
        /// Depth-first walk yielding rows in sequence order; empty groups are skipped and entries
        /// that are neither Row nor RowGroup are ignored. Example: [G1[r1,r2], G2[], G3[G4[r3]]]
        /// yields r1, r2, r3.
        /// </summary>
        protected static IEnumerable<Row> GetRowsFromRowGroupRecursive(IEnumerable<IRow> groups)
        {
            foreach (var group in groups)
            {
                if (group is RowGroup rowGroup)
                {
                    if (rowGroup.Childs.Count == 0)
                        continue;

                    foreach (var row in GetRowsFromRowGroupRecursive(rowGroup.Childs.Values))
                        yield return row;
                }
                else if (group is Row row)
                {
                    yield return row;
                }
            }
        }
    }
}
