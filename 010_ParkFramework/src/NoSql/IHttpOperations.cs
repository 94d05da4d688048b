/*
 * Typed document operations over an ICouchDatabase. Each call takes the target database as an
 * argument, so one instance can serve several databases. Writes take DocumentEntity wrappers, bulk
 * calls return a BulkResponse, and single Delete returns a string.
 */
using ParkFramework.Models;
using ParkFramework.Wrappers;
using System;
using System.Collections.Generic;

namespace ParkFramework.NoSql
{
    interface IHttpOperations
    {
        void Save<T>(ICouchDatabase couchDB, DocumentEntity<T> document) where T : class;
        void SaveLocalVersionOfConflictedDocument<T>(ICouchDatabase couchDB, DocumentEntity<T> document) where T : class;
        BulkResponse BulkSave<T>(ICouchDatabase couchDB, IEnumerable<DocumentEntity<T>> documents) where T : class;
        
        /// <summary>
        /// Reads take a runtime Type and return object rather than a generic T, so callers must
        /// cast the result.
        /// </summary>
        object Get(ICouchDatabase couchDB, string id, string rev, Type entityType);
        object TryGet(ICouchDatabase couchDB, string id, string rev, Type entityType);

        string Delete<T>(ICouchDatabase couchDB, DocumentEntity<T> document) where T : class;
        BulkResponse BulkDelete<T>(ICouchDatabase couchDB, IEnumerable<DocumentEntity<T>> documents) where T : class;
    }
}
