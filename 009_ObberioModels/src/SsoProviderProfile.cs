/*
 * Maps each supported SSO provider to a profile. The profile names the claim that holds the
 * subject, the claims that may hold an email and the extra discovery base addresses to try, and it
 * says whether discovery endpoints are validated and whether a web client secret is used. For
 * returns one shared instance per provider and throws for any other value; IsSupported accepts the
 * same two providers.
 */
using System;
using System.Collections.Generic;

namespace Obberio.Models
{
    public abstract class SsoProviderProfile
    {
        public abstract string SubjectClaim { get; }

        /// <summary>
        /// Neither subclass overrides this list, so both profiles share it.
        /// </summary>
        public virtual IReadOnlyList<string> EmailClaimCandidates { get; } =
            ["email", "preferred_username", "upn"];

        public abstract IReadOnlyList<string> AdditionalDiscoveryBaseAddresses(string authority);

        public virtual bool ValidateDiscoveryEndpoints => true;

        public virtual bool UsesWebClientSecret => false;

        public static SsoProviderProfile For(SsoProvider provider)
        {
            return provider switch
            {
                SsoProvider.Okta => OktaProfile,
                SsoProvider.Entra => EntraProfile,
                _ => throw new NotSupportedException("Unsupported SsoProvider")
            };
        }

        public static bool IsSupported(SsoProvider provider)
        {
            return provider is SsoProvider.Okta or SsoProvider.Entra;
        }

        private static readonly SsoProviderProfile OktaProfile = new OktaSsoProviderProfile();
        private static readonly SsoProviderProfile EntraProfile = new EntraSsoProviderProfile();
    }

    public sealed class OktaSsoProviderProfile : SsoProviderProfile
    {
        public override string SubjectClaim => "sub";

        public override IReadOnlyList<string> AdditionalDiscoveryBaseAddresses(string authority)
        {
            // An authority that is not an absolute URI yields no extra address rather than an
            // error.
            if (!Uri.TryCreate(authority, UriKind.Absolute, out var issuerUri))
            {
                return Array.Empty<string>();
            }

            return [$"{issuerUri.Scheme}://{issuerUri.Host}/oauth2"];
        }
    }

    public sealed class EntraSsoProviderProfile : SsoProviderProfile
    {
        public override string SubjectClaim => "oid";

        public override bool ValidateDiscoveryEndpoints => false;

        public override bool UsesWebClientSecret => true;

        public override IReadOnlyList<string> AdditionalDiscoveryBaseAddresses(string authority)
        {
            return Array.Empty<string>();
        }
    }
}
