/*
 * Record with one fixed id "sso_web_secret" that holds a secret string and the time it was last
 * updated; the id is not serialized.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class SsoWebSecret
    {
        public static readonly string UniqueId = "sso_web_secret";

        public SsoWebSecret()
        {
        }

        [JsonProperty(Order = 1)]
        public string Secret { get; set; }

        [JsonProperty(Order = 2)]
        public DateTimeOffset UpdatedDate { get; set; }

        [JsonIgnore]
        public string Id => UniqueId;
    }
}
