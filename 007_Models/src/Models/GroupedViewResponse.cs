/*
 * Rows of a grouped view result, each with a typed key and value; rows have no id or document
 * fields.
 */
using Newtonsoft.Json;

namespace DatabaseHelper.Models
{
    public class GroupedViewResponse<TKey, TValue>
    {
        [JsonProperty("rows")]
        public Row[] Rows { get; set; }

        public class Row
        {
            /// <summary>
            /// Null keys are still written.
            /// </summary>
            [JsonProperty("key", DefaultValueHandling = DefaultValueHandling.Include, NullValueHandling = NullValueHandling.Include)]
            public TKey Key { get; set; }

            [JsonProperty("value")]
            public TValue Value { get; set; }
        }
    }
}
