/*
 * Result of a single-document write: the id, the new revision, a success flag, and an error with
 * its reason.
 */
using System.ComponentModel;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DatabaseHelper.Models
{
    public class DocumentResponse
    {
        public DocumentResponse()
        {
            // Error starts as OK, so a response with no "error" field reads back as OK.
            Error = HttpStatusCode.OK;
        }

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("rev", NullValueHandling = NullValueHandling.Ignore)]
        public string Revision { get; set; }
        [JsonProperty("ok", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool OK { get; set; }
        /// <summary>
        /// Written as the enum member name. Because OK is the declared default, it is left out when
        /// serializing.
        /// </summary>
        [JsonProperty("error", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(HttpStatusCode.OK)]
        public HttpStatusCode Error { get; set; }
        [JsonProperty("reason", NullValueHandling = NullValueHandling.Ignore)]
        public string Reason { get; set; }
    }
}
