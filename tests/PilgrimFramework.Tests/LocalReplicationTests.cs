using Newtonsoft.Json.Linq;
using PilgrimFramework.Models;

namespace PilgrimFramework.Tests;

public class LocalReplicationTests : IDisposable
{
    private readonly TempDatabases _temp = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public void PushThenPull_MovesDocumentsAndRevisionHistory()
    {
        var source = _temp.Create("source");
        var target = _temp.Create("target");
        var rev1 = source.Save("{\"_id\":\"a\",\"Value\":1}");
        var rev2 = source.Save($"{{\"_id\":\"a\",\"_rev\":\"{rev1}\",\"Value\":2}}");
        source.Save("{\"_id\":\"b\",\"Value\":1}");

        using (var push = source.Push(target).RunOnce())
        {
            Assert.Equal(source.GetMaxSequence(), push.LastSequence);
        }

        Assert.Equal(rev2, (string)JObject.Parse(target.Get("a"))["_rev"]);
        Assert.Equal(new[] { rev2.Substring(2), rev1.Substring(2) },
            JObject.Parse(target.Get("a", GetOptions.GetRevs()))["_revisions"]["ids"].Values<string>());
        Assert.NotNull(target.Get("b"));

        var rev3 = target.Save($"{{\"_id\":\"a\",\"_rev\":\"{rev2}\",\"Value\":3}}");
        target.Delete(target.Get("b"));
        using (source.Pull(target).RunOnce())
        {
        }

        Assert.Equal(rev3, (string)JObject.Parse(source.Get("a"))["_rev"]);
        Assert.Null(source.Get("b"));
    }

    [Fact]
    public void SecondPush_StartsFromTheCheckpoint()
    {
        var source = _temp.Create("source");
        var target = _temp.Create("target");
        source.Save("{\"_id\":\"a\"}");
        using (source.Push(target).RunOnce())
        {
        }
        var checkpoint = source.GetMaxSequence();

        source.Save("{\"_id\":\"b\"}");
        using var second = source.Push(target);
        Assert.Contains(checkpoint, second.GetCheckpointSequences(false));
        second.RunOnce();

        Assert.Equal(source.GetMaxSequence(), second.LastSequence);
        Assert.NotNull(target.Get("b"));
    }

    [Fact]
    public void ConcurrentEdits_BecomeConflicts_WithTheSameWinnerOnBothSides()
    {
        var left = _temp.Create("left");
        var right = _temp.Create("right");
        var rev1 = left.Save("{\"_id\":\"a\",\"Value\":0}");
        using (left.Push(right).RunOnce())
        {
        }

        var leftRev = left.Save($"{{\"_id\":\"a\",\"_rev\":\"{rev1}\",\"Value\":1}}");
        var rightRev = right.Save($"{{\"_id\":\"a\",\"_rev\":\"{rev1}\",\"Value\":2}}");
        using (left.Push(right).RunOnce())
        {
        }
        using (left.Pull(right).RunOnce())
        {
        }

        var winner = DatabaseHelper.RevisionHelper.GetWinningRevision(new[] { leftRev, rightRev });
        var loser = winner == leftRev ? rightRev : leftRev;
        foreach (var db in new[] { left, right })
        {
            var document = JObject.Parse(db.Get("a", GetOptions.GetConflicts()));
            Assert.Equal(winner, (string)document["_rev"]);
            Assert.Equal(new[] { loser }, document["_conflicts"].Values<string>());
        }

        right.Delete($"{{\"_id\":\"a\",\"_rev\":\"{loser}\"}}");
        Assert.Null(JObject.Parse(right.Get("a", GetOptions.GetConflicts()))["_conflicts"]);
    }
}
