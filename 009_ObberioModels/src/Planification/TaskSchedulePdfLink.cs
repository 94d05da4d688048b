/*
 * Holds one PDF link of a task schedule, serialized in a fixed order; the link history id is
 * written only when it is set.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models.Planification
{
    public class TaskSchedulePdfLink
    {
        [JsonProperty(Order = 1)]
        public string Path { get; set; }

        [JsonProperty(Order = 2)]
        public string Name { get; set; }

        [JsonProperty(Order = 3)]
        public bool IsPdfByRef { get; set; }

        [JsonProperty(Order = 4)]
        public bool RequestSignatureOnChange { get; set; }



        /// <summary>
        /// Filled in by TaskSchedule.RestoreLinkHistoryIdsFrom and ignored when links are compared.
        /// </summary>
        [JsonProperty(Order = 5)]
        public Guid? LinkHistoryId { get; set; }

        public bool ShouldSerializeLinkHistoryId()
        {
            return LinkHistoryId.HasValue;
        }
    }
}
