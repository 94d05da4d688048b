/*
 * Holds settable company and user identifiers, a password and a proxy address, with no validation.
 */
using System;

namespace Peak.Tools.CloudFileStorage
{
    public class ProxyLoginInfo
    {
        public string CompanyId { get; set; }

        public string UserCompanyId { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public Uri ProxyUri { get; set; }
    }
}
