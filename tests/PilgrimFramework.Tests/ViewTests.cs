using Newtonsoft.Json.Linq;
using PilgrimFramework.Models;

namespace PilgrimFramework.Tests;

public class ViewTests : IDisposable
{
    private readonly TempDatabases _temp = new();

    public void Dispose() => _temp.Dispose();

    private IDatabase CreateWithView()
    {
        var db = _temp.Create();
        db.CreateView("byName", (json, emit) =>
        {
            var document = JObject.Parse(json);
            if (document["Name"] != null)
                emit((string)document["Name"], (string)document["_id"]);
        });
        foreach (var name in new[] { "delta", "alpha", "charlie", "bravo", "echo" })
            db.Save($"{{\"_id\":\"id-{name}\",\"Name\":\"{name}\"}}");
        db.Save("{\"_id\":\"no-name\"}");
        return db;
    }

    private static string[] Keys(DatabaseHelper.Models.ViewResult result) => result.Rows.Select(r => r.Key).ToArray();

    [Fact]
    public void QueryView_WaitsForTheBuilder_AndOrdersByKey()
    {
        var db = CreateWithView();

        var result = db.QueryView("byName");

        Assert.Equal(new[] { "alpha", "bravo", "charlie", "delta", "echo" }, Keys(result));
        Assert.Equal("id-alpha", result.Rows[0].Id);
    }

    [Fact]
    public void QueryView_ByKeysRangeSubstringAndPages()
    {
        var db = CreateWithView();

        Assert.Equal(new[] { "bravo", "echo" }, Keys(db.QueryView("byName", new QueryViewOptions { Keys = new[] { "echo", "bravo", "zulu" } })));
        Assert.Equal(new[] { "bravo", "charlie", "delta" }, Keys(db.QueryView("byName", new QueryViewOptions { Startkey = "b", Endkey = "d~" })));
        Assert.Equal(new[] { "alpha", "charlie", "echo" }, Keys(db.QueryView("byName", new QueryViewOptions { SearchedKey = "h" })));

        var page = db.QueryView("byName", new QueryViewOptions { Skip = 1, Limit = 2, Descending = true });
        Assert.Equal(new[] { "delta", "charlie" }, Keys(page));
        Assert.Equal(5, page.TotalRows);

        Assert.Equal(3, db.QueryViewCount("byName", new QueryViewOptions { Keys = new[] { "%a", "echo" } }));
        Assert.Throws<ArgumentException>(() => db.QueryView("byName", new QueryViewOptions { Skip = 1 }));
        Assert.Throws<ArgumentException>(() => db.QueryView("missing", new QueryViewOptions()));
    }

    [Fact]
    public void QueryView_FollowsUpdatesAndDeletions()
    {
        var db = CreateWithView();
        db.QueryView("byName");

        var alpha = JObject.Parse(db.Get("id-alpha"));
        alpha["Name"] = "zulu";
        db.Save(alpha.ToString());
        db.Delete(db.Get("id-bravo"));

        Assert.Equal(new[] { "charlie", "delta", "echo", "zulu" }, Keys(db.QueryView("byName")));
        Assert.Equal(db.GetMaxSequence(), db.GetViewsSequence()["byName"]);
    }

    [Fact]
    public void AllDocView_ListsRevisionsWithDocuments()
    {
        var db = _temp.Create();
        var rev = db.Save("{\"_id\":\"a\",\"Value\":1}");
        db.CreateAllDocView();

        var json = JObject.Parse(db.QueryViewAsString("_all_docs", new QueryViewOptions { IncludeDocs = true }));

        var row = Assert.Single(json["rows"]);
        Assert.Equal("a", (string)row["id"]);
        Assert.Equal(rev, (string)JObject.Parse((string)row["value"])["rev"]);
        Assert.Equal(1, (int)row["doc"]["Value"]);
    }
}
