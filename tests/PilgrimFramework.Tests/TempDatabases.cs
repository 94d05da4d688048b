using PilgrimFramework;

namespace PilgrimFramework.Tests;

public sealed class TempDatabases : IDisposable
{
    private readonly List<IDatabase> _databases = new();

    public TempDatabases()
    {
        Folder = Path.Combine(Path.GetTempPath(), "pilgrim-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
    }

    public string Folder { get; }

    public IDatabase Create(string prefix = "db")
    {
        var database = Pilgrim.GetDatabase(prefix + Guid.NewGuid().ToString("N")[..12], Folder);
        _databases.Add(database);
        return database;
    }

    public void Dispose()
    {
        foreach (var database in _databases)
        {
            try
            {
                Pilgrim.DeleteDatabase(database);
            }
            catch (Exception)
            {
            }
        }
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (Exception)
        {
        }
    }
}
