using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Obberio.Tests;
using ParkFramework.Exceptions;
using ParkFramework.Facades;
using ParkFramework.Models;
using Peak.Tools;

namespace ParkFramework.Tests;

public sealed class CouchServer : IDisposable
{
    public const string Admin = "park";
    public const string Password = "secret";

    private readonly LocalServer _server = LocalServer.StartCouchDb();
    private readonly HttpClient _client = new();

    public CouchServer()
    {
        Send(HttpMethod.Put, new Uri(_server.Uri, "_config/admins/" + Admin), "\"" + Password + "\"");
        _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Admin + ":" + Password)));
    }

    public IRefreshableCredentials Credentials { get; } = new StaticCredentials(Admin, Password);

    public Uri NewDatabaseUri() => new Uri(_server.Uri, "park" + Guid.NewGuid().ToString("N")[..12] + "/");

    public void Put(Uri uri, string json) => Send(HttpMethod.Put, uri, json);

    public JObject Send(HttpMethod method, Uri uri, string json = null)
    {
        using var request = new HttpRequestMessage(method, uri);
        if (json != null)
        {
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        }
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        using var response = _client.Send(request).EnsureSuccessStatusCode();
        var body = response.Content.ReadAsStringAsync().Result;
        return body.StartsWith('{') ? JObject.Parse(body) : null;
    }

    public void Dispose()
    {
        _client.Dispose();
        _server.Dispose();
    }
}

public class RemoteDatabaseTests : IClassFixture<CouchServer>, IDisposable
{
    private readonly ParkTestDatabases _temp = new();

    public void Dispose() => _temp.Dispose();

    private readonly CouchServer _server;
    private readonly IRefreshableCredentials _credentials;

    public RemoteDatabaseTests(CouchServer server)
    {
        _server = server;
        _credentials = server.Credentials;
    }

    private IRemoteParkDB CreatePeople(params (string Name, int Age)[] people)
    {
        var uri = _server.NewDatabaseUri();
        var db = Park.Databases.GetRemoteDatabase(uri, _credentials, GetRemoteDatabaseOptions.CreateIfDoesntExist, true);
        db.Config.MapId<Person>(p => p.Id);
        _server.Put(new Uri(uri, "_design/people"), """
            {"views":{
              "byName":{"map":"function(doc){ if(doc.Entity && doc.Entity.Name) emit(doc.Entity.Name, doc.Entity); }"},
              "docByName":{"map":"function(doc){ if(doc.Entity && doc.Entity.Name) emit(doc.Entity.Name, doc); }"},
              "countByAge":{"map":"function(doc){ if(doc.Entity && doc.Entity.Name) emit(doc.Entity.Age, 1); }","reduce":"_count"}}}
            """);
        db.BulkSave(people.Select(p => new Person { Id = Guid.NewGuid(), Name = p.Name, Age = p.Age }).ToArray());
        return db;
    }

    [Fact]
    public void RemoteDatabase_StoresTypedEntitiesAndAnswersViews()
    {
        var uri = _server.NewDatabaseUri();
        Assert.False(Park.Databases.ContainsRemoteDatabase(uri, _credentials));
        var db = Park.Databases.GetRemoteDatabase(uri, _credentials, GetRemoteDatabaseOptions.CreateIfDoesntExist);
        Assert.True(Park.Databases.ContainsRemoteDatabase(uri, _credentials));
        db.Config.MapId<Person>(p => p.Id);
        _server.Put(new Uri(uri, "_design/people"),
            "{\"views\":{\"byName\":{\"map\":\"function(doc){ if(doc.Entity && doc.Entity.Name) emit(doc.Entity.Name, doc.Entity); }\"}}}");

        var ada = new Person { Id = Guid.NewGuid(), Name = "Ada", Age = 36 };
        var alan = new Person { Id = Guid.NewGuid(), Name = "Alan", Age = 41 };
        db.Save(ada);
        db.Save(alan);
        Assert.Equal(36, db.Get<Person>(ada.Id).Age);

        var view = db.Views.Remote<Person>("people", "byName");
        Assert.Equal(new[] { "Ada", "Alan" }, view.Get().Select(p => p.Name));
        Assert.Equal(2, view.GetCount());

        Assert.True(db.Delete(db.Get<Person>(alan.Id)));
        Assert.False(db.TryGet<Person>(alan.Id, out _));
        Assert.Equal(1, view.GetCount());

        Park.Databases.Delete(db);
        Assert.False(Park.Databases.ContainsRemoteDatabase(uri, _credentials));
    }

    [Fact]
    public async Task OneShotPushAndPull_CompleteAndMoveEntities()
    {
        var uri = _server.NewDatabaseUri();
        var remote = Park.Databases.GetRemoteDatabase(uri, _credentials, GetRemoteDatabaseOptions.CreateIfDoesntExist);
        remote.Config.MapId<Person>(p => p.Id);
        var local = _temp.Create();
        var ada = new Person { Id = Guid.NewGuid(), Name = "Ada", Age = 36 };
        local.Save(ada);

        await local.Sync.OneShot.PushAsync(uri, _credentials).WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Equal("Ada", remote.Get<Person>(ada.Id).Name);

        var alan = new Person { Id = Guid.NewGuid(), Name = "Alan", Age = 41 };
        remote.Save(alan);
        await local.Sync.OneShot.PullAsync(uri, _credentials).WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Equal("Alan", local.Get<Person>(alan.Id).Name);
        Assert.Empty(local.GetDocumentsToPush(uri, _credentials));
    }

    [Fact]
    public void RemoteViews_SelectByKeysRangeAndGroup()
    {
        var db = CreatePeople(("Ada", 36), ("Alan", 41), ("Grace", 85), ("Linus", 41));

        var byName = db.Views.Remote<Person>("people", "byName");
        Assert.Equal(new[] { "Linus", "Ada" }, byName.Get(new[] { "Linus", "Ada" }).Select(p => p.Name));
        Assert.Equal(new[] { "Alan", "Grace" }, byName.Get(new ViewOptions { MinKey = "Alan", MaxKey = "Grace" }).Select(p => p.Name));
        Assert.Equal(new[] { "Linus", "Grace" }, byName.Get(new ViewOptions { Ascending = false, Limit = 2 }).Select(p => p.Name));

        var cached = db.Views.Remote<Person>("people", "docByName", true).Get("Grace").Single();
        Assert.True(db.ExistsInCache(cached));

        var countByAge = db.Views.Remote<int>("people", "countByAge", false, true);
        Assert.Equal(new[] { 1, 2, 1 }, countByAge.Get());
        Assert.Equal(3, countByAge.GetCount());
    }

    [Fact]
    public void RemoteBulkSaveAndDelete_WriteAllEntities()
    {
        var db = CreatePeople(("Ada", 36), ("Alan", 41));
        var people = db.Views.Remote<Person>("people", "docByName", true).Get();

        Assert.Equal(2, ((ParkDBFacades.RemoteViews)db.Views).AllDocs<Person>(people.Select(p => p.Id).ToArray()).Count);
        Assert.Equal(new[] { true, true }, db.BulkDelete(people.ToArray()));
        Assert.All(people, p => Assert.False(db.TryGet<Person>(p.Id, out _)));
    }

    [Fact]
    public void RemoteAllDocs_OfADeletedId_ThrowsNotFound()
    {
        var db = CreatePeople(("Ada", 36));
        var ada = db.Views.Remote<Person>("people", "docByName", true).Get().Single();
        db.Delete(ada);

        Assert.Throws<NoSqlNotFoundException>(() => ((ParkDBFacades.RemoteViews)db.Views).AllDocs<Person>(ada.Id));
    }

    [Fact]
    public void RemoteBulkSave_OfAnExistingIdNotInCache_IsResolvedByTheTypeResolver()
    {
        var db = CreatePeople(("Ada", 36));
        db.Conflicts.Resolvers.UseDefaultFor<Person>();
        var ada = db.Views.Remote<Person>("people", "byName").Get().Single();

        db.BulkSave(new[] { new Person { Id = ada.Id, Name = "Ada L.", Age = 37 } });

        Assert.Equal("Ada L.", db.Get<Person>(ada.Id).Name);
    }

    [Fact]
    public void RemoteConflicts_AreResolvedThroughTheConflictsView()
    {
        var db = CreatePeople(("Ada", 36));
        var uri = ((IRemoteParkDB)db).DatabaseUri;
        _server.Put(new Uri(uri, "_design/Conflicts"),
            "{\"views\":{\"Conflicts\":{\"map\":\"function(doc){ if(doc._conflicts) emit(doc._id, doc); }\"}}}");
        db.Conflicts.Resolvers.UseDefaultFor<Person>();
        var id = db.Views.Remote<Person>("people", "byName").Get().Single().Id.ToString("N");
        var other = _server.Send(HttpMethod.Get, new Uri(uri, id));
        other["_rev"] = "1-ffffffffffffffffffffffffffffffff";
        other["SavedDate"] = DateTimeOffset.Now.AddHours(1).ToString("O");
        other["Entity"]["Name"] = "Ada (other device)";
        _server.Send(HttpMethod.Post, new Uri(uri, "_bulk_docs"), new JObject { ["new_edits"] = false, ["docs"] = new JArray(other) }.ToString());
        Assert.NotNull(_server.Send(HttpMethod.Get, new Uri(uri, id + "?conflicts=true"))["_conflicts"]);

        db.ConflictManager.ResolveAll();

        var resolved = _server.Send(HttpMethod.Get, new Uri(uri, id + "?conflicts=true"));
        Assert.Null(resolved["_conflicts"]);
        Assert.Equal("Ada (other device)", db.Get<Person>(id).Name);
    }

    [Fact]
    public async Task RemoteToRemotePush_CopiesTheEntities()
    {
        var source = CreatePeople(("Ada", 36));
        var ada = source.Views.Remote<Person>("people", "byName").Get().Single();
        var targetUri = _server.NewDatabaseUri();
        var target = Park.Databases.GetRemoteDatabase(targetUri, _credentials, GetRemoteDatabaseOptions.CreateIfDoesntExist);
        target.Config.MapId<Person>(p => p.Id);

        await source.Sync.OneShot.PushAsync(targetUri, _credentials).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal("Ada", target.Get<Person>(ada.Id).Name);
    }

    [Fact]
    public void ContinuousPush_KeepsTheServerUpToDate()
    {
        var uri = _server.NewDatabaseUri();
        var remote = Park.Databases.GetRemoteDatabase(uri, _credentials, GetRemoteDatabaseOptions.CreateIfDoesntExist);
        remote.Config.MapId<Person>(p => p.Id);
        var local = _temp.Create();

        using var sync = local.Sync.Continuous.Push(uri, _credentials);
        var ada = new Person { Id = Guid.NewGuid(), Name = "Ada", Age = 36 };
        local.Save(ada);

        var deadline = DateTime.UtcNow.AddSeconds(30);
        Person pushed = null;
        while (!remote.TryGet(ada.Id, out pushed) && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(200);
        }
        Assert.Equal("Ada", pushed?.Name);
        Assert.NotEqual(SynchronizationStatus.Failed, sync.Status);
        sync.Stop();
    }

    [Fact]
    public void GetRemoteDatabase_OfAMissingDatabase_ThrowsUnlessAskedToCreate()
    {
        var uri = _server.NewDatabaseUri();

        Assert.Throws<NoSqlNotFoundException>(() => Park.Databases.GetRemoteDatabase(uri, _credentials));
        Assert.False(Park.Databases.ContainsRemoteDatabase(uri, _credentials));
    }

    [Fact]
    public void BasicAuthentication_RefusesWrongPasswords()
    {
        var uri = _server.NewDatabaseUri();
        Park.Databases.GetRemoteDatabase(uri, _credentials, GetRemoteDatabaseOptions.CreateIfDoesntExist);

        var wrong = new StaticCredentials(CouchServer.Admin, "wrong");
        var e = Assert.Throws<NoSqlException>(() => Park.Databases.ContainsRemoteDatabase(uri, wrong));
        Assert.Contains("Unauthorized", e.InnerException?.Message + e.InnerException?.InnerException?.Message);
    }
}
