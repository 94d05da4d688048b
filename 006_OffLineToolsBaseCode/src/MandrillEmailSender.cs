/*
 * Sends HTML email through the Mandrill messages API. The overloads all lead to one that fills a
 * message object, serializes it with the supplied serializer, posts it synchronously and checks
 * the results. Any result whose status is not sent, queued or rejected, and whose reject reason is
 * not soft-bounce, makes the call throw with those results serialized into the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Peak.Tools.Http;
using Peak.Tools.Serialization;

namespace Peak.Tools
{
    public static class MandrillEmailSender
    {
        public static class Constants
        {
            public const string MandrillKey = "YOUR_MANDRILL_API_KEY";
            public const string MandrillSendMessageApi = "https://mandrillapp.com/api/1.0/messages/send.json";
        }

        /// <summary>
        /// Request body. The JsonProperty names give the field names written to JSON, and the
        /// constructor creates the nested message so callers can fill it directly.
        /// </summary>
        private class MandrillSendMessage
        {
            public MandrillSendMessage()
            {
                this.Message = new MandrillMessage();   
            }

            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("message")]
            public MandrillMessage Message { get; private set; }

            public class MandrillMessage
            {
                public MandrillMessage()
                {
                    this.To = new List<MandrillTo>();
                }

                [JsonProperty("html")]
                public string Html { get; set; }

                [JsonProperty("subject")]
                public string Subject { get; set; }

                [JsonProperty("from_email")]
                public string FromEmail { get; set; }

                [JsonProperty("from_name")]
                public string FromName { get; set; }

                /// <summary>
                /// Created empty by the constructor and filled by SendEmail with one entry per
                /// recipient, duplicates included.
                /// </summary>
                [JsonProperty("to")]
                public List<MandrillTo> To { get; private set; }

                [JsonProperty("preserve_recipients")]
                public bool PreserveRecipientsOption { get; set; }

                public class MandrillTo
                {
                    [JsonProperty("email")]
                    public string Email { get; set; }
                }
            }
        }
        /// <summary>
        /// Element of the response array; Status and RejectReason decide whether SendEmail throws.
        /// </summary>
        private class MandrillSendReturn
        {
            [JsonProperty("_id")]
            public string Id { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("status")]
            public string Status { get; set; }

            [JsonProperty("reject_reason")]
            public string RejectReason { get; set; }
        }

        /// <summary>
        /// Wraps the single recipient in an array and, through the next overload, uses a new
        /// PeakHttpClient.
        /// </summary>
        public static void SendEmail(ISerializer serializer, string recipient, string from, string subject, string body)
        {
            SendEmail(serializer, new[] {recipient}, from, subject, body);
        }
        public static void SendEmail(ISerializer serializer, IEnumerable<string> recipients, string from, string subject, string body)
        {
            SendEmail(new PeakHttpClient(), serializer, recipients, from, subject, body);
        }

        public static void SendEmail(PeakHttpClient httpClient, 
            ISerializer serializer, IEnumerable<string> recipients, string from, string subject, string body)
        {
            var message = new MandrillSendMessage();
            // The sender display name is fixed here, while the from address comes from the caller.
            message.Key = Constants.MandrillKey;
            message.Message.FromEmail = from;
            message.Message.FromName = "Paperless Forms";
            message.Message.Subject = subject;
            message.Message.Html = body;
            message.Message.PreserveRecipientsOption = false;
            foreach (var recipient in recipients)
            {
                message.Message.To.Add(new MandrillSendMessage.MandrillMessage.MandrillTo {Email = recipient});
            }

            var uri = new Uri(Constants.MandrillSendMessageApi);
            
            // If non complete is returned, throw exception.
            var sendStatuses = httpClient.Post<MandrillSendReturn[]>(uri, serializer.Serialize(message)).
                Where(s => s.Status != "sent" && s.Status != "rejected" && (s.RejectReason != "soft-bounce") && s.Status != "queued").
                ToArray();

            if (sendStatuses.Length > 0)
            {
                throw new Exception($"Failed to send email. See returned json : {serializer.Serialize(sendStatuses)}");
            }
        }   
    }
}
