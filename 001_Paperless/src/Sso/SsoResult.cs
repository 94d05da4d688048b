namespace Obberio.Sso
{
    public class SsoResult
    {
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Defaults to true, so SSO is only reported disabled when this is set to false explicitly.
        /// </summary>
        public bool SsoEnabled { get; set; } = true;
        
        public string ErrorMessage { get; set; }

        public bool IsOfflineError { get; set; }

        public bool IsUserCancel { get; set; }
        
        /// <summary>
        /// True when this authentication newly linked the SSO subject to the
        /// user (first SSO login for this user) and pushed the link to
        /// the server.
        /// </summary>
        public bool DidLinkSso { get; set; }
    }
}
