/*
 * Replicates between two remote databases by handing Pilgrim the URIs in the right order for each
 * direction. The base wrapper receives the target, credentials, direction and options and calls
 * the two factory methods, while this class supplies the database's own URI.
 */
using System;
using PilgrimFramework;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;
using Peak.Tools;
using ParkFramework.Models;

namespace ParkFramework.Wrappers.RemoteCouchDBWrapper
{
    internal class RemoteReplicator : ReplicatorWrapper
    {
        public RemoteReplicator(Uri databaseUri, Uri remoteTarget, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncDirection direction, ImmutableSyncOptions options)
            : base(remoteTarget, sourceCredentials, targetCredentials, direction, options)
        {
            DatabaseUri = databaseUri;
        }

        private Uri DatabaseUri { get; }

        /// <summary>
        /// Pull copies from the remote target into this database, so the target is the source
        /// argument.
        /// </summary>
        protected override IReplicator CreatePullReplicator(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, ReplicationOptions replicationOptions)
        {
            return Pilgrim.ReplicateRemoteToRemote(target, DatabaseUri, sourceCredentials, targetCredentials, replicationOptions);
        }

        /// <summary>
        /// Push reverses the order, with this database as the source and the remote target as the
        /// destination.
        /// </summary>
        protected override IReplicator CreatePushReplicator(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, ReplicationOptions replicationOptions)
        {
            return Pilgrim.ReplicateRemoteToRemote(DatabaseUri, target, sourceCredentials, targetCredentials, replicationOptions);
        }
    }
}
