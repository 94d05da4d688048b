/*
 * Security object with an admin group and a member group, each listing user names and roles.
 */
using Newtonsoft.Json;

namespace DatabaseHelper.Models
{
    public class DBSecurity
    {
        /// <summary>
        /// Get-only but pre-created, so Json.NET fills the existing Group when reading.
        /// </summary>
        [JsonProperty("admins")]
        public Group Admins { get; } = new Group();
        [JsonProperty("members")]
        public Group Members { get; } = new Group();

        public class Group
        {
            [JsonProperty("names")]
            public string[] Names { get; set; }
            [JsonProperty("roles")]
            public string[] Roles { get; set; }
        }
    }
}
