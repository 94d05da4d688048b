using Newtonsoft.Json;

namespace Obberio.Models
{
    /// <summary>
    /// What fields and table columns share: where they come from in the template worksheet.
    /// </summary>
    public abstract class VisualElement
    {
        public abstract string Id { get; set; }

        public abstract string Caption { get; set; }

        public abstract int MatchingExcelRowNumber { get; set; }

        /// <summary>
        /// Worksheet column number (A = 1) of the element's editor.
        /// </summary>
        [JsonIgnore]
        public int ColumnReference { get; set; }
    }
}
