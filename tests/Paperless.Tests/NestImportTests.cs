using System.Text;
using Newtonsoft.Json.Linq;
using Obberio.Models;
using Obberio.Models.Link;
using Obberio.Workspace.Nest;
using PaperlessWeb;
using ParkFramework;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Dropbox;
using Peak.Tools.Http;
using Peak.Tools.Serialization;

namespace Obberio.Tests
{
    /// <summary>
    /// Nest import helpers over company databases on pouchdb-server and a company Dropbox kept in a local folder (the Dropbox.Api stand-in).
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public sealed class NestImportTests : IDisposable
    {
        private readonly LocalServer couch = LocalServer.StartCouchDb();
        private readonly HttpClient http = new HttpClient();
        private readonly string dropboxRoot = Directory.CreateTempSubdirectory("paperless-dropbox-").FullName;
        private readonly ICloudFileStorage storage;
        private readonly StaticCredentials credentials = new StaticCredentials();

        public NestImportTests()
        {
            PeakConstants.CurrentConfiguration = new LocalConfiguration(new Uri("http://127.0.0.1:9/"), couchDb: couch.Uri);
            Environment.SetEnvironmentVariable("DROPBOX_API_LOCAL_ROOT", dropboxRoot);
            File.WriteAllText(Path.Combine(dropboxRoot, "accounts.json"), """[{ "AccountId": "dbid:company", "Email": "admin@company.example", "AccessToken": "company-access" }]""");
            storage = new DropboxCloudFileStorage(new DropboxSettingsGetter(new DropboxSettings { AccessToken = "company-access", IsDefaultVideosFolder = name => name == "videos" }));
        }

        [Fact]
        public async Task LinkedFileIsCopiedOnceAndItsSignatureRequested()
        {
            await CreateCompanyDatabaseAsync("company1");
            var manual = Encoding.UTF8.GetBytes("%PDF-1.4 pump manual");
            storage.UploadNewFile("/nest/manuals", "pump.pdf", manual);
            var database = ParkHelper.Instance.GetRemoteCompanyDatabase("company1", credentials);
            var configurations = new Configurations { NestFolderFullPathAsId = "/nest" };
            var md5s = new CloudFileStorageMD5();

            var copyPath = ExternalLinkUtilities.CopyCloudFileStorageByRefLink(database, configurations, "/nest/manuals/pump.pdf", "Pump manual",
                true, storage, storage, md5s, "company1", out var historyId);

            Assert.StartsWith(PeakConstants.CloudFileStorage.GetClientPdfFolderPath("company1") + "/", copyPath);
            Assert.Equal(manual, storage.GetFile(copyPath, CancellationToken.None));
            var again = ExternalLinkUtilities.CopyCloudFileStorageByRefLink(database, configurations, "/nest/manuals/pump.pdf", "Pump manual",
                true, storage, storage, md5s, "company1", out var historyIdAgain);
            Assert.Equal((copyPath, historyId), (again, historyIdAgain));
            Assert.Single(storage.GetMetaData(PeakConstants.CloudFileStorage.GetClientPdfFolderPath("company1"), CancellationToken.None).Contents);

            ExternalLinkUtilities.RequestSignatureOnByRefLink(database, historyId);

            var link = Assert.Single(await ViewAsync("company1", PeakConstants.View.OnlyHeadLinkRevisionByHistoryId.Name));
            Assert.False(link.Value<bool>("NoSignatureRequested"));
            Assert.Equal(5, link.Value<int>("LinkRevisionModelVersion"));
        }

        [Fact]
        public void SameContentUnderAnotherNameReusesTheCopy()
        {
            var md5s = new CloudFileStorageMD5();
            var content = Encoding.UTF8.GetBytes("%PDF-1.4 checklist");

            var first = ExternalLinkUtilities.CopyCloudFileStorageLink("/nest/a.pdf", "A", content, storage, md5s, "company1");
            var second = ExternalLinkUtilities.CopyCloudFileStorageLink("/nest/b.pdf", "B", content, storage, md5s, "company1");
            var other = ExternalLinkUtilities.CopyCloudFileStorageLink("/nest/c.pdf", "C", Encoding.UTF8.GetBytes("other"), storage, md5s, "company1");

            Assert.Equal(first, second);
            Assert.NotEqual(first, other);
            Assert.Equal(2, storage.GetMetaData(PeakConstants.CloudFileStorage.GetClientPdfFolderPath("company1"), CancellationToken.None).Contents.Count());
        }

        [Fact]
        public async Task MissingAutoincrementKeysAreFoundAcrossCompaniesAndSites()
        {
            await CreateCompanyDatabaseAsync("regroupment1");
            await CreateCompanyDatabaseAsync("site1");
            await CreateCompanyDatabaseAsync("site2");
            SaveKeys("regroupment1", "WO");
            SaveKeys("site1", "PO", "INV");
            SaveKeys("site2", "PO");

            Assert.Equal("INV", TemplateImportationHelper.LookForMissingKey(new List<string> { "WO", "INV" }, new List<string> { "regroupment1", "site2" }, credentials));
            Assert.Equal(string.Empty, TemplateImportationHelper.LookForMissingKey(new List<string> { "WO", "PO" }, new List<string> { "regroupment1", "site2" }, credentials));

            var missing = TemplateImportationHelper.LookForMissingKey(new List<string> { "WO", "INV" }, new List<Regroupment> { new Regroupment { Id = "regroupment1" } },
                new List<Site> { new Site { Id = "site1" }, new Site { Id = "site2" } }, credentials);
            Assert.Equal("INV", missing.Key);
            Assert.Equal(new[] { "site2" }, missing.Value.Select(s => s.Id));
        }

        [Fact]
        public async Task ExternalLinkFolderTreeIsBuiltFromCloudStorage()
        {
            storage.UploadNewFile("/nest", "procedure.pdf", new byte[] { 1 });
            storage.UploadNewFile("/nest/photos", "pump.jpg", new byte[] { 2 });
            storage.UploadNewFile("/nest/photos", "notes.txt", new byte[] { 3 });
            storage.UploadNewFile("/nest/logo", "logo.png", new byte[] { 4 });
            var images = new Dictionary<string, string>();

            var folder = await TemplateImportationHelper.ConstructExternalLinkFolderAsync(await storage.GetMetaDataAsync("/nest", CancellationToken.None), storage,
                TemplateImportationHelper.GetRootFoldersToIgnore(null, "/nest/logo", null), (name, id) => images[name] = id);

            Assert.Equal(("procedure", ExternalLink.TypeLink.Pdf), folder.ExternalLinks.Select(l => (l.Name, l.Type)).Single());
            var photos = Assert.Single(folder.ExternalFolders);
            Assert.Equal("photos", photos.Name);
            Assert.Equal(("pump", ExternalLink.TypeLink.Image), photos.ExternalLinks.Select(l => (l.Name, l.Type)).Single());
            Assert.Equal("/nest/photos/pump.jpg", images["pump.jpg"]);
        }

        [Fact]
        public void SavedTemplateIsFoundByItsNameUntilDecommissioned()
        {
            using var web = new PaperlessWebServer();
            web.AddUser("jane", "secret", "{}");
            PeakConstants.CurrentConfiguration = new LocalConfiguration(web.Uri);
            var verificationData = new { Username = "jane", Password = "secret", CompanyId = "company1", FormName = "Pump check" };
            using var httpClient = new PeakHttpClient();
            string IdenticallyNamed() => httpClient.Post(PeakConstants.WebSiteUri.CheckForIdenticallyNamedTemplateUri, Park.Serialize(verificationData)).Replace("\"", string.Empty);

            Assert.Equal("null", IdenticallyNamed());
            var response = httpClient.Post(PeakConstants.WebSiteUri.SaveTemplateUri, Park.Serialize(new { verificationData.Username, verificationData.Password, verificationData.CompanyId,
                TemplateId = (string)null, SerializedTemplate = Park.Serialize(new TemplateModel { Name = "Pump check" }) }));
            var templateId = PeakSerializer.GetValue<string>("TemplateId", PeakSerializer.GetValue<string>("Data", response));
            Assert.Contains(templateId, web.SavedTemplates.Keys);
            Assert.Equal(templateId, IdenticallyNamed());

            string Decommission() => httpClient.Post(PeakConstants.WebSiteUri.DecommissionNestUserTemplateUri, Park.Serialize(new { verificationData.Username, verificationData.Password, verificationData.CompanyId, TemplateId = templateId }));
            Decommission();
            Assert.Empty(web.SavedTemplates);
            Assert.Equal("null", IdenticallyNamed());

            var httpException = Assert.Throws<HttpRequestStatusCodeException>(Decommission);
            Assert.Contains(templateId, JObject.Parse(httpException.RequestMessage)["ExceptionMessage"].ToString());
        }

        public void Dispose()
        {
            storage.Dispose();
            http.Dispose();
            couch.Dispose();
            Directory.Delete(dropboxRoot, true);
        }

        private void SaveKeys(string companyId, params string[] keyNames)
        {
            var container = new AutoincrementKeyContainer();
            foreach (var keyName in keyNames)
            {
                container.AutoincrementKeyIdsByName[keyName] = Guid.NewGuid().ToString();
            }

            ParkHelper.Instance.GetRemoteCompanyDatabase(companyId, credentials).Save(container);
        }

        /// <summary>
        /// A company database with the site's link revision views.
        /// </summary>
        private async Task CreateCompanyDatabaseAsync(string companyId)
        {
            var database = new Uri(couch.Uri, companyId + "/");
            (await http.PutAsync(database, null)).EnsureSuccessStatusCode();
            await PutViewAsync(database, PeakConstants.View.OnlyHeadLinkRevisionByOriginalPath.DesignDocumentName, PeakConstants.View.OnlyHeadLinkRevisionByOriginalPath.Name,
                "function (doc) { if (doc.Entity && doc.Entity.IsHead && doc.Entity.OriginalPath) emit(doc.Entity.OriginalPath, doc); }");
            await PutViewAsync(database, PeakConstants.View.OnlyHeadLinkRevisionByHistoryId.DesignDocumentName, PeakConstants.View.OnlyHeadLinkRevisionByHistoryId.Name,
                "function (doc) { if (doc.Entity && doc.Entity.IsHead && doc.Entity.HistoryId) emit(doc.Entity.HistoryId, doc.Entity); }");
        }

        private async Task PutViewAsync(Uri database, string designDocumentName, string view, string map)
        {
            var designDocument = new JObject { ["views"] = new JObject { [view] = new JObject { ["map"] = map } } }.ToString();
            (await http.PutAsync(new Uri(database, "_design/" + designDocumentName), new StringContent(designDocument, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        }

        private async Task<IEnumerable<JObject>> ViewAsync(string companyId, string view)
        {
            var rows = JObject.Parse(await http.GetStringAsync(new Uri(couch.Uri,
                $"{companyId}/_design/{view}/_view/{view}")))["rows"];
            return rows.Select(r => (JObject)r["value"]);
        }

        private sealed class DropboxSettingsGetter : IDropboxSettingsGetter
        {
            private readonly DropboxSettings settings;

            public DropboxSettingsGetter(DropboxSettings settings)
            {
                this.settings = settings;
            }

            public DropboxSettings GetDropboxSettings() => settings;
        }
    }
}
