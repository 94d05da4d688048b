/*
 * Holds image ids under a fixed string key. Newtonsoft fills the get-only list in place when
 * reading.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    [method: JsonConstructor]
    public class ImageIdsToTransferToAzure()
    {
        public static readonly string UniqueId = "image_ids_to_transfer_to_azure";

        [JsonIgnore]
        public string Id => UniqueId;

        public List<string> ImageIds { get; } = [];
    }
}
