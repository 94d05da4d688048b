/*
 * A signature element that holds only its signature type.
 */
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
    public class Signature : EditorElementBase
    {
        [JsonProperty(Order = 2)]
        public SignatureType Type { get; set; }
    }
}
