/*
 * View query result with a typed value per row; each row also has an id, a key and, when present,
 * the raw document JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DatabaseHelper.Models
{
    public class ViewResponse<T>
    {
        /// <summary>
        /// TotalRows and Offset are always written, even at 0.
        /// </summary>
        [JsonProperty("total_rows", DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Include)]
        public int TotalRows { get; set; }
        [JsonProperty("offset", DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Include)]
        public int Offset { get; set; }
        [JsonProperty("rows")]
        public Row[] Rows { get; set; }

        public class Row
        {
            /// <summary>
            /// Id and Key are written even when null.
            /// </summary>
            [JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Include)]
            public string Id { get; set; }
            [JsonProperty("key", DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Include)]
            public string Key { get; set; }
            [JsonProperty("value")]
            public T Value { get; set; }
            /// <summary>
            /// Document is left out when null and kept as raw JSON text when present.
            /// </summary>
            [JsonProperty("doc", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
            public JRaw Document { get; set; }
        }
    }
}
