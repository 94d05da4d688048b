using System.IO;
using System.Security.Cryptography;
using System.Text;
using Peak.Tools.Serialization;

namespace Obberio.Sso
{
    public partial class SsoTokenStore
    {
        public SsoTokens LoadTokens(string userId)
        {
            var tokenFile = GetTokenFilePath(userId);

            byte[] jsonProtected;
            lock (WriteLock)
            {
                if (!File.Exists(tokenFile))
                    return null;

                jsonProtected = File.ReadAllBytes(tokenFile);
            }

            try
            {
                var json = Encoding.UTF8.GetString(ProtectedData.Unprotect(jsonProtected, null, Constants.TokenFileProtectionScope));
                return PeakSerializer.Deserialize<SsoTokens>(json);
            }
            catch (CryptographicException)
            {
                ClearTokens(userId);
                return null;
            }
        }
    }
}
