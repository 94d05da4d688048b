/*
 * Single data row keyed by a Guid, mapping column ids to cell values, with optional per-cell
 * translations and AI discussions that are written to JSON only when non-empty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models
{
    public partial class Data
    {
        public class Row : IRow
        {
            public Row()
            {
                Cells = new SortedDictionary<string, string>();
                CellsTranslations = new SortedDictionary<string, Dictionary<string, string>>();
                AiDiscussionsByCellId = new SortedDictionary<string, List<AiDiscussion>>();
            }

            [JsonProperty(Order = 1)]
            public Guid Id { get; set; }

            [JsonProperty(Order = 2)]
            public SortedDictionary<string, string> Cells { get; private set; }
            public bool ShouldSerializeCellsTranslations() => CellsTranslations != null && CellsTranslations.Any();
            [JsonProperty(Order = 3)]
            public SortedDictionary<string, Dictionary<string, string>> CellsTranslations { get; }

            [JsonProperty(Order = 4)]
            public SortedDictionary<string, List<AiDiscussion>> AiDiscussionsByCellId { get; set; }
            public bool ShouldSerializeAiDiscussionsByCellId() => AiDiscussionsByCellId != null && AiDiscussionsByCellId.Any();

            /// <summary>
            /// Reading a column with no cell throws KeyNotFoundException; writing adds or replaces
            /// the value, even an empty one, whereas Data's indexer removes entries instead.
            /// </summary>
            public string this[string columnId]
            {
                get { return Cells[columnId]; }
                set { Cells[columnId] = value; }
            }

            /// <summary>
            /// Builds a row with a new random Guid; a duplicate column id among the cells throws
            /// ArgumentException from Add.
            /// </summary>
            public static Row Create(IEnumerable<KeyValuePair<string, string>> cells)
            {
                var row = new Row();
                row.Id = Guid.NewGuid();
                foreach (var cell in cells)
                    row.Cells.Add(cell.Key, cell.Value);
                return row;
            }
        }
    }
}
