/*
 * Node in a table's row hierarchy holding either child rows or child groups, plus a caption and
 * its translations.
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
        public class RowGroup : IRow, IRowContainer, ILexiconElement
        {
            public RowGroup()
            {
                Childs = new SequencedList<IRow>();
            }

            /// <summary>
            /// Flattens all descendant rows in order through Data.GetRows.
            /// </summary>
            [JsonIgnore]
            public IEnumerable<Row> Rows
            => GetRows(this);

            [JsonProperty(Order = 1)]
            public Guid Id { get; set; }
            [JsonProperty(Order = 2)]
            public string Caption { get; set; }
            [JsonProperty(Order = 3)]
            public SequencedList<IRow> Childs { get; set; }
            [JsonProperty(Order = 4)]
            public Dictionary<string, string> TranslatedCaptions { get; set; }
            public bool ShouldSerializeTranslatedCaptions() => TranslatedCaptions != null && TranslatedCaptions.Any();

            /// <summary>
            /// Only the first child is inspected, so callers rely on all siblings being of one
            /// kind.
            /// </summary>
            [JsonIgnore]
            public bool HasRowGroup
                => Childs.Count > 0 && Childs.Values.First() is RowGroup;


            #region IRowContainer
            /// <summary>
            /// Exposing Childs as SequencedRows lets Data.GetRows and Table.IndexOfRowId walk
            /// groups and tables the same way.
            /// </summary>
            SequencedList<IRow> IRowContainer.SequencedRows => Childs;
            #endregion

            public void Add(IRow row)
                => Childs.Add(row);
            public void Insert(int index, IRow row)
                => Childs.Insert(index, row);

        }
    }
}
