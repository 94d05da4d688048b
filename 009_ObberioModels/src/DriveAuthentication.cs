/*
 * Plain settings object holding a username, password, client id and secret, refresh token and
 * token type; its fixed Guid Id is excluded from JSON.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models
{
    public class DriveAuthentication
    {
        public static readonly Guid UniqueId = new("271a19ae15cbe007760d7d4158332696");

        public string Username { get; set; }
        public string Password { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }

        [JsonIgnore]
        public Guid Id => UniqueId;
    }
}
