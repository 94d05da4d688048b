using System.Net.Http.Headers;
using System.Text;
using Obberio.Tests;
using ParkFramework.Facades;
using Peak.Tools;

namespace ParkFramework.Tests;

public sealed class CouchServer : IDisposable
{
    private readonly LocalServer _server = LocalServer.StartCouchDb();
    private readonly HttpClient _client = new();

    public Uri NewDatabaseUri() => new Uri(_server.Uri, "park" + Guid.NewGuid().ToString("N")[..12] + "/");

    public void Put(Uri uri, string json)
    {
        using var request = new HttpRequestMessage(HttpMethod.Put, uri) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        _client.Send(request).EnsureSuccessStatusCode();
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
    private readonly IRefreshableCredentials _credentials = new StaticCredentials();

    public RemoteDatabaseTests(CouchServer server)
    {
        _server = server;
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
}
