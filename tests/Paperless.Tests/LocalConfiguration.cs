using ParkFramework;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obberio.Tests
{
    /// <summary>
    /// The program's Release configuration with the web site (US and CA) and the cloud CouchDB pointed at servers on 127.0.0.1.
    /// </summary>
    internal sealed class LocalConfiguration : PeakConstants.Release, PeakConstants.IConfiguration
    {
        private readonly Uri usWebSite;
        private readonly Uri caWebSite;
        private readonly Uri couchDb;

        public LocalConfiguration(Uri usWebSite, Uri caWebSite = null, Uri couchDb = null)
        {
            this.usWebSite = usWebSite;
            this.caWebSite = caWebSite ?? usWebSite;
            this.couchDb = couchDb;
        }

        public override int CloudDataPort => couchDb?.Port ?? base.CloudDataPort;

        public override string CloudDataHost => couchDb?.Host ?? base.CloudDataHost;

        string PeakConstants.IConfiguration.CloudDataProtocol => couchDb?.Scheme ?? CloudDataProtocol;

        Uri PeakConstants.IConfiguration.WebSiteUri => InfraRegion == PeakConstants.InfraRegion.CA ? caWebSite : usWebSite;

        Uri PeakConstants.IConfiguration.UsWebSiteUri => usWebSite;

        Uri PeakConstants.IConfiguration.CaWebSiteUri => caWebSite;
    }

    /// <summary>
    /// Tests that set the program's current configuration (tests of this assembly run one at a time: they share it and Park's local database folder).
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class ConfigurationCollection
    {
        public const string Name = "Current configuration";
    }

    internal static class LocalCompanyDatabases
    {
        /// <summary>
        /// The program's local company database, in the tests' Park folder.
        /// </summary>
        public static ILocalParkDB Open(string companyId)
        {
            LocalDatabasesCollection.UseTestFolder();
            return ParkHelper.Instance.GetLocalCompanyDatabase(companyId);
        }
    }
}
