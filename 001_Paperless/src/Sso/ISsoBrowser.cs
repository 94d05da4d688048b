using Duende.IdentityModel.OidcClient.Browser;

namespace Obberio.Sso
{
    public interface ISsoBrowser : IBrowser
    {
        string RedirectUri { get; }
    }
}
