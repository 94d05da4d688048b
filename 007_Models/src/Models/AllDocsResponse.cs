/*
 * Target for reading an all-documents listing: totals plus one Row per key, where a row carries
 * either an id, a revision and an optional raw document, or an error string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DatabaseHelper.Models
{
    public class AllDocsResponse
    {
        [JsonProperty("total_rows")]
        public int TotalRows { get; set; }
        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("rows")]
        public Row[] Rows { get; set; }

        public class Row
        {
            /// <summary>
            /// Id, Value, Document and Error are left out of written JSON when null, so a row
            /// holding only Key and Error serializes with just those two fields.
            /// </summary>
            [JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
            public string Id { get; set; }
            [JsonProperty("key")]
            public string Key { get; set; }
            [JsonProperty("value", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
            public Revision Value { get; set; }
            [JsonProperty("doc", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
            public JRaw Document { get; set; }
            [JsonProperty("error", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
            public string Error { get; set; }
        }

        public class Revision
        {
            [JsonProperty("rev")]
            public string Rev { get; set; }
        }
    }
}
