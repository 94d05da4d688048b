using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obberio.Models.Notifications
{
    /// <summary>
    /// Per-license snapshot of a client's synchronization status.
    ///
    /// The id is the alphanumeric-stripped licenseId followed by the "SyncStatus" suffix.
    /// </summary>
    public class SyncStatusNotification : Notification
    {
        private int _modelVersion = 0;

        public SyncStatusNotification()
        {
            SyncStatusNotificationModelVersion = 1;
        }

        [JsonProperty(Order = 1)]
        public int SyncStatusNotificationModelVersion
        {
            get { return _modelVersion; }
            // Versions below 1 are raised to 1.
            set { _modelVersion = Math.Max(value, 1); }
        }

        /// <summary>
        /// License that scopes this notification. Stored both explicitly here and
        /// embedded in the Id.
        /// </summary>
        [JsonProperty(Order = 5)]
        public string LicenseId { get; set; }

        [JsonProperty(Order = 6)]
        public bool IsTransparent { get; set; }

        /// <summary>
        /// Builds the notification id: the license id stripped of all non-alphanumeric
        /// characters, followed by "SyncStatus".
        /// </summary>
        public static string LicenseIdToId(string licenseId)
        {
            // A null license gives just "SyncStatus", and "ab-12_c" gives "ab12cSyncStatus". Ids
            // that differ only in stripped characters map to the same id.
            return Regex.Replace(licenseId ?? string.Empty, @"[^a-zA-Z0-9]+", String.Empty) + "SyncStatus";
        }

        public override string UserLinkToId()
        {
            return LicenseIdToId(LicenseId);
        }
    }
}
