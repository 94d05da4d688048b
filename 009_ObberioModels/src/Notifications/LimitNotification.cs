/*
 * Serializable record of a notification about a form cell: recipient, sender, send date, form
 * name, cell caption, value and target, message, and processed time.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models.Notifications
{
    public class LimitNotification
    {
        private int _modelVersion = 0;

        public LimitNotification()
        {
            LimitNotificationModelVersion = 2;
        }

        [JsonProperty(Order = 1)]
        public int LimitNotificationModelVersion
        {
            get { return _modelVersion; }
            // Clamps the version to at least 2, so an assigned or stored value of 0 or 1 reads
            // back as 2 while 3 stays 3.
            set { _modelVersion = Math.Max(value, 2); }
        }

        [JsonProperty(Order = 2)]
        public Guid Id { get; set; }

        /// <summary>
        /// Serialized under the key "Username" (and the next property under "SendByUsername"), so
        /// renaming either property leaves the JSON keys unchanged.
        /// </summary>
        [JsonProperty("Username", Order = 3)]
        public string LinkId { get; set; }

        [JsonProperty("SendByUsername", Order = 4)]
        public string SendByUserLinkId { get; set; }

        [JsonProperty(Order = 5)]
        public string SendByFullName { get; set; }

        [JsonProperty(Order = 6)]
        public DateTimeOffset SendDate { get; set; }

        [JsonProperty(Order = 7)]
        public string FormName { get; set; }

        [JsonProperty(Order = 8)]
        public string CellCaption { get; set; }

        [JsonProperty(Order = 9)]
        public string CellValue { get; set; }

        [JsonProperty(Order = 10)]
        public Target Cell { get; set; }

        [JsonProperty(Order = 11)]
        public string Message { get; set; }

        [JsonProperty(Order = 12)]
        public DateTimeOffset ProcessedAt { get; set; }
    }
}
