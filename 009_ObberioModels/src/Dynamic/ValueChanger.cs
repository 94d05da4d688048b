/*
 * A dynamic action that describes the value for a target id through an output string, an
 * OutputFrom reference, an output function and a condition.
 */
using Newtonsoft.Json;
using Obberio.Models.Conditions;

namespace Obberio.Models.Dynamic
{
    public class ValueChanger : IDynamic
    {
        [JsonProperty(Order = 1)]
        public string TargetId { get; set; }

        [JsonProperty(Order = 2)]
        public string Output { get; set; }

        [JsonProperty(Order = 3)]
        public string OutputFrom { get; set; }

        [JsonProperty(Order = 4)]
        public OutputFunction OutputFunction { get; set; }

        [JsonProperty(Order = 5)]
        public ICondition Condition { get; set; }
    }
}
