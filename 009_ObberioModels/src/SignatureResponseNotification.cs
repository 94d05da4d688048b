/*
 * Notification variant carrying a SignalR client id and an optional signature, stored under the
 * user link id with "SignatureResponse" appended.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class SignatureResponseNotification : Notifications.Notification
    {
        private int _modelVersion;

        public SignatureResponseNotification()
        {
            SignatureResponseNotificationModelVersion = 4;
        }

        [JsonProperty(Order = 1)]
        public int SignatureResponseNotificationModelVersion
        {
            get => _modelVersion;
            // Values below 3 are raised to 3; new instances start at 4, so a stored 3 is kept as
            // 3.
            set => _modelVersion = Math.Max(value, 3);
        }

        [JsonProperty(Order = 5)]
        public string? SignalRClientId { get; set; }

        [JsonProperty(Order = 6)]
        public User.SignatureModel? Signature { get; set; }

        /// <summary>
        /// Static overload that takes the user link id; the parameterless override below calls it
        /// with the base UserLinkId.
        /// </summary>
        public static string UserLinkToId(string userLinkId)
        {
            return $"{userLinkId}SignatureResponse";
        }

        public override string UserLinkToId()
        {
            return UserLinkToId(UserLinkId);
        }
    }
}
