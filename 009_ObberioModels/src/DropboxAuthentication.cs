/*
 * Settings object for Dropbox access: user credentials, app key and secret, access and refresh
 * tokens, and a flag for going through a proxy; the fixed Id stays out of JSON.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models
{
    public class DropboxAuthentication
    {
        public static readonly Guid UniqueId = new("21e52c47d3e4408288bc8b6c0d9e9d9c");

        public string Username { get; set; }
        public string Password { get; set; }
        public string AppKey { get; set; }
        public string AppSecret { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public bool NeedProxyToAccessDropbox { get; set; }

        [JsonIgnore]
        public Guid Id => UniqueId;
    }
}
