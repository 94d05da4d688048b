/*
 * User document holding the id, revision and deletion marker, the revision history, name, company,
 * type, roles, and password-related fields such as scheme, derived key, salt and iteration count.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DatabaseHelper.Models
{
    public class DBUser
    {
        public static class Constants
        {
            /// <summary>
            /// Id prefix for user documents; this class never applies it, so Id holds whatever is
            /// assigned to it.
            /// </summary>
            public const string IdPrefix = "org.couchdb.user:";
        }

        [JsonProperty("_id")]
        public string Id { get; set; }
        [JsonProperty("_rev")]
        public string Rev { get; set; }
        [JsonProperty("_deleted")]
        public bool Deleted { get; set; }
        [JsonProperty("_revisions")]
        public Revisions Revisions { get; set; }
        [JsonProperty("name")]
        public string Username { get; set; }
        [JsonProperty("companyId")]
        public string CompanyId { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// Get-only and pre-created, so deserialization adds roles into this list rather than
        /// replacing it.
        /// </summary>
        [JsonProperty("roles")]
        public List<string> Roles { get; } = new List<string>();
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("obberioPassword")]
        public string ObberioPassword { get; set; }
        [JsonProperty("encrypted_password")]
        public string EncryptedPassword { get; set; }
        [JsonProperty("password_scheme")]
        public string PasswordScheme { get; set; }
        [JsonProperty("derived_key")]
        public string DerivedKey { get; set; }
        [JsonProperty("salt")]
        public string Salt { get; set; }
        /// <summary>
        /// No default handling is set, so an unset count is written as 0.
        /// </summary>
        [JsonProperty("iterations")]
        public int Iterations { get; set; }
    }
}
