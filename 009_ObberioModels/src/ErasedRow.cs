/*
 * Records a deleted row or row group with its Target, a reason and the deletion time, serialized
 * in the Order given.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    [method: JsonConstructor]
    public class ErasedRow()
    {
        [JsonProperty(Order = 1)]
        public Target? Target { get; set; }

        [JsonProperty(Order = 2)]
        public Data.Row? Row { get; set; }

        [JsonProperty(Order = 3)]
        public Data.RowGroup? RowGroup { get; set; }

        [JsonProperty(Order = 4)]
        public string? Reason { get; set; }

        [JsonProperty(Order = 5)]
        public DateTimeOffset DeletedDate { get; set; }
    }
}
