/*
 * Notification variant that carries a form model's id, company, name and version, and is stored
 * under an id made by appending "Display" to the user link id, so "u1" gives "u1Display". New
 * instances start at model version 3.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class DisplayNotification : Notifications.Notification
    {
        private int _modelVersion;

        public DisplayNotification()
        {
            DisplayNotificationModelVersion = 3;
        }

        [JsonProperty(Order = 1)]
        public int DisplayNotificationModelVersion
        {
            get => _modelVersion;
            // Clamps upward: a deserialized 0 or 1 becomes 2, while 2 or more is kept as given.
            set => _modelVersion = Math.Max(value, 2);
        }

        [JsonProperty(Order = 5)]
        public string? FormModelId { get; set; }

        [JsonProperty(Order = 6)]
        public string? FormModelCompanyId { get; set; }

        [JsonProperty(Order = 7)]
        public string? FormModelName { get; set; }

        [JsonProperty(Order = 8)]
        public int FormModelVersion { get; set; }

        public static string UserLinkIdToId(string userLinkId)
        {
            return $"{userLinkId}Display";
        }

        public override string UserLinkToId()
        {
            return UserLinkIdToId(UserLinkId);
        }
    }
}
