/*
 * Holds the database summary read from JSON: the name, the update sequence, the live and deleted
 * document counts, and the instance start time, each bound to its wire name.
 */
using Newtonsoft.Json;

namespace DatabaseHelper
{
    public class HttpDatabaseInformation
    {
        [JsonProperty("db_name")]
        public string DatabaseName { get; set; }
        [JsonProperty("update_seq")]
        public long LastSequence { get; set; }
        [JsonProperty("doc_count")]
        public int DocumentCount { get; set; }
        [JsonProperty("doc_del_count")]
        public int DeletedDocumentCount { get; set; }
        [JsonProperty("instance_start_time")]
        public double LastUpdatedTimeStamp { get; set; }
    }
}
