/*
 * Holds a company ID, user ID, password and proxy address as settable, unvalidated properties.
 */
using System;

namespace Peak.Tools.CloudFileStorage.Dropbox
{
    public class DropboxProxyLoginInfo
    {
        public string CompanyId { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public Uri ProxyUri { get; set; }
    }
}
