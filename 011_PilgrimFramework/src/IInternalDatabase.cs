/*
 * Internal extension of IDatabase that adds a total document count, typed reads of local documents
 * by id, deletion of the whole database and asynchronous unloading.
 */
using System.Threading.Tasks;
using DatabaseHelper.Models;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;
using PilgrimFramework.Views;

namespace PilgrimFramework
{
    internal interface IInternalDatabase : IDatabase
    {
        int GetTotalNumberOfDocuments();
        T GetLocalDocument<T>(string localDocumentId);
        void DeleteDatabase();

        Task UnloadDatabaseAsync();
    }
}
