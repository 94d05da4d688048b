using Newtonsoft.Json.Linq;
using PilgrimFramework.Models;

namespace PilgrimFramework.Tests;

public class MaintenanceTests : IDisposable
{
    private readonly TempDatabases _temp = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public void Purge_RemovesTheDocumentFromStoreAndViews_OnlyWhenAllLiveHeadsAreNamed()
    {
        var db = _temp.Create();
        db.CreateAllDocView();
        var revA = db.Save("{\"_id\":\"a\"}");
        var revB1 = db.Save("{\"_id\":\"b\"}");
        var revB2 = db.Save($"{{\"_id\":\"b\",\"_rev\":\"{revB1}\"}}");
        Assert.Equal(2, db.QueryView("_all_docs").Rows.Length);

        db.Purge(new[] { new KeyValuePair<string, string[]>("a", new[] { revA }), new KeyValuePair<string, string[]>("b", new[] { revB1 }) });

        Assert.Null(db.Get("a", GetOptions.GetDeleted()));
        Assert.Equal(revB2, (string)JObject.Parse(db.Get("b"))["_rev"]);
        Assert.Equal(new[] { "b" }, db.QueryView("_all_docs").Rows.Select(r => r.Id));
        Assert.Throws<ArgumentException>(() => db.Purge(new[] { new KeyValuePair<string, string[]>("b", new[] { "bad" }) }));
    }

    [Fact]
    public void Compact_DropsTheBodiesOfOldRevisionsOnly()
    {
        var db = _temp.Create();
        var rev1 = db.Save("{\"_id\":\"a\",\"Value\":1}");
        var rev2 = db.Save($"{{\"_id\":\"a\",\"_rev\":\"{rev1}\",\"Value\":2}}");
        var pages = 0;

        db.Compact(() => pages++, null);

        Assert.Equal(1, pages);
        Assert.Null(db.Get("a", rev1));
        Assert.Equal(rev2, (string)JObject.Parse(db.Get("a"))["_rev"]);
    }

    [Fact]
    public void PurgeOldDocuments_RemovesTheOldestDocumentsUpToTheFirstRecentOne()
    {
        var db = _temp.Create();
        var old = DateTimeOffset.Now.AddDays(-40).ToString("o");
        var recent = DateTimeOffset.Now.AddDays(-1).ToString("o");
        db.Save($"{{\"_id\":\"old1\",\"SavedDate\":\"{old}\"}}");
        db.Save($"{{\"_id\":\"old2\",\"SavedDate\":\"{old}\"}}");
        db.Save($"{{\"_id\":\"recent\",\"SavedDate\":\"{recent}\"}}");
        db.Save($"{{\"_id\":\"old3\",\"SavedDate\":\"{old}\"}}");

        db.PurgeOldDocuments(60, 30);

        Assert.Null(db.Get("old1"));
        Assert.Null(db.Get("old2"));
        Assert.NotNull(db.Get("recent"));
        Assert.NotNull(db.Get("old3"));
    }

    [Fact]
    public async Task DatabasesAreListedUnloadedAndDeleted()
    {
        var db = _temp.Create();
        db.Save("{\"_id\":\"a\"}");
        Assert.Contains(db.Name, Pilgrim.GetAllDatabaseNames(_temp.Folder));

        await Pilgrim.UnloadDatabaseAsync(db);
        var reopened = Pilgrim.GetDatabase(db.Name, _temp.Folder);
        Assert.NotSame(db, reopened);
        Assert.NotNull(reopened.Get("a"));

        Pilgrim.DeleteDatabase(reopened);
        Assert.DoesNotContain(db.Name, Pilgrim.GetAllDatabaseNames(_temp.Folder));
        Assert.Throws<ArgumentException>(() => Pilgrim.GetDatabase("Upper", _temp.Folder));
    }
}
