/*
 * A form header element that has an id, a caption, translated captions and a hidden flag,
 * serialised in the attribute order; it has no editor, so Validator never checks it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Obberio.Models.Document;

namespace Obberio.Models.VisualElements
{
    public class VisualHeader : IVisualElement, ILexiconElement
    {
        public VisualHeader()
        {
        }

        [JsonProperty(Order = 1)]
        public string Id { get; set; }

        [JsonProperty(Order = 2)]
        public string Caption { get; set; }

        [JsonProperty(Order = 3)]
        public Dictionary<string, string> TranslatedCaptions { get; set; }

        [JsonProperty(Order = 4)]
        public bool IsHidden { get; set; }
    }
}
