/*
 * A dynamic action that names a target id, the hide function to apply to it and the condition that
 * goes with it.
 */
using Newtonsoft.Json;
using Obberio.Models.Conditions;

namespace Obberio.Models.Dynamic
{
    public class HiddenChanger : IDynamic
    {
        [JsonProperty(Order = 1)]
        public string TargetId { get; set; }

        [JsonProperty(Order = 2)]
        public HideFunction HideFunction { get; set; }

        [JsonProperty(Order = 3)]
        public ICondition Condition { get; set; }
    }
}
