using Newtonsoft.Json;
using System;
using System.Linq;

namespace Obberio.Models.Notifications
{
    /// <summary>
    /// To send a notification to the user.
    /// </summary>
    public abstract class Notification
    {
        /// <summary>
        /// Implemented by derived classes to define the notification id.
        /// </summary>
        public abstract string UserLinkToId();

        /// <summary>
        /// Computed on every read from the derived UserLinkToId and never serialized.
        /// </summary>
        [JsonIgnore]
        public string Id
        {
            get
            {
                return UserLinkToId();
            }
        }

        /// <summary>
        /// Serialized as "Username". Orders 2–4 leave 1 for the derived model version.
        /// </summary>
        [JsonProperty("Username", Order = 2)]
        public string UserLinkId { get; set; }

        /// <summary>
        /// Indicates the current notification identifier from the user requesting this operation. 
        /// </summary>
        [JsonProperty(Order = 3)]
        public Int64 NotificationIdentifier { get; set; }

        [JsonProperty(Order = 4)]
        public string RequestBy { get; set; }

    }
}
