using ParkFramework;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ParkFramework.Tests;

public class Person
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public int Age { get; set; }
}

public class Pet
{
    public string Code { get; set; }
    public string Name { get; set; }
}

public sealed class ParkTestDatabases : IDisposable
{
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "park-tests-" + Guid.NewGuid().ToString("N"));
    private readonly List<IParkDB> _databases = new();

    static ParkTestDatabases()
    {
        Park.Databases.DatabaseFolderName = Folder;
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (Exception)
            {
            }
        };
    }

    public ILocalParkDB Create(string prefix = "park")
    {
        var database = Park.Databases.Get(prefix + Guid.NewGuid().ToString("N")[..12]);
        database.Config.MapId<Person>(p => p.Id);
        database.Config.MapId<Pet>(p => p.Code);
        _databases.Add(database);
        return database;
    }

    public void Dispose()
    {
        foreach (var database in _databases)
        {
            try
            {
                Park.Databases.Delete(database);
            }
            catch (Exception)
            {
            }
        }
    }
}
