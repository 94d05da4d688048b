/*
 * An image element with a photo-only flag and a media type.
 */
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models.EditorElements
{
    public class Image : EditorElementBase
    {
        [JsonProperty(Order = 2)]
        public bool PhotoOnly { get; set; }
        
        [JsonProperty(Order = 3)]
        public MediaType MediaType { get; set; }
    }
}
