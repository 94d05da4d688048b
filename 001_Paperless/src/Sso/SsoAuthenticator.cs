using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Duende.IdentityModel.OidcClient.Results;
using ParkFramework;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Reachable;
using Obberio.Models;
using Obberio.Properties;

namespace Obberio.Sso
{
    public class SsoAuthenticator : ISsoAuthenticator
    {
        public SsoAuthenticator(User user, ISsoTokenStore tokenStore, ISsoBrowser browser,
            ILocalParkDB localDatabase)
        {
            TokenStore = tokenStore;
            Browser = browser;
            LocalDatabase = localDatabase;
            User = user;
        }

        private ISsoTokenStore TokenStore { get; init; }
        
        private ILocalParkDB LocalDatabase { get; init; }
        
        private ISsoBrowser Browser { get; init; }
        
        private User User { get; set; }

        public async Task<SsoResult> AuthenticateAsync(CancellationToken cancellationToken = default,
            SsoConfigurations ssoConfigurations = null, bool fromLogin = false, bool allowInteractive = true)
        {
#if WINDOWS
            var availableUser = ApplicationProvider.Instance?.CurrentWorkspaceManager?.User;
#else
            User availableUser = null;
#endif

            if (!fromLogin && availableUser != null)
            {
                if (User != null && availableUser.LinkId != User.LinkId)
                {
                    return new SsoResult { IsSuccess = true, SsoEnabled = false };
                }

                User = availableUser;
            }

            if (User == null)
            {
                return new SsoResult
                {
                    IsSuccess = false,
                    ErrorMessage = Resources.SsoNoAvailableUser,
                };
            }

            if (User.IsSsoExempt || (ssoConfigurations == null &&
                                     !LocalDatabase.TryGet<SsoConfigurations>(SsoConfigurations.UniqueId, out ssoConfigurations)) ||
                !ssoConfigurations.SsoEnabled)
            {
                return new SsoResult { IsSuccess = true, SsoEnabled = false };
            }

            SsoTokens existingTokens = null;
            if (User.IsSsoLinked && TokenStore.HasValidAccessToken(User.Id, User.SsoSubjectId, out existingTokens))
                return new SsoResult { IsSuccess = true };

            if (existingTokens != null && !string.Equals(existingTokens.SubjectId, User.SsoSubjectId, StringComparison.Ordinal))
            {
                //Discard stale cached subject if changed
                TokenStore.ClearTokens(User.Id);
                existingTokens = null;
            }

            if (!string.IsNullOrEmpty(existingTokens?.RefreshToken))
            {
                var silentResult = await TryRefreshAsync(ssoConfigurations, existingTokens, cancellationToken)
                    .ConfigureAwait(false);
                if (silentResult.IsSuccess || silentResult.IsOfflineError)
                    return silentResult;
                // any other refresh failure (invalid_grant, revoked consent, ...) → interactive fallback below
            }

            if (!allowInteractive)
            {
                return new SsoResult
                {
                    IsSuccess = false,
                    ErrorMessage = Resources.SsoAuthenticationFailed,
                };
            }
            
            return await InteractiveLoginAsync(ssoConfigurations, cancellationToken).ConfigureAwait(false);
        }
        
        private async Task<SsoResult> TryRefreshAsync(SsoConfigurations ssoConfigurations,
            SsoTokens existingTokens, CancellationToken cancellationToken)
        {
            try
            {
                var authorityReachable = await Reachability.IsUriReachableAsync(
                    new Uri(ssoConfigurations.Authority), cancellationToken).ConfigureAwait(false);

                if (!authorityReachable)
                {
                    return new SsoResult
                    {
                        IsSuccess = false,
                        IsOfflineError = true,
                        ErrorMessage = Resources.SsoTokenExpiredOffline,
                    };
                }

                var oidcClient = CreateOidcClient(ssoConfigurations);

                var refreshResult = await oidcClient.RefreshTokenAsync(existingTokens.RefreshToken,
                    cancellationToken: cancellationToken).ConfigureAwait(false);

                if (refreshResult.IsError)
                {
                    Logger.Log($"SSO silent refresh refused by the identity provider: {refreshResult.Error}");
                    return new SsoResult
                    {
                        IsSuccess = false,
                        ErrorMessage = Resources.SsoAuthenticationFailed,
                    };
                }

                TokenStore.SaveTokens(User.Id, new SsoTokens
                {
                    AccessToken = refreshResult.AccessToken,
                    RefreshToken = refreshResult.RefreshToken ?? existingTokens.RefreshToken,
                    SubjectId = existingTokens.SubjectId,
                    AccessTokenExpiration = refreshResult.AccessTokenExpiration,
                });

                return new SsoResult { IsSuccess = true };
            }
            catch (Exception ex) when (ex.IsDueToOffline())
            {
                return new SsoResult
                {
                    IsSuccess = false,
                    IsOfflineError = true,
                    ErrorMessage = Resources.SsoTokenExpiredOffline,
                };
            }
            catch (Exception e)
            {
                Logger.Log("SSO silent refresh failed unexpectedly", e);
                return new SsoResult
                {
                    IsSuccess = false,
                    ErrorMessage = Resources.SsoAuthenticationFailed,
                };
            }
        }

        private async Task<SsoResult> InteractiveLoginAsync(SsoConfigurations ssoConfigurations,
            CancellationToken cancellationToken)
        {
            if (!SsoProviderProfile.IsSupported(ssoConfigurations.Provider))
            {
                return new SsoResult
                {
                    IsSuccess = false,
                    ErrorMessage = Resources.SsoProviderNotSupported,
                };
            }

            try
            {
                var oidcClient = CreateOidcClient(ssoConfigurations);

                var loginRequest = new LoginRequest
                {
                    FrontChannelExtraParameters = new Parameters(new[]
                    {
                        new KeyValuePair<string, string>("login_hint", User.Username),
                        new KeyValuePair<string, string>("prompt", "login"),
                    }),
                };

                var result = await oidcClient.LoginAsync(loginRequest, cancellationToken).ConfigureAwait(false);

                if (result.IsError)
                {
                    var isUserCancel = string.Equals(result.Error, "UserCancel", StringComparison.OrdinalIgnoreCase)
                                       && !cancellationToken.IsCancellationRequested;

                    Logger.Log($"SSO interactive login failed: {result.Error}");
                    return new SsoResult
                    {
                        IsSuccess = false,
                        IsUserCancel = isUserCancel,
                        ErrorMessage = Resources.SsoAuthenticationFailed,
                    };
                }
                
                var provider = SsoProviderProfile.For(ssoConfigurations.Provider);
                var user = result.User;
                var sub = user?.FindFirst(provider.SubjectClaim)?.Value;
                if (sub.IsNullOrEmpty())
                {
                    return new SsoResult
                    {
                        IsSuccess = false,
                        ErrorMessage = Resources.SsoIdentityExtractionFailed,
                    };
                }
                
                string email = null;

                foreach (var emailClaim in provider.EmailClaimCandidates)
                {
                    email = user?.FindFirst(emailClaim)?.Value;
                    if (!email.IsNullOrEmpty()) break;
                }

                //Existing link must match provider's subject claim
                if (User.IsSsoLinked && sub != User.SsoSubjectId)
                {
                    TokenStore.ClearTokens(User.Id);
                    return new SsoResult
                    {
                        IsSuccess = false,
                        ErrorMessage = Resources.SsoUserAlreadyLinkedToAnotherAccount,
                    };
                }
                
                if (!string.Equals(User.Username, email, StringComparison.OrdinalIgnoreCase))
                {
                    TokenStore.ClearTokens(User.Id);
                    return new SsoResult
                    {
                        IsSuccess = false,
                        ErrorMessage = Resources.SsoEmailMismatch,
                    };
                }

                var didLinkSso = false;

                if (!User.IsSsoLinked)
                {
                    var linkResult = await LinkSsoToUserAsync(result.IdentityToken, cancellationToken).ConfigureAwait(false);

                    if (linkResult == LinkSsoResult.Conflict)
                    {
                        return new SsoResult
                        {
                            IsSuccess = false,
                            ErrorMessage = Resources.SsoAccountAlreadyLinkedToAnotherUser,
                        };
                    }

                    if (linkResult != LinkSsoResult.Success)
                    {
                        return new SsoResult
                        {
                            IsSuccess = false,
                            ErrorMessage = Resources.SsoLinkFailed,
                        };
                    }

                    User.SsoSubjectId = sub;
                    didLinkSso = true;
                }

                TokenStore.SaveTokens(User.Id, new SsoTokens
                {
                    AccessToken = result.AccessToken,
                    RefreshToken = result.RefreshToken,
                    SubjectId = sub,
                    AccessTokenExpiration = result.AccessTokenExpiration,
                });

                return new SsoResult { IsSuccess = true, DidLinkSso = didLinkSso };
            }
            catch (Exception ex) when (ex.IsDueToOffline())
            {
                return new SsoResult
                {
                    IsSuccess = false,
                    IsOfflineError = true,
                    ErrorMessage = Resources.SsoTokenExpiredOffline,
                };
            }
            catch (Exception e)
            {
                Logger.Log("SSO interactive login failed unexpectedly", e);
                return new SsoResult
                {
                    IsSuccess = false,
                    ErrorMessage = Resources.SsoAuthenticationFailed,
                };
            }
        }

        private async Task<LinkSsoResult> LinkSsoToUserAsync(string idToken, CancellationToken cancellationToken)
        {
            try
            {
                var linkSsoQueryParams = Park.Serialize(new { User.Id, User.DatabaseId, idToken });
                
                await RetryUtils.RetryIfThrownAsync<Exception, string>(
                    () => PeakHttpClient.Global.PostAsync(PeakConstants.WebSiteUri.LinkSsoToUserUri, linkSsoQueryParams, cancellationToken),
                    e => e.IsDueToOffline(), 3, 1000, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e.IsOrContainsExceptionOf<HttpRequestStatusCodeException>(ex => ex.StatusCode == HttpStatusCode.Conflict))
            {
                // Another user already holds this SSO subject.
                Logger.Log(
                    "SSO link conflict — another user already linked to this SSO account", e);

                return LinkSsoResult.Conflict;
            }
            catch (Exception e)
            {
                Logger.Log("Failed to link SSO identity to user via /Sso/LinkSsoToUser", e);
                return LinkSsoResult.Failure;
            }

            return LinkSsoResult.Success;
        }

        public SsoTokens LoadTokens()
        {
            return TokenStore.LoadTokens(User.Id);
        }

        private OidcClient CreateOidcClient(SsoConfigurations configurations)
        {
            var options = new OidcClientOptions
            {
                Authority = configurations.Authority,
                ClientId = configurations.DeviceClientId,
                RedirectUri = Browser.RedirectUri,
                Scope = configurations.Scopes,
                Browser = (IBrowser)Browser,
            };

            var provider = SsoProviderProfile.For(configurations.Provider);
            options.Policy.Discovery.ValidateEndpoints = provider.ValidateDiscoveryEndpoints;

            foreach (var baseUri in provider.AdditionalDiscoveryBaseAddresses(configurations.Authority))
            {
                options.Policy.Discovery.AdditionalEndpointBaseAddresses.Add(baseUri);
            }

            options.DisablePushedAuthorization = true;

            return new OidcClient(options);
        }
        
        private enum LinkSsoResult { Success, Conflict, Failure }
    }
}
