/*
 * A dynamic action that pairs a list target id with a form target id.
 */
using Newtonsoft.Json;

namespace Obberio.Models.Dynamic
{
    public class ValueChangerFromList : IDynamic
    {
        [JsonProperty(Order = 1)]
        public string ListTargetId { get; set; }

        [JsonProperty(Order = 2)]
        public string FormTargetId { get; set; }
    }
}
