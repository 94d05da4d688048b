/*
 * Holds an outcome, an authenticator and an error message, all set only at initialization.
 */
namespace Obberio.Sso
{
    public class SsoGateResult
    {
        public SsoGateOutcome Outcome { get; init; }

        public ISsoAuthenticator AuthenticatorForMonitor { get; init; }

        public string ErrorMessage { get; init; }
    }
}
