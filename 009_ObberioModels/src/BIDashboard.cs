/*
 * Serializable dashboard entry holding a name and URL, written to JSON in the order Id, Name, Url.
 */
namespace Obberio.Models
{
    public class BIDashboard
    {
        public BIDashboard(string name, string url)
        {
            // Each new instance gets a fresh GUID string.
            Id = System.Guid.NewGuid().ToString();
            Name = name;
            Url = url;
        }

        [Newtonsoft.Json.JsonProperty(Order = 1)]
        public string Id { get; set; }
        [Newtonsoft.Json.JsonProperty(Order = 2)]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty(Order = 3)]
        public string Url { get; set; }
    }
}
