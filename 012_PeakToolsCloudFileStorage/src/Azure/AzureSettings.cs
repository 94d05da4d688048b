/*
 * Groups the settings supplied for Azure storage: two URIs, proxy login info and a string
 * predicate.
 */
using System;

namespace Peak.Tools.CloudFileStorage.Azure
{
    public class AzureSettings
    {
        public Uri ContainerUri { get; set; }
        public Uri BlobSasUri { get; set; }
        public ProxyLoginInfo ProxyLoginInfo { get; set; }
        public Predicate<string> IsDefaultVideosFolder { get; set; }
    }
}
