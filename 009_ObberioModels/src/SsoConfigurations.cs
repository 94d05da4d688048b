/*
 * Settings record with one fixed id "sso_configurations" that holds an enable flag, a provider, an
 * authority, three client ids and a scopes string, in declared JSON order.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class SsoConfigurations
    {
        public static readonly string UniqueId = "sso_configurations";
        /// <summary>
        /// Default scope names kept apart from the Scopes property; this class does not combine
        /// them.
        /// </summary>
        public static readonly string[] DefaultScopes =
            ["openid", "profile", "email", "offline_access"];

        public SsoConfigurations()
        {
        }

        [JsonProperty(Order = 1)]
        public bool SsoEnabled { get; set; }

        [JsonProperty(Order = 2)]
        public SsoProvider Provider { get; set; }

        [JsonProperty(Order = 3)]
        public string Authority { get; set; }

        [JsonProperty(Order = 4)]
        public string DeviceClientId { get; set; }

        [JsonProperty(Order = 5)]
        public string WebClientId { get; set; }

        [JsonProperty(Order = 6)]
        public string WebAppClientId { get; set; }

        [JsonProperty(Order = 7)]
        public string Scopes { get; set; }

        [JsonIgnore]
        public string Id => UniqueId;
    }
}
