using ParkFramework;

namespace Obberio.Tests
{
    /// <summary>
    /// Tests on local Park databases run alone, after the parallel ones, in one folder for the run. Park refuses to move its
    /// folder while a database is open, so a folder another test already opened databases in is kept.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class LocalDatabasesCollection
    {
        public const string Name = "Local databases";

        private static readonly string Folder = Directory.CreateTempSubdirectory("paperless-sync-").FullName;

        public static void UseTestFolder()
        {
            try
            {
                Park.Databases.DatabaseFolderName = Folder;
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
