using System.Net.Http.Headers;
using System.Text;
using Obberio.Tests;
using Peak.Tools;
using PilgrimFramework.Models;

namespace PilgrimFramework.Tests;

/// <summary>
/// A server of its own whose database only its member may open (admin "pilgrim", password "secret").
/// </summary>
public sealed class SecuredCouchServer : IDisposable
{
    public const string User = "pilgrim";
    public const string Password = "secret";

    public SecuredCouchServer()
    {
        Server = new CouchServer(LocalServer.StartCouchDb());
        Database = Server.CreateDatabase();
        Server.Put(Database, "seed", "{\"Value\":1}");
        Server.Send(HttpMethod.Put, new Uri(Server.Uri, "_config/admins/" + User), $"\"{Password}\"");
        Server.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password)));
        Server.Put(Database, "_security", $"{{\"admins\":{{\"names\":[]}},\"members\":{{\"names\":[\"{User}\"]}}}}");
    }

    public CouchServer Server { get; }

    public Uri Database { get; }

    public void Dispose() => Server.Dispose();
}

public class AuthenticationTests : IClassFixture<SecuredCouchServer>, IDisposable
{
    private readonly SecuredCouchServer _secured;
    private readonly TempDatabases _temp = new();

    public AuthenticationTests(SecuredCouchServer secured)
    {
        _secured = secured;
    }

    public void Dispose() => _temp.Dispose();

    [Fact]
    public void PushAndPull_SendTheUsersPassword()
    {
        var credentials = new StaticCredentials(SecuredCouchServer.User, SecuredCouchServer.Password);
        var local = _temp.Create();
        local.Save("{\"_id\":\"pushed\"}");

        using (local.Push(_secured.Database, credentials).RunOnce())
        {
        }
        using (local.Pull(_secured.Database, credentials).RunOnce())
        {
        }

        Assert.NotNull(local.Get("seed"));
        Assert.NotNull(_secured.Server.Get(_secured.Database, "pushed")["_rev"]);
    }

    [Theory]
    [InlineData(null, null)]
    [InlineData(SecuredCouchServer.User, "wrong")]
    public void PushAndPull_WithoutTheRightPassword_AreRefused(string user, string password)
    {
        var credentials = new StaticCredentials(user, password);
        var local = _temp.Create();
        local.Save("{\"_id\":\"refused\"}");

        using var push = local.Push(_secured.Database, credentials);
        ReplicationWait.WaitFor(() => push.Status == ReplicationStatus.Failed);
        var pullError = Record.Exception(() => local.Pull(_secured.Database, credentials));

        Assert.True(push.Error.IsDueToAuthentication());
        Assert.True(pullError.IsDueToAuthentication());
        Assert.Null(local.Get("seed"));
        Assert.Equal("not_found", (string)_secured.Server.Get(_secured.Database, "refused")["error"]);
    }
}
