/*
 * Describes one table column for display and serialisation: its id, caption, editor, stickiness,
 * translated captions and hidden flag. The JsonProperty orders fix the property order in the
 * output. Validator reads EditorElement and IsHidden, and VisualTable counts visible columns to
 * decide its own visibility.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Obberio.Models.Document;
using Obberio.Models.EditorElements;

namespace Obberio.Models.VisualElements
{
    public class VisualColumn : VisualElement, IVisualElement, ILexiconElement
    {
        public VisualColumn()
        {
        }

        [JsonProperty(Order = 1)]
        public override string Id { get; set; }

        [JsonProperty(Order = 2)]
        public override string Caption { get; set; }

        /// <summary>
        /// Lower-cases the caption and turns line breaks into spaces; Caption must be non-null.
        /// </summary>
        [JsonIgnore]
        public string CaptionNormalized => Caption.ToLowerInvariant().Replace('\n', ' ');

        [JsonProperty(Order = 3)]
        public IEditorElement EditorElement { get; set; }

        [JsonProperty(Order = 4)]
        public bool IsSticky { get; set; }

        [JsonProperty(Order = 5)]
        public Dictionary<string, string> TranslatedCaptions { get; set; }

        [JsonProperty(Order = 6)]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Not serialised, so it stays unset after deserialisation unless code assigns it.
        /// </summary>
        [JsonIgnore]
        public string TableId { get; set; }

        [JsonIgnore]
        public override int MatchingExcelRowNumber { get; set; }
    }
}
