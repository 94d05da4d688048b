/*
 * Holds the missing revisions listed under "missing" in a revisions-diff reply.
 */
using Newtonsoft.Json;

namespace DatabaseHelper.Models
{
    public class RevsDiffResponse
    {
        public class Missing
        {
            [JsonProperty("missing")]
            public string[] Missings { get; set; }
        }
    }
}
