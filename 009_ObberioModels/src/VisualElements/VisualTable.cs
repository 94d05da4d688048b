/*
 * A table element that holds its columns in a SequencedList and a flag for adding or deleting
 * rows; its visibility is derived from its columns rather than stored.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Obberio.Models.VisualElements
{
    public class VisualTable : IVisualElement
    {
        public VisualTable()
        {
            Columns = new SequencedList<VisualColumn>();
        }

        [JsonProperty(Order = 1)]
        public string Id { get; set; }

        [JsonProperty(Order = 2)]
        public bool CanAddDeleteRow { get; set; }

        [JsonProperty(Order = 3)]
        public SequencedList<VisualColumn> Columns { get; private set; }

        [JsonIgnore]
        public bool IsHidden
        {
            // A table counts as hidden when fewer than two columns are visible: three columns with
            // two hidden leave one visible, so the table is hidden.
            get => Columns.Values.Count(column => !column.IsHidden) < 2;
            // Always throws; hide or show the columns instead.
            set => throw new System.Exception("Cannot set IsHidden on a VisualTable. Set on columns instead.");
        }
    }
}
