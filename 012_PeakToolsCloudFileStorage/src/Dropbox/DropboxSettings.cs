/*
 * Holds Dropbox settings: app credentials, tokens, a proxy switch with login details, and a
 * caller-supplied string test.
 */
using System;

namespace Peak.Tools.CloudFileStorage.Dropbox
{
    public class DropboxSettings
    {
        public string AppKey { get; set; }

        public string AppSecret { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public bool NeedProxyToAccessDropbox { get; set; }

        public ProxyLoginInfo ProxyLoginInfo { get; set; }

        /// <summary>
        /// Stays null unless a caller assigns it.
        /// </summary>
        public Predicate<string> IsDefaultVideosFolder { get; set; }
    }
}
