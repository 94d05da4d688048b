using Newtonsoft.Json.Linq;
using Peak.Tools;
using PilgrimFramework.Models;

namespace PilgrimFramework.Tests;

[Collection(CouchServerCollection.Name)]
public class RemoteReplicationTests : IDisposable
{
    private readonly CouchServer _server;
    private readonly TempDatabases _temp = new();
    private readonly IRefreshableCredentials _credentials = new StaticCredentials();

    public RemoteReplicationTests(CouchServer server)
    {
        _server = server;
    }

    public void Dispose() => _temp.Dispose();

    [Fact]
    public void PushAndPull_MoveDocumentsAndDeletionsThroughTheServer()
    {
        var remote = _server.CreateDatabase();
        var local = _temp.Create();
        var rev1 = local.Save("{\"_id\":\"a\",\"Value\":1}");
        var rev2 = local.Save($"{{\"_id\":\"a\",\"_rev\":\"{rev1}\",\"Value\":2}}");
        var revB = local.Save("{\"_id\":\"b\",\"Value\":1}");
        local.Delete($"{{\"_id\":\"b\",\"_rev\":\"{revB}\"}}");

        using (var push = local.Push(remote, _credentials).RunOnce())
        {
            Assert.Equal(local.GetMaxSequence(), push.LastSequence);
        }

        Assert.Equal(rev2, (string)_server.Get(remote, "a")["_rev"]);
        Assert.Equal("not_found", (string)_server.Get(remote, "b")["error"]);

        var rev3 = (string)_server.Put(remote, "a", $"{{\"_rev\":\"{rev2}\",\"Value\":3}}")["rev"];
        _server.Put(remote, "c", "{\"Value\":1}");
        var copy = _temp.Create();
        using (copy.Pull(remote, _credentials).RunOnce())
        {
        }
        using (local.Pull(remote, _credentials).RunOnce())
        {
        }

        Assert.Equal(rev3, (string)JObject.Parse(local.Get("a"))["_rev"]);
        Assert.Equal(3, (int)JObject.Parse(copy.Get("a"))["Value"]);
        Assert.NotNull(copy.Get("c"));
        Assert.Null(copy.Get("b"));
    }

    [Fact]
    public void RevsDiff_ListsTheLocalRevisionsTheServerLacks()
    {
        var remote = _server.CreateDatabase();
        var local = _temp.Create();
        var revA = local.Save("{\"_id\":\"a\"}");
        using (local.Push(remote, _credentials).RunOnce())
        {
        }
        var revA2 = local.Save($"{{\"_id\":\"a\",\"_rev\":\"{revA}\",\"Value\":2}}");
        var revC = local.Save("{\"_id\":\"c\"}");

        var missing = local.GetRevsDiff(remote, _credentials);

        Assert.Equal(new[] { "a", "c" }, missing.Keys.OrderBy(k => k));
        Assert.Contains(revA2, missing["a"]);
        Assert.DoesNotContain(revA, missing["a"]);
        Assert.Equal(new[] { revC }, missing["c"]);
    }

    [Fact]
    public void RemoteToRemote_CopiesEveryDocument()
    {
        var source = _server.CreateDatabase();
        var target = _server.CreateDatabase();
        _server.Put(source, "a", "{\"Value\":1}");
        var rev = (string)_server.Put(source, "b", "{\"Value\":2}")["rev"];

        using (Pilgrim.ReplicateRemoteToRemote(source, target, _credentials, _credentials).RunOnce())
        {
        }

        Assert.Equal(1, (int)_server.Get(target, "a")["Value"]);
        Assert.Equal(rev, (string)_server.Get(target, "b")["_rev"]);
    }

    [Fact]
    public void ContinuousPull_ByDocumentIds_FollowsOnlyThoseDocuments()
    {
        var remote = _server.CreateDatabase();
        var local = _temp.Create();
        var rev = (string)_server.Put(remote, "a", "{\"Value\":1}")["rev"];
        _server.Put(remote, "b", "{\"Value\":1}");
        var options = new ReplicationOptions(true, false, RefreshRate.Instant, null, null, new[] { "a" }, null, null, null, null, null, null, null);

        using var pull = local.Pull(remote, _credentials, options);
        pull.Start();
        ReplicationWait.WaitFor(() => local.Get("a") != null);
        _server.Put(remote, "a", $"{{\"_rev\":\"{rev}\",\"Value\":2}}");
        ReplicationWait.WaitFor(() => (int)JObject.Parse(local.Get("a"))["Value"] == 2);

        Assert.Null(local.Get("b"));
        Assert.NotEqual(ReplicationStatus.Failed, pull.Status);
    }

    [Fact]
    public void Pull_BringsEveryConflictingRevisionOfADocument()
    {
        var remote = _server.CreateDatabase();
        var losing = "1-" + new string('a', 32);
        var winning = "1-" + new string('b', 32);
        _server.Send(HttpMethod.Post, new Uri(remote, "_bulk_docs"),
            $"{{\"new_edits\":false,\"docs\":[{{\"_id\":\"c\",\"_rev\":\"{losing}\",\"Value\":1}},{{\"_id\":\"c\",\"_rev\":\"{winning}\",\"Value\":2}}]}}");
        var local = _temp.Create();

        using (local.Pull(remote, _credentials).RunOnce())
        {
        }

        var document = JObject.Parse(local.Get("c", GetOptions.GetConflicts()));
        Assert.Equal(winning, (string)document["_rev"]);
        Assert.Equal(new[] { losing }, document["_conflicts"].Values<string>());
    }

    [Fact]
    public void ContinuousPush_SendsEachNewDocument()
    {
        var remote = _server.CreateDatabase();
        var local = _temp.Create();
        local.Save("{\"_id\":\"a\"}");
        var options = new ReplicationOptions(true, false, RefreshRate.Instant, null, null, null, null, null, null, null, null, null, null);

        using var push = local.Push(remote, _credentials, options);
        ReplicationWait.WaitFor(() => _server.Get(remote, "a")["_rev"] != null);
        local.Save("{\"_id\":\"b\"}");
        ReplicationWait.WaitFor(() => _server.Get(remote, "b")["_rev"] != null);
        ReplicationWait.WaitFor(() => push.GetCheckpointSequences(false).Single() == 2);

        Assert.Equal(2, push.GetTargetMaxSequence());
        Assert.NotEqual(ReplicationStatus.Failed, push.Status);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ReversePull_TakesTheNewestChangesFirstAndEndsWithAll(bool continuous)
    {
        var remote = _server.CreateDatabase();
        for (var i = 1; i <= 5; i++)
        {
            _server.Put(remote, "d" + i, "{}");
        }
        var local = _temp.Create();
        var options = new ReplicationOptions(continuous, true, RefreshRate.Instant, null, null, null, null, null, null, null, null, null, null, chunkSize: 2);

        using var pull = local.Pull(remote, _credentials, options);
        ReplicationWait.WaitFor(() => Enumerable.Range(1, 5).All(i => local.Get("d" + i) != null));

        var copy = _server.CreateDatabase();
        using (local.Push(copy, _credentials, new ReplicationOptions(false, false, RefreshRate.Instant, null, null, null, null, null, null, null, null, null, null, chunkSize: 1)).RunOnce())
        {
        }
        var localOrder = _server.Get(copy, "_changes")["results"].Select(r => (string)r["id"]).ToArray();
        Assert.Equal(new[] { "d4", "d5" }, localOrder.Take(2).Order());
        Assert.Equal("d1", localOrder.Last());
        Assert.NotEqual(ReplicationStatus.Failed, pull.Status);
    }

    [Fact]
    public void PushAndPull_CarryIdsThatNeedEscaping()
    {
        var ids = new[] { "a/b", "c d", "e+f", "g?h&i", "été" };
        var remote = _server.CreateDatabase();
        var local = _temp.Create();
        foreach (var id in ids)
        {
            local.Save(new JObject { ["_id"] = id, ["Value"] = 1 }.ToString());
        }

        using (local.Push(remote, _credentials).RunOnce())
        {
        }
        var copy = _temp.Create();
        using (copy.Pull(remote, _credentials).RunOnce())
        {
        }

        Assert.All(ids, id => Assert.Equal(1, (int)JObject.Parse(copy.Get(id))["Value"]));
    }
}
