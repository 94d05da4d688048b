/*
 * Public contract of a named document store whose documents go in and come out as JSON strings,
 * fetched by id and optionally a revision and GetOptions. Replication is started against a remote
 * Uri with refreshable credentials or against another IDatabase, in either Pull or Push direction,
 * each optionally shaped by ReplicationOptions and returned as an IReplicator. Views are
 * registered with a body action and then observed through status listeners and queried with
 * QueryViewOptions. The rest covers maintenance (purging, compaction, removal of old documents)
 * and sequence inspection.
 */
using System;
using System.Collections.Generic;
using DatabaseHelper.Models;
using Peak.Tools;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;
using PilgrimFramework.Views;

namespace PilgrimFramework
{
    public interface IDatabase
    {
        string Name { get; }

        string Save(string json);

        void SaveLocalVersionOfConflictedDocument(string json);

        string Get(string id);

        string Get(string id, string rev);

        string Get(string id, GetOptions options);

        string Get(string id, string rev, GetOptions options);

        string Delete(string json);

        IReplicator Pull(Uri target, IRefreshableCredentials refreshableCredentials);

        IReplicator Pull(Uri target, IRefreshableCredentials refreshableCredentials, ReplicationOptions replicationOptions);

        IReplicator Push(Uri target, IRefreshableCredentials refreshableCredentials);

        IReplicator Push(Uri target, IRefreshableCredentials refreshableCredentials, ReplicationOptions replicationOptions);

        IReplicator Pull(IDatabase target);

        IReplicator Pull(IDatabase target, ReplicationOptions replicationOptions);

        IReplicator Push(IDatabase target);

        IReplicator Push(IDatabase target, ReplicationOptions replicationOptions);

        void CreateAllDocView();

        /// <summary>
        /// The body action is given a string and an Emit delegate, through which it reports
        /// key/value string pairs into the view.
        /// </summary>
        void CreateView(string name, Action<string, Emit> bodyAction);

        void CreateView(string name, string version, Action<string, Emit> bodyAction);

        void ListenViewStatusChanged(string name, Action<ViewStatus> status);

        /// <summary>
        /// Counterpart of ListenViewStatusChanged for the same view name and callback.
        /// </summary>
        void StopListeningViewStatusChanged(string name, Action<ViewStatus> status);

        ViewStatus GetViewStatus(string name);

        ViewResult QueryView(string name);

        ViewResult QueryView(string name, QueryViewOptions options);

        int QueryViewCount(string name, QueryViewOptions options);

        string QueryViewAsString(string name, QueryViewOptions options);

        /// <summary>
        /// Each pair holds a string key together with an array of strings.
        /// </summary>
        void Purge(IEnumerable<KeyValuePair<string, string[]>> idsToPurge);

        /// <summary>
        /// Takes two callbacks, named for before and after each page is compacted.
        /// </summary>
        void Compact(Action beforePageCompacted, Action afterPageCompacted);

        /// <summary>
        /// The first argument is a timeout in seconds, the second an age threshold in days.
        /// </summary>
        void PurgeOldDocuments(int secondsBeforeTimingOut, int daysForDocumentsToBeConsideredOld);
        
        string UpdateUniqueId();

        Dictionary<string, string[]> GetRevsDiff(Uri databaseUri, IRefreshableCredentials refreshableCredentials);

        long GetMaxSequence();

        /// <summary>
        /// Returns one long sequence value per string key.
        /// </summary>
        Dictionary<string, long> GetViewsSequence();
    }
}
