/*
 * Creates a database in a given folder, and lists the database names found in a folder.
 */
using System.Collections.Generic;

namespace ParkFramework.Wrappers
{
    interface ICouch
    {
        ICouchDatabase CreateDatabase(string name, string folder);
        IEnumerable<string> GetAllDatabaseNames(string databaseFolder);
    }
}
