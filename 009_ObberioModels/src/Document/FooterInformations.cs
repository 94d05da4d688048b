/*
 * Holds the left, middle and right footer texts, which are written to JSON in that order.
 */
using Newtonsoft.Json;

namespace Obberio.Models.Document
{
    public class FooterInformations
    {
        [JsonProperty(Order = 1)]
        public string LeftText { get; set; }
        
        [JsonProperty(Order = 2)]
        public string MiddleText { get; set; }

        [JsonProperty(Order = 3)]
        public string RightText { get; set; }
    }
}
