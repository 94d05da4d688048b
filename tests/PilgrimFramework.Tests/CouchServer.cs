using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Obberio.Tests;

namespace PilgrimFramework.Tests;

public sealed class CouchServer : IDisposable
{
    private readonly LocalServer _server;
    private readonly HttpClient _client = new();

    public CouchServer() : this(LocalServer.StartCouchDb())
    {
    }

    internal CouchServer(LocalServer server)
    {
        _server = server;
    }

    public Uri Uri => _server.Uri;

    public int Port => _server.Port;

    public AuthenticationHeaderValue Authorization { get; set; }

    public Uri CreateDatabase()
    {
        var uri = new Uri(Uri, "db" + Guid.NewGuid().ToString("N")[..12] + "/");
        Send(HttpMethod.Put, uri, null);
        return uri;
    }

    public Uri CreateDatabaseWithFilters()
    {
        var uri = CreateDatabase();
        Put(uri, "_design/Filters", """
            {"filters":{"ByType":"function(doc, req) { return doc.Type === req.query.Type; }"},
             "views":{"TypeA":{"map":"function(doc) { if (doc.Type === 'A') { emit(doc._id, null); } }"}}}
            """);
        return uri;
    }

    public JObject Send(HttpMethod method, Uri uri, string json)
    {
        using var request = new HttpRequestMessage(method, uri);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.Authorization = Authorization;
        if (json != null)
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        using var response = _client.Send(request);
        var body = response.Content.ReadAsStringAsync().Result;
        return body.StartsWith('{') ? JObject.Parse(body) : new JObject { ["value"] = body };
    }

    public JObject Get(Uri database, string path) => Send(HttpMethod.Get, new Uri(database, path), null);

    public JObject Put(Uri database, string path, string json) => Send(HttpMethod.Put, new Uri(database, path), json);

    public void Dispose()
    {
        _client.Dispose();
        _server.Dispose();
    }
}

[CollectionDefinition(Name)]
public class CouchServerCollection : ICollectionFixture<CouchServer>
{
    public const string Name = "CouchDB server";
}
