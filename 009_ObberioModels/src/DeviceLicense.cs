/*
 * Tracks one license type: its device cap, the set of devices holding it and a timestamp per
 * device in DevicesChanges, and trims the set down to the cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class DeviceLicense
    {
        public static readonly string IpadLicenseId = "ios_license";
        public static readonly string WindowsLicenseId = "windows_license";
        public static readonly string WebAppLicenseId = "paperlesswebapp_license";
        [JsonProperty(Order = 1)]
        public string Id { get; set; }

        [JsonProperty(Order = 2)]
        public int MaximumLicensesNumber { get; set; }

        [JsonProperty(Order = 3)]
        public DateTimeOffset MaximumLicensesNumberChangedDate { get; set; }

        [JsonProperty(Order = 4)]
        public SortedSet<string> Devices { get; } = new();

        [JsonProperty(Order = 5)]
        public SortedDictionary<string, DateTimeOffset> DevicesChanges { get; } = new();

        /// <summary>
        /// Keeps the MaximumLicensesNumber devices with the earliest DevicesChanges time and drops
        /// the rest from Devices. With a cap of 2 and times A&lt;B&lt;C, C is removed. Devices with
        /// no DevicesChanges entry are never removed, and the list is fixed by ToArray before
        /// Devices changes.
        /// </summary>
        public void RemoveLicensesOverLimit()
        {
            // Remove last used when it reaches the license number limit.
            var toDelete = DevicesChanges.Where(d => Devices.Contains(d.Key)).OrderBy(d => d.Value).Skip(MaximumLicensesNumber).Select(d => d.Key).ToArray();
            foreach (var item in toDelete)
            {
                Devices.Remove(item);
            }
        }
    }
}
