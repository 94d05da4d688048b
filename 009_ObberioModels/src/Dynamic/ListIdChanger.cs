/*
 * A dynamic action that pairs a target id with a list prefix.
 */
using Newtonsoft.Json;

namespace Obberio.Models.Dynamic
{
    public class ListIdChanger : IDynamic
    {
        [JsonProperty(Order = 1)]
        public string TargetId { get; set; }

        [JsonProperty(Order = 2)]
        public string ListPrefix { get; set; }
    }
}
