/*
 * Describes a date-range suggestion under short JSON keys: display labels in four languages, a
 * Type naming the period, an Add offset counted in periods and an optional Exact value.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models.Criteria
{
    public class DateSuggest
    {
        [JsonProperty("en", Order = 1)]
        public string English { get; set; }
        [JsonProperty("fr", Order = 2)]
        public string French { get; set; }
        [JsonProperty("es", Order = 3)]
        public string Spanish { get; set; }
        [JsonProperty("type", Order = 4)]
        public string Type { get; set; }
        /// <summary>
        /// Number of periods away from the current one; it is used only when Exact is empty.
        /// </summary>
        [JsonProperty("add", Order = 5)]
        public int Add { get; set; }
        [JsonProperty("exactValue", Order = 6)]
        public string Exact { get; set; }
        [JsonProperty("pt", Order = 7)]
        public string Portuguese { get; set; }
    }

    public class DateSuggestType
    {
        public const string Day = "day";
        public const string Week = "week";
        public const string Month = "month";
        public const string Year = "year";
        public const string MonthYear = "month-year";
    }
}
