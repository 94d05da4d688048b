/*
 * Stores a search shared with a recipient. It holds the filter, who shared it and where it was
 * sent, what the recipient may see or open, and when it was shared and expires. The constructor
 * sets model version 4 and empty collections, and the ShouldSerialize methods leave those
 * collections out of JSON when empty. IsExpired compares against the current time and falls back
 * to a fixed period after SharedDate when no expiry is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Obberio.Models.Criteria
{
    public class SharedCriterias
    {
        public SharedCriterias()
        {
            SharedCriteriasModelVersion = 4;
            DisplayedCriterias = new SequencedList<DisplayedCriteria>();
            RecipientsBySharedDate = new Dictionary<string, DateTimeOffset>();
        }
        int _modelVersion;
        [JsonProperty(Order = 1)]
        public int SharedCriteriasModelVersion
        {
            get
            {
                return _modelVersion;
            }
            // Values below 2 are raised to 2; the constructor's 4 stands unless JSON supplies
            // another version.
            set
            {
                _modelVersion = Math.Max(value, 2);
            }
        }
        [JsonProperty(Order = 2)]
        public string Id { get; set; }
        [JsonProperty(Order = 3)]
        public string UserLinkId { get; set; }
        [JsonProperty(Order = 4)]
        public string UserFullName { get; set; }
        [JsonProperty(Order = 5)]
        public string CompanyId { get; set; }
        [JsonProperty(Order = 6)]
        public DateTimeOffset SharedDate { get; set; }
        [JsonProperty(Order = 7)]
        public DateTimeOffset ExpiryDate { get; set; }
        [JsonProperty(Order = 8)]
        public Criterias Criterias { get; set; }
        /// <summary>
        /// Has no setter, so the list created in the constructor is the instance kept for the
        /// object's life.
        /// </summary>
        [JsonProperty(Order = 9)]
        public SequencedList<DisplayedCriteria> DisplayedCriterias { get; }
        public bool ShouldSerializeDisplayedCriterias()
            => DisplayedCriterias != null && DisplayedCriterias.Count > 0;
        [JsonProperty(Order = 10)]
        public Dictionary<string, DateTimeOffset> RecipientsBySharedDate { get; set; }
        public bool ShouldSerializeRecipientsBySharedDate()
            => RecipientsBySharedDate != null && RecipientsBySharedDate.Count > 0;
        [JsonProperty(Order = 11)]
        public string Email { get; set; }
        [JsonProperty(Order = 12)]
        public string Comment { get; set; }
        [JsonProperty(Order = 13)]
        public bool CanSeeLinkedDocuments { get; set; }
        [JsonProperty(Order = 14)]
        public bool CanOpenLinkedDocuments { get; set; }
        [JsonProperty(Order = 15)]
        public bool CanSeeSavedResults { get; set; }
        [JsonProperty(Order = 16)]
        public bool CanOpenSavedResults { get; set; }
        [JsonProperty(Order = 17)]
        public bool CanSeeActionDetails { get; set; }
        [JsonProperty(Order = 18)]
        public string Language { get; set; }
        [JsonProperty(Order = 19)]
        public string FormLanguage { get; set; }

        [JsonIgnore]
        public bool IsExpired
        {
            get
            {
                // An unset ExpiryDate equals DateTimeOffset.MinValue, and then the share lasts
                // DefaultValidPeriod days from SharedDate, so one shared 22 days ago is expired.
                if (ExpiryDate == DateTimeOffset.MinValue)
                {
                    return SharedDate.AddDays(Constants.DefaultValidPeriod) < DateTimeOffset.Now;
                }
                // DateTimeOffset comparisons use the UTC instant, so differing offsets do not skew
                // the result.
                return ExpiryDate < DateTimeOffset.Now;
            }
        }

        public static class Constants
        {
            /// <summary>
            /// Counted in days, as it is passed to AddDays.
            /// </summary>
            public const int DefaultValidPeriod = 21;
        }
    }
}
