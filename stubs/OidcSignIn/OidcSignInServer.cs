// Stand-in for an OpenID Connect identity provider (not available here): discovery, keys, an authorize step that signs the hinted user in at once, code (with PKCE) and refresh token grants, user info.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace OidcSignIn
{
    public sealed class OidcSignInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly RSA signingKey = RSA.Create(2048);
        private readonly string keyId = Guid.NewGuid().ToString("N");
        private readonly ConcurrentDictionary<string, string> subjectsByEmail = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, string> redirectUrisByClient = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, Grant> codes = new ConcurrentDictionary<string, Grant>();
        private readonly ConcurrentDictionary<string, Grant> refreshTokens = new ConcurrentDictionary<string, Grant>();
        private readonly ConcurrentDictionary<string, Grant> accessTokens = new ConcurrentDictionary<string, Grant>();

        public OidcSignInServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            _ = Task.Run(ListenAsync);
        }

        public int Port { get; }

        public string Authority => $"http://127.0.0.1:{Port}";

        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);

        public void AddClient(string clientId, string redirectUri)
        {
            redirectUrisByClient[clientId] = redirectUri;
        }

        public void AddUser(string email, string subject)
        {
            subjectsByEmail[email] = subject;
        }

        /// <summary>Ends the user's sessions: their refresh tokens are no longer accepted.</summary>
        public void RevokeSessions(string email)
        {
            foreach (var token in refreshTokens.Where(t => string.Equals(t.Value.Email, email, StringComparison.OrdinalIgnoreCase)).Select(t => t.Key).ToList())
            {
                refreshTokens.TryRemove(token, out _);
            }
        }

        public void Dispose()
        {
            listener.Close();
            signingKey.Dispose();
        }

        private async Task ListenAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }

                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            try
            {
                using var reader = new StreamReader(context.Request.InputStream);
                var form = HttpUtility.ParseQueryString(await reader.ReadToEndAsync().ConfigureAwait(false));
                var query = context.Request.QueryString;
                var (status, body, location) = context.Request.Url.AbsolutePath switch
                {
                    "/.well-known/openid-configuration" => (HttpStatusCode.OK, Discovery(), null),
                    "/jwks" => (HttpStatusCode.OK, Keys(), null),
                    "/authorize" => Authorize(query),
                    "/token" => Token(form),
                    "/userinfo" => UserInfo(context.Request.Headers["Authorization"]),
                    _ => (HttpStatusCode.NotFound, null, null)
                };

                context.Response.StatusCode = (int)status;
                if (location != null)
                {
                    context.Response.RedirectLocation = location;
                }

                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body ?? string.Empty)).ConfigureAwait(false);
            }
            finally
            {
                context.Response.Close();
            }
        }

        private string Discovery()
        {
            return new JsonObject
            {
                ["issuer"] = Authority,
                ["authorization_endpoint"] = Authority + "/authorize",
                ["token_endpoint"] = Authority + "/token",
                ["userinfo_endpoint"] = Authority + "/userinfo",
                ["jwks_uri"] = Authority + "/jwks",
                ["response_types_supported"] = new JsonArray("code"),
                ["subject_types_supported"] = new JsonArray("public"),
                ["id_token_signing_alg_values_supported"] = new JsonArray("RS256"),
                ["code_challenge_methods_supported"] = new JsonArray("S256"),
                ["grant_types_supported"] = new JsonArray("authorization_code", "refresh_token"),
                ["scopes_supported"] = new JsonArray("openid", "profile", "email", "offline_access")
            }.ToJsonString();
        }

        private string Keys()
        {
            var parameters = signingKey.ExportParameters(false);
            var key = new JsonObject
            {
                ["kty"] = "RSA",
                ["use"] = "sig",
                ["alg"] = "RS256",
                ["kid"] = keyId,
                ["n"] = Base64Url(parameters.Modulus),
                ["e"] = Base64Url(parameters.Exponent)
            };
            return new JsonObject { ["keys"] = new JsonArray(key) }.ToJsonString();
        }

        private (HttpStatusCode, string, string) Authorize(System.Collections.Specialized.NameValueCollection query)
        {
            var clientId = query["client_id"];
            var redirectUri = query["redirect_uri"];
            if (clientId == null || !redirectUrisByClient.TryGetValue(clientId, out var registered) || registered != redirectUri)
            {
                return (HttpStatusCode.BadRequest, Error("invalid_client"), null);
            }

            var state = "&state=" + Uri.EscapeDataString(query["state"] ?? string.Empty);
            var email = query["login_hint"];
            if (query["response_type"] != "code" || query["code_challenge_method"] != "S256" || query["code_challenge"] == null)
            {
                return (HttpStatusCode.Redirect, null, redirectUri + "?error=invalid_request" + state);
            }

            if (email == null || !subjectsByEmail.TryGetValue(email, out var subject))
            {
                return (HttpStatusCode.Redirect, null, redirectUri + "?error=access_denied" + state);
            }

            var code = NewToken();
            codes[code] = new Grant(clientId, email, subject, query["scope"] ?? "openid", query["nonce"], query["code_challenge"], redirectUri);
            return (HttpStatusCode.Redirect, null, redirectUri + "?code=" + code + state);
        }

        private (HttpStatusCode, string, string) Token(System.Collections.Specialized.NameValueCollection form)
        {
            Grant grant;
            var isCodeGrant = form["grant_type"] == "authorization_code";
            if (isCodeGrant)
            {
                if (!codes.TryRemove(form["code"] ?? string.Empty, out grant) || grant.RedirectUri != form["redirect_uri"]
                    || grant.CodeChallenge != Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"] ?? string.Empty))))
                {
                    return (HttpStatusCode.BadRequest, Error("invalid_grant"), null);
                }
            }
            else if (form["grant_type"] == "refresh_token")
            {
                if (!refreshTokens.TryRemove(form["refresh_token"] ?? string.Empty, out grant))
                {
                    return (HttpStatusCode.BadRequest, Error("invalid_grant"), null);
                }
            }
            else
            {
                return (HttpStatusCode.BadRequest, Error("unsupported_grant_type"), null);
            }

            if (grant.ClientId != form["client_id"])
            {
                return (HttpStatusCode.BadRequest, Error("invalid_client"), null);
            }

            var accessToken = NewToken();
            accessTokens[accessToken] = grant;
            var response = new JsonObject
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = (int)AccessTokenLifetime.TotalSeconds,
                ["scope"] = grant.Scope
            };

            if (grant.Scope.Split(' ').Contains("offline_access"))
            {
                var refreshToken = NewToken();
                refreshTokens[refreshToken] = grant;
                response["refresh_token"] = refreshToken;
            }

            if (isCodeGrant)
            {
                response["id_token"] = IdentityToken(grant, accessToken);
            }

            return (HttpStatusCode.OK, response.ToJsonString(), null);
        }

        private (HttpStatusCode, string, string) UserInfo(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.Ordinal)
                || !accessTokens.TryGetValue(authorization.Substring(7), out var grant))
            {
                return (HttpStatusCode.Unauthorized, null, null);
            }

            return (HttpStatusCode.OK, new JsonObject { ["sub"] = grant.Subject, ["email"] = grant.Email }.ToJsonString(), null);
        }

        private string IdentityToken(Grant grant, string accessToken)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var header = new JsonObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = keyId };
            var claims = new JsonObject
            {
                ["iss"] = Authority,
                ["sub"] = grant.Subject,
                ["aud"] = grant.ClientId,
                ["iat"] = now,
                ["auth_time"] = now,
                ["exp"] = now + 3600,
                ["email"] = grant.Email,
                ["at_hash"] = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(accessToken))[..16])
            };

            if (grant.Nonce != null)
            {
                claims["nonce"] = grant.Nonce;
            }

            var unsigned = Base64Url(Encoding.UTF8.GetBytes(header.ToJsonString())) + "." + Base64Url(Encoding.UTF8.GetBytes(claims.ToJsonString()));
            var signature = signingKey.SignData(Encoding.ASCII.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return unsigned + "." + Base64Url(signature);
        }

        private static string Error(string error)
        {
            return new JsonObject { ["error"] = error }.ToJsonString();
        }

        private static string NewToken()
        {
            return Base64Url(RandomNumberGenerator.GetBytes(32));
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private sealed record Grant(string ClientId, string Email, string Subject, string Scope, string Nonce, string CodeChallenge, string RedirectUri);
    }
}
