/*
 * Plain record naming a device and its type under a string id, with the time stored in
 * ProcessedAllLicencesAt; JSON keeps the declared field order.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class LicenseToBeFree
    {
        [JsonProperty(Order = 1)]
        public string Id { get; set; }

        [JsonProperty(Order = 2)]
        public string Device { get; set; }

        [JsonProperty(Order = 3)]
        public DeviceType DeviceType { get; set; }

        [JsonProperty(Order = 4)]
        public DateTimeOffset ProcessedAllLicencesAt { get; set; }
    }
}
