using Peak.Tools;
using PilgrimFramework.Models;

namespace PilgrimFramework.Tests;

[Collection(CouchServerCollection.Name)]
public class FilteredReplicationTests : IDisposable
{
    private readonly CouchServer _server;
    private readonly TempDatabases _temp = new();
    private readonly IRefreshableCredentials _credentials = new StaticCredentials();

    public FilteredReplicationTests(CouchServer server)
    {
        _server = server;
    }

    public void Dispose() => _temp.Dispose();

    private static ReplicationOptions Options(bool continuous, string filterName, string type, string filterView) =>
        new(continuous, false, RefreshRate.Instant, filterName, type == null ? null : new Dictionary<string, string> { { "Type", type } },
            null, filterView, null, null, null, null, null, null);

    [Theory]
    [InlineData("Filters/ByType", null)]
    [InlineData(null, "Filters/TypeA")]
    public void Pull_WithAFilterOrAView_TakesOnlyTheDocumentsItSelects(string filterName, string filterView)
    {
        var remote = _server.CreateDatabaseWithFilters();
        _server.Put(remote, "a", "{\"Type\":\"A\"}");
        _server.Put(remote, "b", "{\"Type\":\"B\"}");
        _server.Put(remote, "c", "{\"Type\":\"A\"}");
        var local = _temp.Create();

        using (local.Pull(remote, _credentials, Options(false, filterName, "A", filterView)).RunOnce())
        {
        }

        Assert.NotNull(local.Get("a"));
        Assert.NotNull(local.Get("c"));
        Assert.Null(local.Get("b"));
        Assert.Null(local.Get("_design/Filters"));
    }

    [Fact]
    public void ContinuousPull_WithAFilter_FollowsNewMatchingDocuments()
    {
        var remote = _server.CreateDatabaseWithFilters();
        _server.Put(remote, "a", "{\"Type\":\"A\"}");
        var local = _temp.Create();

        using var pull = local.Pull(remote, _credentials, Options(true, "Filters/ByType", "A", null));
        ReplicationWait.WaitFor(() => local.Get("a") != null);
        _server.Put(remote, "b", "{\"Type\":\"B\"}");
        _server.Put(remote, "c", "{\"Type\":\"A\"}");
        ReplicationWait.WaitFor(() => local.Get("c") != null);

        Assert.Null(local.Get("b"));
        Assert.NotEqual(ReplicationStatus.Failed, pull.Status);
    }

    [Fact]
    public void OtherFilterParameters_KeepTheirOwnCheckpoint()
    {
        var remote = _server.CreateDatabaseWithFilters();
        _server.Put(remote, "a", "{\"Type\":\"A\"}");
        _server.Put(remote, "b", "{\"Type\":\"B\"}");
        var local = _temp.Create();

        using var pullA = local.Pull(remote, _credentials, Options(false, "Filters/ByType", "A", null)).RunOnce();
        using var pullB = local.Pull(remote, _credentials, Options(false, "Filters/ByType", "B", null)).RunOnce();

        Assert.NotEqual(pullA.CheckpointId, pullB.CheckpointId);
        Assert.NotNull(local.Get("b"));
    }
}
