/*
 * Holds a storage container's name and URI for serialization, under a fixed string key that is
 * never written to JSON.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    [method: JsonConstructor]
    public class AzureAuthentication()
    {
        public static readonly string UniqueId = "azure_authentication";

        public string? ContainerName { get; set; }

        public string? ContainerUri { get; set; }

        [JsonIgnore]
        public string Id => UniqueId;
    }
}
