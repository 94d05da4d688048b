using Obberio.FileReplication;
using Obberio.Models;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using ParkFramework;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Azure;

namespace Obberio.Tests
{
    [Collection(LocalDatabasesCollection.Name)]
    public class FileReplicationTests
    {
        [Fact]
        public async Task FormAttachmentIsPushedPulledBackAndCleanedOnceItsFormIsArchived()
        {
            using var azurite = LocalServer.StartAzurite();
            LocalDatabasesCollection.UseTestFolder();
            var (companyId, database) = OpenCompany();
            database.Save(FormWithImage("active", "active.jpg", null));
            database.Save(FormWithImage("archived", "archived.jpg", DateTimeOffset.Now.AddDays(-10)));
            UpdateFormImageViews();
            var localFolder = FolderConstants.GetFormAttachmentsFor(companyId);
            var (containerUri, _) = BlobStorageHelper.CreateContainerSharedUri(companyId, azurite.AzuriteConnectionString);
            try
            {
                File.WriteAllText(Path.Combine(localFolder, "active.jpg"), "active image");
                File.WriteAllText(Path.Combine(localFolder, "archived.jpg"), "archived image");
                DatabaseInformations.AddFormAttachmentsToPush(new[] { "active.jpg", "archived.jpg" });

                using (var push = new PushFormAttachmentsFileReplicator(Storage(containerUri), companyId))
                {
                    await push.ReplicateOneShotAsync();
                    Assert.Equal(FileReplicatorStatus.Idle, push.Status);
                }
                Assert.Empty(DatabaseInformations.GetFormAttachementsToPush());

                File.Delete(Path.Combine(localFolder, "active.jpg"));
                using (var pull = new PullFormAttachmentsFileReplicator(Storage(containerUri), new StaticCredentials(), companyId))
                {
                    await pull.ReplicateOneShotAsync();
                    Assert.Equal(FileReplicatorStatus.Idle, pull.Status);
                }
                Assert.Equal("active image", File.ReadAllText(Path.Combine(localFolder, "active.jpg")));

                using (var clean = new CleanFormAttachmentsFileReplicator(companyId))
                {
                    await clean.ReplicateOneShotAsync();
                }
                Assert.Equal(new[] { "active.jpg" }, Directory.GetFiles(localFolder).Select(Path.GetFileName));
            }
            finally
            {
                Directory.Delete(localFolder, true);
            }
        }

        [Fact]
        public async Task CleaningKeepsAnArchivedFormImageStillWaitingToBePushed()
        {
            LocalDatabasesCollection.UseTestFolder();
            var (companyId, database) = OpenCompany();
            database.Save(FormWithImage("pushed", "pushed.jpg", DateTimeOffset.Now.AddDays(-10)));
            database.Save(FormWithImage("waiting", "waiting.jpg", DateTimeOffset.Now.AddDays(-10)));
            UpdateFormImageViews();
            var localFolder = FolderConstants.GetFormAttachmentsFor(companyId);
            try
            {
                File.WriteAllText(Path.Combine(localFolder, "pushed.jpg"), "pushed image");
                File.WriteAllText(Path.Combine(localFolder, "waiting.jpg"), "waiting image");
                DatabaseInformations.AddFormAttachmentsToPush(new[] { "waiting.jpg" });

                using (var clean = new CleanFormAttachmentsFileReplicator(companyId))
                {
                    await clean.ReplicateOneShotAsync();
                }

                Assert.Equal(new[] { "waiting.jpg" }, Directory.GetFiles(localFolder).Select(Path.GetFileName));
            }
            finally
            {
                Directory.Delete(localFolder, true);
            }
        }

        [Fact]
        public async Task FirstPushSendsALocalAttachmentMissingFromTheCloudUnderItsName()
        {
            using var azurite = LocalServer.StartAzurite();
            LocalDatabasesCollection.UseTestFolder();
            var (companyId, _) = OpenCompany();
            var localFolder = FolderConstants.GetFormAttachmentsFor(companyId);
            var (containerUri, _) = BlobStorageHelper.CreateContainerSharedUri(companyId, azurite.AzuriteConnectionString);
            try
            {
                File.WriteAllText(Path.Combine(localFolder, "unlisted.jpg"), "unlisted image");

                using (var push = new PushFormAttachmentsFileReplicator(Storage(containerUri), companyId))
                {
                    await push.ReplicateOneShotAsync();
                }

                var cloudFile = CloudPath.Combine(PeakConstants.CloudFileStorage.GetFormAttachmentsFolderPath(companyId), "unlisted.jpg");
                Assert.Equal("unlisted image", System.Text.Encoding.UTF8.GetString(await Storage(containerUri).GetFileAsync(cloudFile)));
                Assert.Empty(DatabaseInformations.GetFormAttachementsToPush());
            }
            finally
            {
                Directory.Delete(localFolder, true);
            }
        }

        [Fact]
        public async Task StaleAttachmentIsDownloadedOnceItReachesTheCloud()
        {
            using var azurite = LocalServer.StartAzurite();
            LocalDatabasesCollection.UseTestFolder();
            var (companyId, _) = OpenCompany();
            var localFolder = FolderConstants.GetFormAttachmentsFor(companyId);
            var (containerUri, _) = BlobStorageHelper.CreateContainerSharedUri(companyId, azurite.AzuriteConnectionString);
            var cloudFolder = PeakConstants.CloudFileStorage.GetFormAttachmentsFolderPath(companyId);
            var newContent = System.Text.Encoding.UTF8.GetBytes("new image");
            try
            {
                File.WriteAllText(Path.Combine(localFolder, "photo.jpg"), "old image");
                var md5ByFile = new Dictionary<string, string> { { CloudPath.Combine(cloudFolder, "photo.jpg"), Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(newContent)) } };
                using var pull = new PullFormAttachmentsWithMD5FileReplicator(Storage(containerUri), companyId, md5ByFile);

                await pull.ReplicateOneShotAsync();
                await Storage(containerUri).UploadNewFileAsync(cloudFolder, "photo.jpg", newContent, CancellationToken.None);
                await pull.ReplicateOneShotAsync();
                await pull.ReplicateOneShotAsync();

                Assert.Equal("new image", File.ReadAllText(Path.Combine(localFolder, "photo.jpg")));
            }
            finally
            {
                Directory.Delete(localFolder, true);
            }
        }

        private static (string CompanyId, ILocalParkDB Database) OpenCompany()
        {
            var companyId = "company-" + Guid.NewGuid().ToString("N")[..8];
            var database = ParkHelper.Instance.GetLocalCompanyDatabase(companyId);
            ViewContainer.ChangeCurrentDatabaseTo(database);
            DatabaseInformations.ChangeCompanyId(companyId);
            return (companyId, database);
        }

        // The replicators peek at these views (Stale = UpdateAfter); an updating read waits until their builder has caught up.
        private static void UpdateFormImageViews()
        {
            ViewContainer.FormImagesToDeleteCandidates.GetCount();
            ViewContainer.FormsImagesPathByIsArchivedAndArchivedDate.GetCount();
        }

        private static FormModel FormWithImage(string id, string image, DateTimeOffset? archivedDate)
        {
            var form = new FormModel { Id = id, IsArchived = archivedDate.HasValue, ArchivedDate = archivedDate };
            var photos = new VisualTable { Id = "photos" };
            photos.Columns.Add(new VisualColumn { Id = "photo", Caption = "photo", TableId = "photos", EditorElement = new Image() });
            form.VisualElements.Add(photos);
            var table = new Data.Table();
            table.Add(Data.Row.Create(new[] { new KeyValuePair<string, string>("photo", image) }));
            form.Data.Tables["photos"] = table;
            return form;
        }

        internal static AzureCloudFileStorage Storage(string containerUri)
        {
            return new AzureCloudFileStorage(new AzureSettingsGetter(new AzureSettings { ContainerUri = new Uri(containerUri), IsDefaultVideosFolder = _ => false }));
        }

        private sealed class PullFormAttachmentsWithMD5FileReplicator : PullFormAttachmentsFileReplicator
        {
            private readonly Dictionary<string, string> md5ByFile;

            public PullFormAttachmentsWithMD5FileReplicator(AzureCloudFileStorage storage, string companyId, Dictionary<string, string> md5ByFile)
                : base(storage, new StaticCredentials(), companyId)
            {
                this.md5ByFile = md5ByFile;
            }

            protected override Dictionary<string, string> GetAllFilesWithMD5ToDownload()
            {
                return md5ByFile;
            }
        }

        private sealed class AzureSettingsGetter : IAzureSettingsGetter
        {
            private readonly AzureSettings settings;

            public AzureSettingsGetter(AzureSettings settings)
            {
                this.settings = settings;
            }

            public AzureSettings GetAzureSettings()
            {
                return settings;
            }
        }
    }
}
