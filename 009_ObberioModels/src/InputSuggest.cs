/*
 * Holds one suggestion text in English, French, Spanish and Portuguese plus a type, each under a
 * short JSON key such as en or fr. Any of them may be null.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    [method: JsonConstructor]
    public class InputSuggest()
    {
        [JsonProperty("en")]
        public string? English { get; set; }

        [JsonProperty("fr")]
        public string? French { get; set; }

        [JsonProperty("es")]
        public string? Spanish { get; set; }

        [JsonProperty("pt")]
        public string? Portuguese { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }
    }
}
