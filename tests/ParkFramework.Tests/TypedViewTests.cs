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
}
