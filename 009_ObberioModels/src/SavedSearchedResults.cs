/*
 * Container for the Result type, one entry of a saved result set. Its id setter normalizes any
 * string that parses as a Guid and keeps other strings as given. IsValid starts as true both in
 * code and as the declared JSON default.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models
{
    public class SavedSearchedResults
    {
        public class Result
        {
            private string? _id;

            public Result()
            {
                IsValid = true;
            }

            [JsonProperty(Order = 1)]
            public string ResultId
            {
                get { return _id; }
                set
                {
                    // Guid.TryParse fails on null or on non-Guid text, so those values are stored
                    // unchanged; a Guid string is replaced by guid.Normalize().
                    if (Guid.TryParse(value, out var guid))
                    {
                        _id = guid.Normalize();
                    }
                    else
                    {
                        _id = value;
                    }
                }
            }

            /// <summary>
            /// Matches the constructor value, so serializer settings that honour DefaultValue treat
            /// true as the default.
            /// </summary>
            [DefaultValue(true)]
            [JsonProperty(Order = 2)]
            public bool IsValid { get; set; }

            [JsonProperty(Order = 3)]
            public bool IsLate { get; set; }

            [JsonProperty(Order = 4)]
            public bool InProgress { get; set; }

            [JsonProperty(Order = 5)]
            public string? CompanyId { get; set; }

            /// <summary>
            /// Nullable, so a result can hold neither true nor false.
            /// </summary>
            [JsonProperty(Order = 6)]
            public bool? IsSatisfactory { get; set; }

            [JsonProperty(Order = 7)]
            public bool IsInNoProduction { get; set; }

            [JsonProperty(Order = 8)]
            public bool IsSoftDelete { get; set; }

            [JsonProperty(Order = 9)]
            public string FormName { get; set; }

            [JsonProperty(Order = 10)]
            public DateTime FormDate { get; set; }

            [JsonProperty(Order = 11)]
            public bool FormDateHasTime { get; set; }

            [JsonProperty(Order = 12)]
            public string SpecificComment { get; set; }
        }
    }
}
