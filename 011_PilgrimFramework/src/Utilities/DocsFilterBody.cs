using Newtonsoft.Json;

namespace PilgrimFramework.Utilities
{
    public class DocsFilterBody<T>
    {
        public DocsFilterBody(T documentIds)
        {
            DocumentIds = documentIds;
        }

        [JsonProperty("doc_ids")]
        public T DocumentIds { get; set; }
    }
}
