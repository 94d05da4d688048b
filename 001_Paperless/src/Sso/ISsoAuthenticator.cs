using System.Threading;
using System.Threading.Tasks;
using Obberio.Models;

namespace Obberio.Sso
{
public enum SsoGateOutcome
{
    Proceed, Cancelled, Failed
}
public interface ISsoAuthenticator
{
    Task<SsoResult> AuthenticateAsync(CancellationToken cancellationToken = default, SsoConfigurations ssoConfigurations = null, bool fromLogin = false, bool allowInteractive = true);
    SsoTokens LoadTokens();
}
}
