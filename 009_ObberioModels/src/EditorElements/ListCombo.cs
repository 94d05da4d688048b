/*
 * A list-backed element that names the list and the ids of its key and display columns, with a
 * row-dependency flag. IsUpdatedByCopy stays out of JSON.
 */
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
    public class ListCombo : EditorElementBase
    {
        [JsonProperty(Order = 2)]
        public string ListId { get; set; }

        [JsonProperty(Order = 3)]
        public string ListKeyId { get; set; }

        [JsonProperty(Order = 4)]
        public string ListDisplayId { get; set; }

        [JsonProperty(Order = 5)]
        public bool IsRowDependent { get; set; }

        [JsonIgnore]
        public bool IsUpdatedByCopy { get; set; }
    }
}
