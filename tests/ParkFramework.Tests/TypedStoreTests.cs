using ParkFramework.Exceptions;
using ParkFramework.Models;

namespace ParkFramework.Tests;

public class TypedStoreTests : IDisposable
{
    private readonly ParkTestDatabases _temp = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public void SaveGetReplaceDelete_RoundTripsTypedEntities()
    {
        var db = _temp.Create();
        var person = new Person { Id = Guid.NewGuid(), Name = "Ada", Age = 36 };

        db.Save(person);
        Assert.Equal("Ada", db.Get<Person>(person.Id).Name);
        Assert.True(db.ExistsInCache(person));

        var document = db.GetDocumentEntity<Person>(person.Id.ToString("N"));
        Assert.Equal(typeof(Person).FullName, document.EntityType);
        Assert.StartsWith("1-", document.Rev);
        Assert.Equal("Ada", document.Entity.Name);

        var older = new Person { Id = person.Id, Name = "Ada L.", Age = 37 };
        var replaced = db.Replace(person, older);
        Assert.Equal(37, db.Get<Person>(person.Id).Age);
        Assert.StartsWith("2-", db.GetDocumentEntity<Person>(person.Id.ToString("N")).Rev);

        Assert.True(db.Delete(replaced));
        Assert.False(db.TryGet<Person>(person.Id, out _));
        Assert.False(db.Exists(person.Id.ToString("N"), true));
        Assert.True(db.Exists(person.Id.ToString("N"), false));
    }

    [Fact]
    public void SoftDelete_HidesTheEntityUnlessAskedFor()
    {
        var db = _temp.Create();
        var pet = new Pet { Code = "rex", Name = "Rex" };
        db.Save(pet);

        Assert.True(db.SoftDelete(pet));

        Assert.False(db.TryGet<Pet>("rex", out _));
        Assert.True(db.TryGet<Pet>("rex", true, out var softDeleted));
        Assert.Equal("Rex", softDeleted.Name);
        Assert.True(db.Exists("rex", false));
        Assert.False(db.Exists("rex", true));
    }

    [Fact]
    public void SoftDeleted_TryGetThenSave_StaysSoftDeleted()
    {
        var db = _temp.Create();
        db.Save(new Pet { Code = "rex", Name = "Rex" });
        db.SoftDelete(db.Get<Pet>("rex"));

        Assert.True(db.TryGet<Pet>("rex", true, out var softDeleted));
        softDeleted.Name = "Rex II";
        db.Save(softDeleted);

        Assert.False(db.TryGet<Pet>("rex", out _));
    }

    [Fact]
    public void TryGet_OfADocumentStoredUnderALegacyName_ReturnsIt()
    {
        var db = _temp.Create();
        PilgrimFramework.Pilgrim.GetDatabase(db.Name, Park.Databases.GetDatabaseFolderPath())
            .Save("{\"_id\":\"rex\",\"EntityType\":\"Zoo.Animal\",\"Entity\":{\"Code\":\"rex\",\"Name\":\"Rex\"}}");

        Assert.True(db.TryGet<Animal>("rex", out var animal));
        Assert.Equal("Rex", animal.Name);
    }

    [Fact]
    public void Get_OfAnotherTypeOrMissingId_Throws()
    {
        var db = _temp.Create();
        db.Save(new Pet { Code = "rex", Name = "Rex" });

        Assert.ThrowsAny<Exception>(() => db.Get<Person>("rex"));
        Assert.Throws<NoSqlNotFoundException>(() => db.Get<Pet>("felix"));
        Assert.Throws<NotImplementedException>(() => db.BulkSave(new[] { new Pet { Code = "a" } }));
    }

    [Fact]
    public void Purge_RemovesTheEntityCompletely()
    {
        var db = _temp.Create();
        var pet = new Pet { Code = "rex", Name = "Rex" };
        db.Save(pet);

        db.Purge(new[] { pet });

        Assert.False(db.Exists("rex", false));
        Assert.False(db.TryGet<Pet>("rex", true, out _));
    }

    [Fact]
    public void Replace_BreakingTheRules_Throws()
    {
        var db = _temp.Create();
        var person = new Person { Id = Guid.NewGuid(), Name = "Ada" };
        db.Save(person);

        Assert.Throws<IdChangedException>(() => db.Replace(person, new Person { Id = Guid.NewGuid(), Name = "Ada" }));
        Assert.Throws<InvalidOperationException>(() => db.Replace(new Person { Id = Guid.NewGuid() }, new Person()));
        Assert.Throws<InvalidOperationException>(() => db.Replace<object>(person, new Pet { Code = "rex" }));
        Assert.Equal("Ada", db.Get<Person>(person.Id).Name);
    }

    [Fact]
    public void SaveAndDelete_OfUnsavableOrUnknownEntities_AreRefused()
    {
        var db = _temp.Create();

        Assert.Throws<ArgumentException>(() => db.Save("text"));
        Assert.Throws<ArgumentNullException>(() => db.BulkSave(new Person[] { null }));
        Assert.False(db.Delete(new Person { Id = Guid.NewGuid() }));
    }
}

[LegacyName("Zoo.Animal")]
public class Animal
{
    public string Code { get; set; }
    public string Name { get; set; }
}
