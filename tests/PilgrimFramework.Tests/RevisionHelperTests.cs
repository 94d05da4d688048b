using DatabaseHelper;
using DatabaseHelper.Models;

namespace PilgrimFramework.Tests;

public class RevisionHelperTests
{
    [Fact]
    public void GenerateRevision_IsNextLevelAndMd5OfTheJson()
    {
        Assert.Equal("3-900150983cd24fb0d6963f7d28e17f72", RevisionHelper.GenerateRevision("abc", 2));
    }

    [Fact]
    public void WinningRevision_ComparesLevelsAsNumbersThenHashes()
    {
        Assert.Equal("10-aaa", RevisionHelper.GetWinningRevision(new[] { "9-fff", "10-aaa", "2-zzz" }));
        Assert.Equal("2-bbb", RevisionHelper.GetWinningRevision(new[] { "2-abc", "2-bbb" }));
        Assert.True(RevisionComparer.Instance.Compare("10-a", "9-b") > 0);
    }

    [Theory]
    [InlineData(null, "0-1")]
    [InlineData("0-1", "0-2")]
    [InlineData("0-41", "0-42")]
    public void LocalDocumentRevisions_Count(string current, string next)
    {
        Assert.Equal(next, RevisionHelper.GenerateLocalDocumentNextRevision(current));
    }

    [Theory]
    [InlineData("1-abc", true)]
    [InlineData("12-abc", true)]
    [InlineData("abc", false)]
    [InlineData("x-abc", false)]
    [InlineData("1-", false)]
    [InlineData("", false)]
    public void IsValid(string revision, bool expected)
    {
        Assert.Equal(expected, RevisionHelper.IsValid(revision));
    }

    [Fact]
    public void History_RoundTripsBetweenRevisionsAndHashes()
    {
        var revisions = new Revisions();
        revisions.SetNewestRevision("1-aaa");
        revisions.SetNewestRevision("2-bbb");

        Assert.Equal(2, revisions.Start);
        Assert.Equal(new[] { "2-bbb", "1-aaa" }, RevisionHelper.GetHistoryHashFormat(revisions));
        Assert.Equal((2L, "bbb"), RevisionHelper.Split("2-bbb"));
    }

    [Fact]
    public void ChangesOrder_PutsLiveRevisionsFirstNewestFirst()
    {
        var changes = new[] { Change("3-aaa", true), Change("2-bbb", false), Change("4-ccc", false), Change("4-ddd", false) };

        Assert.Equal(new[] { "4-ddd", "4-ccc", "2-bbb", "3-aaa" }, RevisionHelper.OrderRevisionsForChanges(changes));
    }

    private static IChangesRevision Change(string revision, bool deleted) => new ChangeRevision { Revision = revision, IsDeleted = deleted };

    private class ChangeRevision : IChangesRevision
    {
        public string Revision { get; set; }
        public bool IsDeleted { get; set; }
    }
}
