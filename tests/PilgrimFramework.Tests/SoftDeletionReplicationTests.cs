using Newtonsoft.Json.Linq;
using Peak.Tools;
using PilgrimFramework.Models;

namespace PilgrimFramework.Tests;

[Collection(CouchServerCollection.Name)]
public class SoftDeletionReplicationTests : IDisposable
{
    private readonly CouchServer _server;
    private readonly TempDatabases _temp = new();
    private readonly IRefreshableCredentials _credentials = new StaticCredentials();

    public SoftDeletionReplicationTests(CouchServer server)
    {
        _server = server;
    }

    public void Dispose() => _temp.Dispose();

    private static ReplicationOptions ExcludingArchived() =>
        new(false, false, RefreshRate.Instant, null, null, null, null, null,
            json => JObject.Parse(json).Value<bool?>("IsArchived") == true, "archived", null, null, null, shouldIgnoreUselessDeletedRevs: true);

    private string Rev(Uri remote, string id) => (string)_server.Get(remote, id)["_rev"];

    [Fact]
    public void PullIgnoringUselessDeletions_CarriesSoftDeletionsAndDeletions()
    {
        var remote = _server.CreateDatabase();
        _server.Put(remote, "soft", "{\"IsSoftDeleted\":false}");
        _server.Put(remote, "gone", "{\"IsSoftDeleted\":false}");
        _server.Put(remote, "archived", "{\"IsSoftDeleted\":false,\"IsArchived\":true}");
        var local = _temp.Create();
        using (local.Pull(remote, _credentials).RunOnce())
        {
        }
        var archivedRev = Rev(remote, "archived");
        _server.Put(remote, "soft", $"{{\"_rev\":\"{Rev(remote, "soft")}\",\"IsSoftDeleted\":true}}");
        _server.Send(HttpMethod.Delete, new Uri(remote, "gone?rev=" + Rev(remote, "gone")), null);
        _server.Put(remote, "archived", $"{{\"_rev\":\"{archivedRev}\",\"IsSoftDeleted\":false,\"IsArchived\":false}}");

        using (local.Pull(remote, _credentials, ExcludingArchived()).RunOnce())
        {
        }

        Assert.True((bool)JObject.Parse(local.Get("soft"))["IsSoftDeleted"]);
        Assert.Null(local.Get("gone"));
        Assert.Equal(archivedRev, (string)JObject.Parse(local.Get("archived"))["_rev"]);
    }

    [Fact]
    public void PullWithExclusions_BringsDocumentsNotHeldLocally()
    {
        var remote = _server.CreateDatabase();
        _server.Put(remote, "new", "{\"IsSoftDeleted\":false}");
        var local = _temp.Create();

        using (local.Pull(remote, _credentials, ExcludingArchived()).RunOnce())
        {
        }

        Assert.Equal(Rev(remote, "new"), (string)JObject.Parse(local.Get("new"))["_rev"]);
    }

    [Fact]
    public void PullIgnoringUselessDeletions_LeavesOutADeletedBranchOfALiveDocument()
    {
        var remote = _server.CreateDatabase();
        var rev1 = (string)_server.Put(remote, "m", "{\"IsSoftDeleted\":false}")["rev"];
        var local = _temp.Create();
        using (local.Pull(remote, _credentials).RunOnce())
        {
        }
        var sequenceBefore = local.GetMaxSequence();
        var hash = rev1[2..];
        var live = "2-" + new string('b', 32);
        var deleted = "2-" + new string('c', 32);
        _server.Send(HttpMethod.Post, new Uri(remote, "_bulk_docs"), """
            {"new_edits":false,"docs":[
             {"_id":"m","_rev":"2-LIVE","IsSoftDeleted":false,"Value":2,"_revisions":{"start":2,"ids":["LIVE","HASH"]}},
             {"_id":"m","_rev":"2-DELETED","_deleted":true,"_revisions":{"start":2,"ids":["DELETED","HASH"]}}]}
            """.Replace("LIVE", live[2..]).Replace("DELETED", deleted[2..]).Replace("HASH", hash));

        using (local.Pull(remote, _credentials, ExcludingArchived()).RunOnce())
        {
        }

        Assert.Equal(live, (string)JObject.Parse(local.Get("m"))["_rev"]);
        Assert.Equal(sequenceBefore + 1, local.GetMaxSequence());
    }
}
