/*
 * Notification variant carrying a SignalR client id, stored under an id made by appending
 * "Signature" to the user link id, so "u1" gives "u1Signature".
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class SignatureNotification : Notifications.Notification
    {
        private int _modelVersion;

        public SignatureNotification()
        {
            SignatureNotificationModelVersion = 3;
        }

        [JsonProperty(Order = 1)]
        public int SignatureNotificationModelVersion
        {
            get => _modelVersion;
            // Any version below 3 reads back as 3, the value the constructor sets.
            set => _modelVersion = Math.Max(value, 3);
        }

        [JsonProperty(Order = 5)]
        public string? SignalRClientId { get; set; }

        public static string UserLinkIdToId(string userLinkId)
        {
            return $"{userLinkId}Signature";
        }

        public override string UserLinkToId()
        {
            return UserLinkIdToId(UserLinkId);
        }
    }
}
