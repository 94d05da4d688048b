/*
 * Serializable list of string dictionaries with optional per-key translations and an error flag,
 * carrying a model version that never drops below 2.
 */
using Newtonsoft.Json;
using Obberio.Models.Document;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models
{
    public class EqualizedList
    {
        private int _modelVersion;
        [JsonProperty(Order = 1)]
        public int EqualizedListModelVersion
        {
            get
            {
                return _modelVersion;
            }
            // Clamps upward, so a stored version of 0 or 1 reads back as 2, while 3 stays 3.
            set
            {
                _modelVersion = Math.Max(value, 2);
            }
        }

        [JsonProperty(Order = 2)]
        public string Id { get; set; }

        [JsonProperty(Order = 3)]
        public SequencedList<Dictionary<string, string>> Content { get; private set; }

        /// <summary>
        /// Omitted from JSON when null or empty; the constructor starts it empty, so it appears
        /// only after entries are added.
        /// </summary>
        public bool ShouldSerializeTranslations() => Translations != null && Translations.Any();
        [JsonProperty(Order = 4)]
        public Dictionary<string, Dictionary<string, string>> Translations { get; set; }

        [JsonProperty(Order = 5)]
        public bool HasError { get; set; }

        public EqualizedList()
        {
            Content = new SequencedList<Dictionary<string, string>>();
            EqualizedListModelVersion = 2;
            Translations = new Dictionary<string, Dictionary<string, string>>();
        }
    }
}
