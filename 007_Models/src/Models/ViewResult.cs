/*
 * Untyped view result whose row values are plain strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DatabaseHelper.Models
{
    public class ViewResult
    {
        /// <summary>
        /// TotalRows and Offset are written even at 0, and row Id and Key are written even when
        /// null.
        /// </summary>
        [JsonProperty("total_rows", DefaultValueHandling = DefaultValueHandling.Include)]
        public int TotalRows { get; set; }
        [JsonProperty("offset", DefaultValueHandling = DefaultValueHandling.Include)]
        public int Offset { get; set; }
        [JsonProperty("rows")]
        public Row[] Rows { get; set; }

        public class Row
        {
            [JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Include)]
            public string Id { get; set; }
            [JsonProperty("key", DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Include)]
            public string Key { get; set; }
            [JsonProperty("value")]
            public string Value { get; set; }
            /// <summary>
            /// Document is excluded from JSON entirely, so only code sets it after reading.
            /// </summary>
            [JsonIgnore]
            public string Document { get; set; }
        }
    }
}
