/*
 * Per-company checkpoint record whose document id is derived from the company id, so each company
 * maps to one id.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class LocalCheckpointByCompany
    {
        public LocalCheckpointByCompany(string companyId)
        {
            CompanyId = companyId;
        }

        [JsonIgnore]
        public string Id => GetDocId(CompanyId);

        public string CompanyId { get; }
        public string Infrastructure { get; set; }
        public string SavedByUser { get; set; }

        public string AdditionalDetail { get; set; }

        public DateTimeOffset CheckpointResetDate { get; set; }

        /// <summary>
        /// Example: "c42" gives "c42_localcheckpoint"; Id calls this on each read, so the id is
        /// computed, not stored.
        /// </summary>
        public static string GetDocId(string companyId)
        {
            return $"{companyId}_localcheckpoint";
        }
    }
}
