/*
 * Persists each user's SSO tokens as JSON in a file named after the user id. The file is encrypted
 * with DPAPI for the current Windows account. Clearing deletes that file and does nothing if it is
 * absent.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Peak.Tools.Serialization;
using Obberio.Models;

namespace Obberio.Sso
{
    public partial class SsoTokenStore : ISsoTokenStore
    {
        private static class Constants
        {
            public const DataProtectionScope TokenFileProtectionScope = DataProtectionScope.CurrentUser;
        }

        /// <summary>
        /// Static, so saves and deletes from every instance share a single lock.
        /// </summary>
        private static object WriteLock { get; } = new ();
        
        private string GetTokenFilePath(string userId)
        {
            return Path.Combine(FolderConstants.SsoTokens, $"{userId}.dat");
        }

        public void ClearTokens(string userId)
        {
            var tokenFile = GetTokenFilePath(userId);

            lock (WriteLock)
            {
                if (!File.Exists(tokenFile))
                    return;

                File.Delete(tokenFile);
            }
        }

        public void SaveTokens(string userId, SsoTokens tokens)
        {
            var json = PeakSerializer.Serialize(tokens);
            // No extra entropy is supplied, so any process running as the same Windows user can
            // decrypt the file.
            var jsonProtected = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, Constants.TokenFileProtectionScope);

            Directory.CreateDirectory(FolderConstants.SsoTokens);

            var tokenFile = GetTokenFilePath(userId);
            var tmpFile = $"{tokenFile}.tmp";
            
            lock (WriteLock)
            {
                // Writing to a temporary file first means a failed write leaves the previous token
                // file untouched.
                File.WriteAllBytes(tmpFile, jsonProtected);
                File.Move(tmpFile, tokenFile, overwrite: true);
            }
        }
    }
}
