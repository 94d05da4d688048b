using Peak.Tools;
using PilgrimFramework.Models;

namespace PilgrimFramework.Tests;

[Collection(CouchServerCollection.Name)]
public class CheckpointRecoveryTests : IDisposable
{
    private readonly CouchServer _server;
    private readonly TempDatabases _temp = new();
    private readonly IRefreshableCredentials _credentials = new StaticCredentials();

    public CheckpointRecoveryTests(CouchServer server)
    {
        _server = server;
    }

    public void Dispose() => _temp.Dispose();

    private static ReplicationOptions Options(bool continuous = false, bool failSafe = false, int formModelVersion = 4, int? previousVersion = null, string previousCheckpointId = null, bool fromZero = false, string affix = null) =>
        new(continuous, false, RefreshRate.Instant, "Filters/ByType", new Dictionary<string, string> { { "FormModelVersion", formModelVersion.ToString() } },
            null, null, null, null, null, null, null, null, shouldStartFailSafe: failSafe, shouldRecoverFromZero: fromZero,
            customAffixCheckpointName: affix, previousFormModelAndTemplateModelVersion: previousVersion, currentFormModelAndTemplateModelVersion: 4, previousCheckpointId: previousCheckpointId);

    private string RunFirstPush(IDatabase local, Uri remote, ReplicationOptions options)
    {
        using var push = local.Push(remote, _credentials, options);
        ReplicationWait.WaitFor(() => _server.Get(remote, push.CheckpointId)["_rev"] != null);
        return push.CheckpointId;
    }

    private void ClaimCheckpoint(Uri remote, string checkpointId, long sequence, bool withRanges)
    {
        var checkpoint = _server.Get(remote, checkpointId);
        var rev = checkpoint["_rev"] == null ? string.Empty : $"\"_rev\":\"{checkpoint["_rev"]}\",";
        var ranges = withRanges ? $",\"ProcessedSequences\":[{{\"Start\":0,\"End\":{sequence}}}]" : string.Empty;
        _server.Put(remote, checkpointId, $"{{{rev}\"Sequence\":{sequence}{ranges}}}");
    }

    private static void SaveThreeDocuments(IDatabase local)
    {
        local.Save("{\"_id\":\"a\"}");
        local.Save("{\"_id\":\"b\"}");
        local.Save("{\"_id\":\"c\"}");
    }

    [Theory]
    [InlineData("legacy")]
    [InlineData("previousCheckpointId")]
    [InlineData("previousVersion")]
    [InlineData("affixedPreviousVersion")]
    [InlineData("searchedVersion")]
    public void Push_CarriesOverAnOlderCheckpoint(string older)
    {
        var remote = _server.CreateDatabase();
        var local = _temp.Create();
        var oldId = older switch
        {
            "legacy" => RunFirstPush(local, remote, Options()),
            "previousVersion" => RunFirstPush(local, remote, Options(formModelVersion: 3)),
            "affixedPreviousVersion" => RunFirstPush(local, remote, Options(formModelVersion: 3, affix: "flow")),
            "searchedVersion" => RunFirstPush(local, remote, Options(formModelVersion: 2)),
            _ => "_local/pilgrim_older",
        };
        SaveThreeDocuments(local);
        ClaimCheckpoint(remote, oldId, 2, older != "legacy");
        var options = older switch
        {
            "previousCheckpointId" => Options(previousCheckpointId: oldId),
            "previousVersion" => Options(previousVersion: 3),
            "affixedPreviousVersion" => Options(previousVersion: 3, affix: "flow"),
            "searchedVersion" => Options(previousVersion: 0),
            _ => Options(),
        };

        using var push = local.Push(remote, _credentials, options).RunOnce();

        Assert.True(push.CheckpointUpdated);
        Assert.Equal(3L, (long)_server.Get(remote, push.CheckpointId)["Sequence"]);
        Assert.Equal("not_found", (string)_server.Get(remote, "a")["error"]);
        Assert.Equal("not_found", (string)_server.Get(remote, "b")["error"]);
        Assert.NotNull(_server.Get(remote, "c")["_rev"]);
    }

    [Fact]
    public void FailSafePass_PushesWhatTheCheckpointClaimsWasDone()
    {
        var remote = _server.CreateDatabase();
        var local = _temp.Create();
        var checkpointId = RunFirstPush(local, remote, Options(failSafe: true));
        SaveThreeDocuments(local);
        ClaimCheckpoint(remote, checkpointId, 3, true);

        using var push = local.Push(remote, _credentials, Options(failSafe: true));
        ReplicationWait.WaitFor(() => _server.Get(remote, "a")["_rev"] != null
            && _server.Get(remote, "b")["_rev"] != null
            && _server.Get(remote, "c")["_rev"] != null);

        Assert.Null(push.Error);
    }

    [Fact]
    public void ContinuousFailSafePass_RecordsItsProgressInTheRecoveringCheckpoint()
    {
        var remote = _server.CreateDatabase();
        var local = _temp.Create();
        local.Save("{\"_id\":\"first\"}");
        var checkpointId = RunFirstPush(local, remote, Options(true, true));
        SaveThreeDocuments(local);
        ClaimCheckpoint(remote, checkpointId, 4, true);

        using var push = local.Push(remote, _credentials, Options(true, true));
        ReplicationWait.WaitFor(() => (long?)_server.Get(remote, checkpointId + "_recovering")["Sequence"] == 4);

        Assert.NotNull(_server.Get(remote, "a")["_rev"]);
        Assert.NotEqual(ReplicationStatus.Failed, push.Status);
    }

    [Fact]
    public void ContinuousPull_GoesOfflineWhenTheServerGoesAwayAndResumesWhenItIsBack()
    {
        var database = _server.CreateDatabase();
        using var proxy = new TcpProxy(_server.Port);
        var remote = new Uri($"http://127.0.0.1:{proxy.Port}{database.AbsolutePath}");
        var local = _temp.Create();
        _server.Put(database, "a", "{}");
        using var reachability = Peak.Tools.Reachable.ReachabilityPool.Get(remote);

        using var pull = local.Pull(remote, _credentials, new ReplicationOptions(true, false, RefreshRate.Instant, null, null, null, null, null, null, null, null, null, null));
        ReplicationWait.WaitFor(() => local.Get("a") != null);
        proxy.Close();
        ReplicationWait.WaitFor(() => pull.Status == ReplicationStatus.Offline);
        Assert.False(reachability.GetIsReachable(true));
        _server.Put(database, "b", "{}");
        proxy.Open();
        Assert.True(reachability.GetIsReachable(true));
        ReplicationWait.WaitFor(() => local.Get("b") != null);

        Assert.NotEqual(ReplicationStatus.Offline, pull.Status);
    }

    [Fact]
    public void ContinuousPullByIds_RetriesByItselfWhileTheServerIsAway()
    {
        var database = _server.CreateDatabase();
        using var proxy = new TcpProxy(_server.Port);
        var remote = new Uri($"http://127.0.0.1:{proxy.Port}{database.AbsolutePath}");
        var local = _temp.Create();
        var rev = (string)_server.Put(database, "a", "{\"Value\":1}")["rev"];
        var statuses = new List<ReplicationStatus>();
        var options = new ReplicationOptions(true, false, RefreshRate.Instant, null, null, new[] { "a" }, null, (status, _) => statuses.Add(status), null, null, null, null, null);

        using var pull = local.Pull(remote, _credentials, options);
        ReplicationWait.WaitFor(() => local.Get("a") != null);
        proxy.Close();
        _server.Put(database, "a", $"{{\"_rev\":\"{rev}\",\"Value\":2}}");
        Thread.Sleep(1500);
        proxy.Open();
        ReplicationWait.WaitFor(() => (int)Newtonsoft.Json.Linq.JObject.Parse(local.Get("a"))["Value"] == 2);

        Assert.DoesNotContain(ReplicationStatus.Offline, statuses);
        Assert.DoesNotContain(ReplicationStatus.Failed, statuses);
    }

    [Theory]
    [InlineData(true, ReplicationStatus.Offline)]
    [InlineData(false, ReplicationStatus.Failed)]
    public void OneShot_WithTheServerAway_EndsOfflineOrFailed(bool push, ReplicationStatus expected)
    {
        var database = _server.CreateDatabase();
        using var proxy = new TcpProxy(_server.Port);
        proxy.Close();
        var remote = new Uri($"http://127.0.0.1:{proxy.Port}{database.AbsolutePath}");
        var local = _temp.Create();
        local.Save("{\"_id\":\"a\"}");

        using var replicator = push ? local.Push(remote, _credentials) : local.Pull(remote, _credentials);
        ReplicationWait.WaitFor(() => replicator.Status == expected);

        Assert.Equal(!push, replicator.Error?.IsDueToOffline() == true);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FailSafePass_StartsAgainFromZeroOnlyWhenAskedTo(bool fromZero)
    {
        var remote = _server.CreateDatabase();
        var local = _temp.Create();
        var checkpointId = RunFirstPush(local, remote, Options(failSafe: true, fromZero: fromZero));
        SaveThreeDocuments(local);
        ClaimCheckpoint(remote, checkpointId, 3, true);
        ClaimCheckpoint(remote, checkpointId + "_recovering", 3, false);

        using var push = local.Push(remote, _credentials, Options(failSafe: true, fromZero: fromZero));
        if (fromZero)
        {
            ReplicationWait.WaitFor(() => _server.Get(remote, "a")["_rev"] != null, 10);
        }
        else
        {
            ReplicationWait.WaitFor(() => push.Status == ReplicationStatus.Stopped);
            Thread.Sleep(1000);
        }

        Assert.Equal(fromZero, _server.Get(remote, "c")["_rev"] != null);
    }
}
