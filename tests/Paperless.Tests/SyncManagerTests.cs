using System.Collections.Concurrent;
using Obberio.FileReplication;
using Obberio.Synchronization;
using ParkFramework;
using ParkFramework.Models;
using Peak.Tools;
using Peak.Tools.CloudFileStorage.Azure;
using SyncStatus = Obberio.Synchronization.SyncManager.SyncStatus;

namespace Obberio.Tests
{
    [Collection(LocalDatabasesCollection.Name)]
    public class SyncManagerTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        [Fact]
        public async Task SyncStatusFollowsAReplicationGoingActiveIdleAndOffline()
        {
            var couch = LocalServer.StartCouchDb();
            using var http = new HttpClient();
            var remote = new Uri(couch.Uri, "syncstatus");
            (await http.PutAsync(remote, null)).EnsureSuccessStatusCode();
            LocalDatabasesCollection.UseTestFolder();
            var local = Park.Databases.Get("syncstatus");

            using var syncManager = new SyncManager();
            var statuses = new ConcurrentQueue<SyncStatus>();
            syncManager.StatusChanged += statuses.Enqueue;
            var options = new SyncOptions();
            var pull = local.Sync.Continuous.Pull(remote, new StaticCredentials(), options);
            syncManager.Register(PeakConstants.Sync.CompanySync.WorkspacePull, options, pull);
            try
            {
                var document = new StringContent("{\"State\":\"created\"}", System.Text.Encoding.UTF8, "application/json");
                (await http.PutAsync(new Uri(remote, "syncstatus/form1"), document)).EnsureSuccessStatusCode();
                await WaitForAsync(() => statuses.SkipWhile(s => s != SyncStatus.Syncing).Contains(SyncStatus.UpToDate), statuses);
                Assert.Equal(SyncStatus.UpToDate, syncManager.OverallStatus);
                Assert.Equal(new[] { PeakConstants.Sync.CompanySync.WorkspacePull }, syncManager.GetCompanySyncInfo().Keys);
                Assert.Empty(syncManager.GetUserRelatedSyncInfo());

                couch.Dispose();
                await WaitForAsync(() => syncManager.OverallStatus == SyncStatus.Offline, statuses);
                Assert.Equal(SyncStatus.Offline, syncManager.SyncStatusesReadonly[PeakConstants.Sync.CompanySync.WorkspacePull]);
            }
            finally
            {
                couch.Dispose();
            }
        }

        [Fact]
        public async Task FinishedFileSyncShowsUpToDateAndUnreachableStorageOffline()
        {
            var azurite = LocalServer.StartAzurite();
            LocalDatabasesCollection.UseTestFolder();
            var companyId = "company-" + Guid.NewGuid().ToString("N")[..8];
            DatabaseInformations.ChangeCompanyId(companyId);
            var localFolder = FolderConstants.GetFormAttachmentsFor(companyId);
            var (containerUri, _) = BlobStorageHelper.CreateContainerSharedUri(companyId, azurite.AzuriteConnectionString);
            try
            {
                File.WriteAllText(Path.Combine(localFolder, "photo.jpg"), "image");
                DatabaseInformations.AddFormAttachmentsToPush(new[] { "photo.jpg" });
                using var syncManager = new SyncManager();
                var statuses = new ConcurrentQueue<SyncStatus>();
                syncManager.StatusChanged += statuses.Enqueue;
                using var push = new PushFormAttachmentsFileReplicator(FileReplicationTests.Storage(containerUri), companyId);
                syncManager.Register("FormImagesPush", push);

                await push.ReplicateOneShotAsync();
                Assert.Equal(new[] { SyncStatus.Syncing, SyncStatus.UpToDate }, statuses);

                azurite.Dispose();
                var deadline = DateTime.UtcNow + Timeout;
                while (syncManager.OverallStatus != SyncStatus.Offline && DateTime.UtcNow < deadline)
                {
                    await push.ReplicateOneShotAsync();
                }
                Assert.Equal(FileReplicatorStatus.Disconnected, push.Status);
                Assert.Equal(SyncStatus.Offline, syncManager.OverallStatus);
            }
            finally
            {
                azurite.Dispose();
                Directory.Delete(localFolder, true);
            }
        }

        [Fact]
        public void SyncResultWithArchivedCountsApartIsInvalid()
        {
            var result = new SyncResult("LocalView", "UI") { ArchivedDocumentCounts = { ExpectedCount = 3, ActualCount = 2 } };

            Assert.False(result.IsValid());
        }

        private static async Task WaitForAsync(Func<bool> condition, ConcurrentQueue<SyncStatus> statuses)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, $"The sync status went through {string.Join(", ", statuses)}");
                await Task.Delay(100);
            }
        }
    }
}
