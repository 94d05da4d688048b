/*
 * A dynamic action that names the id whose value is copied, the id it is copied to, and a
 * condition.
 */
using Newtonsoft.Json;
using Obberio.Models.Conditions;

namespace Obberio.Models.Dynamic
{
    public class ValueCopier : IDynamic
    {
        [JsonProperty(Order = 1)]
        public string CopiedTargetId { get; set; }

        [JsonProperty(Order = 2)]
        public string CopyDestinationId { get; set; }

        [JsonProperty(Order = 3)]
        public ICondition Condition { get; set; }
    }
}
