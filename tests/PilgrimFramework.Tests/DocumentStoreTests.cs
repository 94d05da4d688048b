using Newtonsoft.Json.Linq;
using PilgrimFramework.Exceptions;
using PilgrimFramework.Models;

namespace PilgrimFramework.Tests;

public class DocumentStoreTests : IDisposable
{
    private readonly TempDatabases _temp = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public void SaveUpdateGetDelete_KeepsRevisionHistory()
    {
        var db = _temp.Create();

        var rev1 = db.Save("{\"_id\":\"doc\",\"Value\":1}");
        Assert.StartsWith("1-", rev1);
        var rev2 = db.Save($"{{\"_id\":\"doc\",\"_rev\":\"{rev1}\",\"Value\":2}}");
        Assert.StartsWith("2-", rev2);

        var current = JObject.Parse(db.Get("doc"));
        Assert.Equal(rev2, (string)current["_rev"]);
        Assert.Equal(2, (int)current["Value"]);
        Assert.Equal(1, (int)JObject.Parse(db.Get("doc", rev1))["Value"]);

        var revisions = JObject.Parse(db.Get("doc", GetOptions.GetRevs()))["_revisions"];
        Assert.Equal(2, (int)revisions["start"]);
        Assert.Equal(new[] { rev2.Substring(2), rev1.Substring(2) }, revisions["ids"].Values<string>());

        var rev3 = db.Delete(db.Get("doc"));
        Assert.StartsWith("3-", rev3);
        Assert.Null(db.Get("doc"));
        Assert.True((bool)JObject.Parse(db.Get("doc", GetOptions.GetDeleted()))["_deleted"]);
    }

    [Fact]
    public void Save_WithStaleRevision_IsAConflict()
    {
        var db = _temp.Create();
        var rev1 = db.Save("{\"_id\":\"doc\"}");
        db.Save($"{{\"_id\":\"doc\",\"_rev\":\"{rev1}\",\"Value\":2}}");

        Assert.Throws<ConflictException>(() => db.Save($"{{\"_id\":\"doc\",\"_rev\":\"{rev1}\",\"Value\":3}}"));
        Assert.Throws<ConflictException>(() => db.Save("{\"_id\":\"doc\"}"));
    }

    [Fact]
    public void Save_AfterDelete_WithoutRevision_ContinuesTheDeletedBranch()
    {
        var db = _temp.Create();
        var rev1 = db.Save("{\"_id\":\"doc\"}");
        var deletedRev = db.Delete($"{{\"_id\":\"doc\",\"_rev\":\"{rev1}\"}}");

        var rev3 = db.Save("{\"_id\":\"doc\",\"Value\":3}");

        Assert.StartsWith("3-", rev3);
        var revisions = JObject.Parse(db.Get("doc", GetOptions.GetRevs()))["_revisions"]["ids"].Values<string>();
        Assert.Equal(new[] { rev3.Substring(2), deletedRev.Substring(2), rev1.Substring(2) }, revisions);
    }

    [Fact]
    public void Delete_OfANonHeadOrDeletedRevision_IsRefused()
    {
        var db = _temp.Create();
        var rev1 = db.Save("{\"_id\":\"doc\"}");
        var rev2 = db.Save($"{{\"_id\":\"doc\",\"_rev\":\"{rev1}\"}}");

        Assert.Throws<ConflictException>(() => db.Delete($"{{\"_id\":\"doc\",\"_rev\":\"{rev1}\"}}"));
        var rev3 = db.Delete($"{{\"_id\":\"doc\",\"_rev\":\"{rev2}\"}}");
        Assert.Throws<DocumentDeletedException>(() => db.Delete($"{{\"_id\":\"doc\",\"_rev\":\"{rev3}\"}}"));
    }
}
