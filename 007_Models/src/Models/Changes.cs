/*
 * Models a page of the changes feed: each Result holds its sequence number, document id, deleted
 * flag, the changed revisions and, when present, the raw document JSON. LastSequence carries the
 * feed's last_seq value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DatabaseHelper.Models
{
    public class Changes
    {
        [JsonProperty("results")]
        public Result[] Results { get; set; }
        [JsonProperty("last_seq")]
        public long LastSequence { get; set; }

        public class Result
        {
            [JsonProperty("seq")]
            public long Sequence { get; set; }
            [JsonProperty("id")]
            public string Id { get; set; }
            /// <summary>
            /// Deleted is omitted from written JSON when false.
            /// </summary>
            [JsonProperty("deleted", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public bool Deleted { get; set; }
            [JsonProperty("changes")]
            public Rev[] Changes { get; set; }
            [JsonProperty("doc", NullValueHandling = NullValueHandling.Ignore)]
            public JRaw Document { get; set; }
            [JsonIgnore]
            public string DocumentAsString
            {
                // Returns null when no document is attached; the setter wraps the given text as
                // raw JSON without parsing it.
                get => Document?.ToString();
                set => Document = new JRaw(value);
            }
        }

        public class Rev
        {
            [JsonProperty("rev")]
            public string Revision { get; set; }
        }
    }
}
