/*
 * Internal composite key that identifies a replicator by source replicable, target replicable and
 * checkpoint id. Construction rejects a null source or target and a null or empty checkpoint id,
 * so Equals and GetHashCode can dereference all three parts without null checks. Equality requires
 * all three parts to match, and the hash is built from the same three parts, so equal keys land in
 * the same dictionary or set bucket.
 */
using PilgrimFramework.Replication;
using System;

namespace PilgrimFramework.Models
{
    internal class ReplicatorKey
    {
        public ReplicatorKey(IReplicable source, IReplicable target, string checkpointId)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (String.IsNullOrEmpty(checkpointId))
            {
                throw new ArgumentNullException("checkpointId");
            }

            Source = source;
            Target = target;
            CheckpointId = checkpointId;
        }

        private IReplicable Source { get; }
        private IReplicable Target { get; }
        private string CheckpointId { get; }

        public override bool Equals(object obj)
        {
            var key = obj as ReplicatorKey;
            if (key == null)
            {
                return false;
            }
            // Source and Target use IReplicable's Equals; CheckpointId uses ordinal string
            // equality.
            return Source.Equals(key.Source) && Target.Equals(key.Target) && CheckpointId.Equals(key.CheckpointId);
        }

        /// <summary>
        /// The hashes are summed as a long so the addition cannot overflow, and the remainder by
        /// int.MaxValue fits back into an int. For example, 2,000,000,000 + 2,000,000,000 + 5 =
        /// 4,000,000,005, and 4,000,000,005 % 2,147,483,647 = 1,852,516,358.
        /// </summary>
        public override int GetHashCode()
        {
            // We could EJust use a combine as some is doing but why risk an exception in check.
            // This is also a case not supported by our code.
            return (int)((Source.GetHashCode() + (long)Target.GetHashCode() + CheckpointId.GetHashCode()) % int.MaxValue);
        }
    }
}
