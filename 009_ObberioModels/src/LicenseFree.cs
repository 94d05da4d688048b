/*
 * Record with one fixed id that holds a string-to-string map of devices; the id comes from a
 * constant Guid and is never written to JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class LicenseFree
    {
        public static readonly Guid UniqueId = new Guid("2b60c959-3236-4fd7-aa9c-cf66b6d03621");

        public LicenseFree()
        {
            Devices = new Dictionary<string, string>();
        }

        [JsonIgnore]
        public Guid Id => UniqueId;

        [JsonProperty(Order = 1)]
        public Dictionary<string, string> Devices { get; private set; }
    }
}
