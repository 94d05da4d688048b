/*
 * Serializable record with an Id, a company id and a string-to-string map of list ids, starting at
 * model version 1 with an empty map.
 */
using Newtonsoft.Json;
using Obberio.Models.Document;
using System.Collections.Generic;

namespace Obberio.Models
{
    public class GroupedList
    {
        public GroupedList()
        {
            GroupedListModelVersion = 1;
            ListIds = new Dictionary<string, string>();
        }

        [JsonProperty(Order = 1)]
        public int GroupedListModelVersion { get; set; }

        [JsonProperty(Order = 2)]
        public string Id { get; set; }

        [JsonProperty(Order = 3)]
        public string CompanyId { get; set; }

        [JsonProperty(Order = 4)]
        public Dictionary<string, string> ListIds { get; }
    }
}
