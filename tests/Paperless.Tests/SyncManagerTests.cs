using System.Collections.Concurrent;
using Obberio.Synchronization;
using ParkFramework;
using ParkFramework.Models;
using Peak.Tools;
using SyncStatus = Obberio.Synchronization.SyncManager.SyncStatus;

namespace Obberio.Tests
{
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
            Park.Databases.DatabaseFolderName = Directory.CreateTempSubdirectory("park-").FullName;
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

                couch.Dispose();
                await WaitForAsync(() => syncManager.OverallStatus == SyncStatus.Offline, statuses);
                Assert.Equal(SyncStatus.Offline, syncManager.SyncStatusesReadonly[PeakConstants.Sync.CompanySync.WorkspacePull]);
            }
            finally
            {
                couch.Dispose();
            }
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
