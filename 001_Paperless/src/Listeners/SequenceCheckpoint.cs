/*
 * Models the checkpoint document, serialized with Newtonsoft.Json under CouchDB's _id and _rev
 * names, and the response body CouchDB returns for a PUT.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Obberio.Listeners
{
    public class SequenceCheckpoint
    {
        public SequenceCheckpoint()
        {
            ProcessedSequences = new List<Range>();
        }

        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("_rev")]
        public string Revision { get; set; }

        public long Sequence { get; set; }
        public string LastModifiedBy { get; set; }
        public List<Range> ProcessedSequences { get; }

        /// <summary>
        /// Takes the End of the last range in list order, not the highest End: ranges 1–5 then 8–12
        /// give 12, and an empty list gives 0.
        /// </summary>
        [JsonIgnore]
        public long LastSequence => !ProcessedSequences.Any() ? 0 : ProcessedSequences.Last().End;

        public class Range
        {
            public long Start { get; set; }
            public long End { get; set; }
        }
    }

    public class RequestResponse
    {
        [JsonProperty("ok")]
        public bool RequestSucceeded { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("rev")]
        public string Revision { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("reason")]
        public string ErrorReason { get; set; }
    }
}
