/*
 * Stores SSO tokens per user id. The default validity check loads a user's tokens and accepts them
 * only when they exist, their subject matches the expected one, and the access token is not about
 * to expire.
 */
using System;

namespace Obberio.Sso
{
    public interface ISsoTokenStore
    {
        void SaveTokens(string userId, SsoTokens tokens);
        
        SsoTokens LoadTokens(string userId);
        
        void ClearTokens(string userId);

        bool HasValidAccessToken(string userId, string expectedSubjectId, out SsoTokens ssoTokens)
        {
            // ssoTokens is assigned before any check, so callers still get the loaded tokens when
            // the method returns false.
            ssoTokens = LoadTokens(userId);
            if (ssoTokens == null)
                return false;

            if (ssoTokens.SubjectId != expectedSubjectId)
                return false;
            
            // The ten-second buffer moves expiry forward, so a token with five seconds left
            // already counts as invalid.
            return DateTimeOffset.UtcNow < ssoTokens.AccessTokenExpiration - Constants.AccessTokenExpiryBuffer;
        }

        private static class Constants
        {
            public static readonly TimeSpan AccessTokenExpiryBuffer = TimeSpan.FromSeconds(10);
        }
    }
}
