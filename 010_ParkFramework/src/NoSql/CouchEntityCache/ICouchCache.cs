/*
 * Disposable cache of weak entity wrappers. Entries are looked up by entity object, the cache can
 * be transferred into another cache, and it is told which document ids were purged.
 */
using System;
using System.Collections.Generic;

namespace ParkFramework.NoSql.CouchEntityCache
{
    interface ICouchCache : IDisposable
    {
        void Add(CouchWeakEntity weakEntity);
        CouchWeakEntity Get(object entity);
        void TransferToCache(ICouchCache cache);
        void SetDocIdsPurged(IEnumerable<string> ids);
    }
}
