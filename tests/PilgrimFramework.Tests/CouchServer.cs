using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Obberio.Tests;

namespace PilgrimFramework.Tests;

public sealed class CouchServer : IDisposable
{
    private readonly LocalServer _server = LocalServer.StartCouchDb();
    private readonly HttpClient _client = new();

    public Uri Uri => _server.Uri;

    public Uri CreateDatabase()
    {
        var uri = new Uri(Uri, "db" + Guid.NewGuid().ToString("N")[..12] + "/");
        Send(HttpMethod.Put, uri, null);
        return uri;
    }

    public JObject Send(HttpMethod method, Uri uri, string json)
    {
        using var request = new HttpRequestMessage(method, uri);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        if (json != null)
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        using var response = _client.Send(request);
        var body = response.Content.ReadAsStringAsync().Result;
        return JObject.Parse(body);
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
