/*
 * Shared cache of equalized lists keyed by trimmed id, filled from the current local database by
 * GetList or from the company's remote database by GetListRemote. ResetCache empties both the
 * cache and the record of remote attempts.
 */
using Peak.Tools;
using Obberio.Models;
using Obberio.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio
{
    public class ParkEqualizedListProvider : IEqualizedListProvider
    {
        private static readonly ParkEqualizedListProvider Singleton = new ParkEqualizedListProvider();
        public static ParkEqualizedListProvider Instance => Singleton;
        private Dictionary<string, EqualizedList> CachedEqualizedList { get; set; }

        /// <summary>
        /// Ids already tried remotely; each is fetched remotely at most once until ResetCache, even
        /// when that attempt found nothing.
        /// </summary>
        private HashSet<string> RemoteCheckedIds { get; set; }

        public ParkEqualizedListProvider()
        {
            CachedEqualizedList = new Dictionary<string, EqualizedList>();
            RemoteCheckedIds = new HashSet<string>();
        }

        public void ResetCache()
        {
            CachedEqualizedList.Clear();
            RemoteCheckedIds.Clear();
        }

        public EqualizedList GetList(string id)
        {
            return GetList(id, ParkFramework.Park.Databases.Current);
        }

        public EqualizedList GetListRemote(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            id = Peak.Tools.EqualizedListParsingUtils.TrimmedFormat(id);
            // A null cached by a local miss is not returned here, so the remote database is still
            // tried for that id.
            if (CachedEqualizedList.TryGetValue(id, out var cached) && cached is not null)
            {
                return cached;
            }

            if (RemoteCheckedIds.Contains(id))
            {
                // Already tried and failed this session; avoid another remote call.
                return null;
            }

            // Marked before the call, so a not-found or offline result is not retried; other
            // exceptions propagate with the id still marked.
            RemoteCheckedIds.Add(id);

            try
            {
                var remoteDatabase = ParkHelper.Instance.GetRemoteCompanyDatabase(
                    ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId,
                    ApplicationProvider.Instance.RefreshableCredentials);
                var list = remoteDatabase.Get<EqualizedList>(id);
                CachedEqualizedList[id] = list;
                return list;
            }
            catch (ParkFramework.Exceptions.NoSqlNotFoundException)
            {
                return null;
            }
            catch (Exception ex) when (ex.IsDueToOffline())
            {
                return null;
            }
        }

        private EqualizedList GetList(string id, ParkFramework.IParkDB database)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            id = Peak.Tools.EqualizedListParsingUtils.TrimmedFormat(id);
            // Local misses are cached as null, so a missing list is looked up only once;
            // exceptions other than not-found propagate and nothing is cached.
            if (!CachedEqualizedList.ContainsKey(id))
            {
                EqualizedList list = null;
                try
                {
                    list = database.Get<EqualizedList>(id); // Might throw exception
                }
                catch (ParkFramework.Exceptions.NoSqlNotFoundException)
                {
                    // The equalized list does not exist
                }

                CachedEqualizedList.Add(id, list);
            }

            return CachedEqualizedList[id];
        }
    }
}
