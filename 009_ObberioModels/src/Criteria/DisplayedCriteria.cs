/*
 * Holds a criterion's type, its display text and optional extra data for Json.NET, which writes
 * them in a fixed order and writes the type as its enum name rather than a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obberio.Models.Criteria
{
    public class DisplayedCriteria
    {
        public DisplayedCriteria()
        {
        }

        public DisplayedCriteria(CriteriaType type, string display)
        {
            Type = type;
            Display = display;
        }

        public DisplayedCriteria(CriteriaType type, string display, string additionalData) : this(type, display)
        {
            // The two-argument constructor has already set Type and Display when this runs.
            AdditionnalData = additionalData;
        }

        [JsonProperty(Order = 1)]
        [JsonConverter(typeof(StringEnumConverter))]
        public CriteriaType Type { get; set; }

        [JsonProperty(Order = 2)]
        public string Display { get; set; }

        [JsonProperty(Order = 3)]
        public string AdditionnalData { get; set; }
    }
}
