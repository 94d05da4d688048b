/*
 * An action run when editing ends that links a source id to a target id and carries the question
 * to display and a caption.
 */
using Newtonsoft.Json;

namespace Obberio.Models.Dynamic
{
    public class AiResponseInvalidator : IDynamic
    {
        [JsonProperty(Order = 1)]
        public string SourceId { get; set; }

        [JsonProperty(Order = 2)]
        public string TargetId { get; set; }

        [JsonProperty(Order = 3)]
        public string DisplayQuestion { get; set; }

        [JsonProperty(Order = 4)]
        public string Caption { get; set; }
    }
}
