using ParkFramework.Models;
using PilgrimFramework;
using GetOptions = PilgrimFramework.Models.GetOptions;
using PilgrimFramework.Replication;
using PilgrimFramework.Tests;

namespace ParkFramework.Tests;

public class ConflictTests : IDisposable
{
    private readonly ParkTestDatabases _temp = new();

    public void Dispose() => _temp.Dispose();

    private static IDatabase Store(IParkDB db) => Pilgrim.GetDatabase(db.Name, Park.Databases.GetDatabaseFolderPath());

    private static void Replicate(IReplicator replicator)
    {
        using (replicator)
        {
            replicator.RunOnce();
        }
    }

    private (ILocalParkDB, Guid) CreateConflict(Action<ILocalParkDB> setup)
    {
        var left = _temp.Create("left");
        var right = _temp.Create("right");
        setup(left);
        var person = new Person { Id = Guid.NewGuid(), Name = "Ada", Age = 1 };
        left.Save(person);
        Replicate(Store(left).Push(Store(right)));

        left.Replace(left.Get<Person>(person.Id), new Person { Id = person.Id, Name = "Left", Age = 2 });
        Thread.Sleep(20);
        right.Replace(right.Get<Person>(person.Id), new Person { Id = person.Id, Name = "Right", Age = 3 });
        Replicate(Store(left).Pull(Store(right)));
        Assert.NotNull(Newtonsoft.Json.Linq.JObject.Parse(Store(left).Get(person.Id.ToString("N"), GetOptions.GetConflicts()))["_conflicts"]);
        return (left, person.Id);
    }

    [Fact]
    public void DefaultResolver_KeepsTheLastSavedVersion()
    {
        var (db, id) = CreateConflict(d => d.Conflicts.Resolvers.UseDefaultFor<Person>());

        db.ConflictManager.ResolveAll();

        Assert.Equal("Right", db.Get<Person>(id).Name);
        Assert.Null(Newtonsoft.Json.Linq.JObject.Parse(Store(db).Get(id.ToString("N"), GetOptions.GetConflicts()))["_conflicts"]);
    }

    [Fact]
    public void TypeResolver_DecidesTheMergedVersion()
    {
        var (db, id) = CreateConflict(d => d.Conflicts.Resolvers.Setup<Person>(versions =>
        {
            var all = versions.Select(v => v.Entity).ToArray();
            return new ResolvedDocument<Person>(new Person { Id = all[0].Id, Name = "Merged", Age = all.Sum(p => p.Age) });
        }));

        db.ConflictManager.ResolveAll();

        var merged = db.Get<Person>(id);
        Assert.Equal("Merged", merged.Name);
        Assert.Equal(5, merged.Age);
    }

    private static bool HasConflicts(IParkDB db, Guid id) =>
        Newtonsoft.Json.Linq.JObject.Parse(Store(db).Get(id.ToString("N"), GetOptions.GetConflicts()))["_conflicts"] != null;

    [Fact]
    public void TypeResolver_ReturningDeleted_DeletesEveryVersion()
    {
        var (db, id) = CreateConflict(d => d.Conflicts.Resolvers.Setup<Person>(_ => ResolvedDocument<Person>.Deleted));

        db.ConflictManager.ResolveAll();

        Assert.False(db.TryGet<Person>(id, out _));
        Assert.True(db.Exists(id.ToString("N"), false));
    }

    [Fact]
    public void TypeResolver_ReturningNothing_LeavesTheConflictForLater()
    {
        var (db, id) = CreateConflict(d => d.Conflicts.Resolvers.Setup<Person>(_ => null));

        db.ConflictManager.ResolveAll();

        Assert.True(HasConflicts(db, id));
    }

    [Fact]
    public void ContinuousResolveAll_ResolvesInTheBackground()
    {
        var (db, id) = CreateConflict(d => d.Conflicts.Resolvers.UseDefaultFor<Person>());

        db.ConflictManager.StartContinuousResolveAll();
        try
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (HasConflicts(db, id) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
        }
        finally
        {
            db.ConflictManager.StopContinuousResolveAll();
        }

        Assert.False(HasConflicts(db, id));
        Assert.Equal("Right", db.Get<Person>(id).Name);
    }

    [Fact]
    public void ContinuousResolveAll_StartedAgainAfterItFailed_ResolvesInTheBackground()
    {
        var (db, id) = CreateConflict(_ => { });
        db.ConflictManager.StartContinuousResolveAll();
        Thread.Sleep(3000);

        db.Conflicts.Resolvers.UseDefaultFor<Person>();
        db.ConflictManager.StartContinuousResolveAll();
        try
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (HasConflicts(db, id) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
        }
        finally
        {
            db.ConflictManager.StopContinuousResolveAll();
        }

        Assert.False(HasConflicts(db, id));
    }
}
