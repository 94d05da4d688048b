/*
 * Count of forms for one archived state; both values are always written to JSON, even false and 0.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class FormCountByIsArchived
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool IsArchived { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int FormCount { get; set; }
    }
}
