using ParkFramework.Models;

namespace ParkFramework.Tests;

public class TypedViewTests : IDisposable
{
    private readonly ParkTestDatabases _temp = new();

    public void Dispose() => _temp.Dispose();

    private ILocalParkDB CreateWithPeople()
    {
        var db = _temp.Create();
        foreach (var (name, age) in new[] { ("Ada", 36), ("Alan", 41), ("Grace", 85), ("Linus", 54) })
            db.Save(new Person { Id = Guid.NewGuid(), Name = name, Age = age });
        db.Save(new Pet { Code = "rex", Name = "Rex" });
        return db;
    }

    [Fact]
    public void TypedView_EmitsEntitiesByKey()
    {
        var db = CreateWithPeople();
        var byName = db.Views.Create<Person>("byName", (p, emit) => emit(p.Name, p));
        var ages = db.Views.Create<Person, int>("ageByName", (p, emit) => emit(p.Name, p.Age));

        Assert.Equal(new[] { "Ada", "Alan", "Grace", "Linus" }, byName.Get().Select(p => p.Name));
        Assert.Equal(new[] { 85 }, ages.Get("Grace"));
        Assert.Equal(new[] { "Ada", "Linus" }, byName.Get(new[] { "Linus", "Ada" }).Select(p => p.Name));
        Assert.Equal(4, byName.GetCount());
    }

    [Fact]
    public void AllDocs_ReturnsTheEntitiesOfTheGivenIds()
    {
        var db = _temp.Create();
        var ada = new Person { Id = Guid.NewGuid(), Name = "Ada" };
        var alan = new Person { Id = Guid.NewGuid(), Name = "Alan" };
        db.Save(ada);
        db.Save(alan);
        db.Save(new Pet { Code = "rex", Name = "Rex" });

        Assert.Equal(new[] { "Alan" }, db.Views.AllDocs<Person>(alan.Id).Select(p => p.Name));
        Assert.Equal(2, db.Views.AllDocs<Person>(ada.Id, alan.Id).Count);
    }

    [Fact]
    public void OfType_ReturnsTheLiveEntitiesOfThatTypeOnly()
    {
        var db = CreateWithPeople();
        var felix = new Pet { Code = "felix", Name = "Felix" };
        db.Save(felix);
        db.SoftDelete(felix);

        Assert.Equal(new[] { "Rex" }, db.Views.OfType<Pet>().Select(p => p.Name));
        Assert.Equal(4, db.Views.OfType<Person>().Count);
        Assert.True(db.ExistsInCache(db.Views.OfType<Pet>().Single()));
    }

    [Fact]
    public void CompoundView_SelectsByKeyPrefixRangeAndCount()
    {
        var db = CreateWithPeople();
        db.Save(new Person { Id = Guid.NewGuid(), Name = "Ada", Age = 60 });
        var byNameAge = db.Views.CreateCompound<Person>("byNameAge", (p, emit) => emit(new[] { p.Name, p.Age.ToString(), "x" }, p));

        Assert.Equal(5, byNameAge.Get().Count);
        Assert.Equal(new[] { 36, 60 }, byNameAge.Get(new[] { "Ada" }).Select(p => p.Age));
        Assert.Equal(new[] { 60 }, byNameAge.Get(new[] { "Ada" }, "50", "70").Select(p => p.Age));
        Assert.Equal(new[] { "Grace", "Alan" }, byNameAge.Get("Alan", "Grace", 2, false).Select(p => p.Name));
        Assert.Equal(2, byNameAge.GetCount(new[] { "Ada" }, null));
        Assert.Equal(1, byNameAge.GetCount(new[] { "Ada" }, new[] { "60" }));
    }

    [Fact]
    public void CompoundView_RejectsEmptyKeysAndNegativeSkip()
    {
        var view = _temp.Create().Views.CreateCompound<Person>("c", (p, emit) => emit(new[] { p.Name }, p));

        Assert.Throws<ArgumentException>(() => view.Get(Array.Empty<string>()));
        Assert.Throws<ArgumentNullException>(() => view.Get(null, "b"));
        Assert.Throws<ArgumentException>(() => view.Get(new[] { "a" }, "a", "b", -1, 1));
    }

    [Theory]
    [InlineData(-1, null, null)]
    [InlineData(null, "a", null)]
    [InlineData(null, null, "z")]
    public void View_RejectsInvalidOptions(int? limit, string minKey, string maxKey)
    {
        var view = _temp.Create().Views.Create<Person>("byName", (p, emit) => emit(p.Name, p));

        Assert.ThrowsAny<ArgumentException>(() => view.Get(new ViewOptions { Limit = limit, MinKey = minKey, MaxKey = maxKey }));
    }

}
