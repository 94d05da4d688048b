/*
 * Records a no-production entry: its id, the link id and full name of the user, the date to
 * display and the reason given, serialized in that order.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models.Document
{
    public class NoProduction
    {
        [JsonProperty(Order = 1)]
        public Guid Id { get; set; }

        [JsonProperty(Order = 2)]
        public string UserLinkId { get; set; }

        [JsonProperty(Order = 3)]
        public string UserFullName { get; set; }

        [JsonProperty(Order = 4)]
        public DateTimeOffset DisplayDate { get; set; }

        [JsonProperty(Order = 5)]
        public string Reason { get; set; }
    }
}
