/*
 * A choice element whose choices and translations start empty. It adds flags for custom input,
 * multiple selection and showing NA.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models.EditorElements
{
    public class Combo : EditorElementBase, IChoiceElement
    {
        public Combo()
        {
            Choices = new SequencedChoices();
            ChoicesTranslations = new Dictionary<string, Dictionary<string, string>>();
        }

        [JsonProperty(Order = 2)]
        public bool CustomInput { get; set; }

        [JsonProperty(Order = 3)]
        public bool MultiSelect { get; set; }

        [JsonProperty(Order = 4)]
        public bool ShowNA { get; set; }

        /// <summary>
        /// The setter is private, so only this class, or Json.NET through the property attribute,
        /// can replace the collection.
        /// </summary>
        [JsonProperty(Order = 5)]
        public SequencedChoices Choices { get; private set; }

        [JsonProperty(Order = 6)]
        public Dictionary<string, Dictionary<string, string>> ChoicesTranslations { get; set; }

        /// <summary>
        /// Leaves the translations out of JSON when they are null or empty, which is their state
        /// after construction.
        /// </summary>
        public bool ShouldSerializeChoicesTranslations()
        {
            return ChoicesTranslations != null && ChoicesTranslations.Any();
        }
    }
}
