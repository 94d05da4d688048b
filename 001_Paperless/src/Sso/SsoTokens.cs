using System;

namespace Obberio.Sso
{
    public class SsoTokens
    {
        public string AccessToken { get; set; }
        
        public string RefreshToken { get; set; }
        
        public string SubjectId { get; set; }
        
        /// <summary>
        /// HasValidAccessToken checks this against UtcNow with a 10-second buffer.
        /// </summary>
        public DateTimeOffset AccessTokenExpiration { get; set; }
    }
}
