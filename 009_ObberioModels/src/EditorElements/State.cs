/*
 * A choice element whose choices and per-choice translations start empty. The translations are
 * left out of JSON when they are null or empty.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
    public class State : EditorElementBase
    {
        public State()
        {
            Choices = new SequencedChoices();
            ChoicesTranslations = new Dictionary<string, Dictionary<string, string>>();
        }

        [JsonProperty(Order = 2)]
        public SequencedChoices Choices { get; set; }

        [JsonProperty(Order = 3)]
        public Dictionary<string, Dictionary<string, string>> ChoicesTranslations { get; set; }

        public bool ShouldSerializeChoicesTranslations()
        {
            return ChoicesTranslations != null && ChoicesTranslations.Any();
        }

        /// <summary>
        /// This returns false here. It is virtual, so a subclass can override it.
        /// </summary>
        [JsonIgnore]
        public virtual bool ShouldValidateMissingTranslation => false;
    }
}
