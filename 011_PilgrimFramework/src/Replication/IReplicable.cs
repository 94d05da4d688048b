using System;
using DatabaseHelper.Models;
using PilgrimFramework.Models;
using System.Collections.Generic;

namespace PilgrimFramework.Replication
{
    /// <summary>
    /// Either side of a replication implements this. ReplicatorKey compares replicables with Equals
    /// and hashes them with GetHashCode, so an implementation must keep the two consistent or keys
    /// will not match. Revision diffs, document loads and document replication all pass Sequencable
    /// batches, so each batch keeps its SequenceRange with its items. LoadDocument returns the same
    /// batch type that ReplicateDocuments accepts, so one side's loaded documents can go straight
    /// to the other side. Checkpoints are read and written by id, and LastSequence reports only the
    /// end of the last processed range.
    /// </summary>
    internal interface IReplicable : IEquatable<IReplicable>, IDisposable
    {
        string Name { get; }
        Uri Address { get; }
        /// <summary>
        /// Alongside Name and Address, this gives each replicable a string identity.
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// Returns the sequence checkpoint with the given Id from the database.
        /// </summary>
        /// <param name="checkpointId">The id of the checkpoint to obtain.</param>
        /// <returns>The sequence checkpoint with the given Id.</returns>
        SequenceCheckpoint GetLastSequenceCheckpoint(string checkpointId);

        /// <summary>
        /// Returns the sequence checkpoint with the given Id from the database as well as a fla
        ///  telling if it's the checkpoint at cold start.
        /// </summary>
        /// <param name="checkpointId">The id of the checkpoint to obtain.</param>
        /// <returns>The tuple with the sequence checkpoint with the given Id and the is cold start flag.</returns>
        SequenceCheckpointWithIsColdStart GetLastSequenceCheckpointAndIsColdStart(string checkpointId);

        /// <summary>
        /// Updates the sequence checkpoint in the database.
        /// </summary>
        /// <param name="sequenceCheckpoint">The sequence checkpoint to save in the database.</param>
        void SetLastSequenceCheckpoint(SequenceCheckpoint sequenceCheckpoint);

        /// <summary>
        /// Gets the last sequence number from database.
        /// </summary>
        /// <param name="includeMissingJson">Whether or not to include missing json documents.</param>
        /// <returns>The last sequence number from database.</returns>
        long GetMaxSequence(bool includeMissingJson);

        /// <summary>
        /// Gets the last sequence number from database.
        /// </summary>
        /// <returns>The last sequence number from database.</returns>
        long GetMaxSequence();

        /// <summary>
        /// Gets a complete list of all documents and the revision number stored in the database without using much memory.
        /// </summary>
        /// <returns>The changes containing the lastsequence, the total number of rows and the resulting results set.</returns>
        Changes GetChanges(long sinceSequence, long limit, ReplicationOptions replicationOptions);
        /// <summary>
        /// Gets a list of all documents and the last revision number stored in the database who were not found in the database provided.
        /// </summary>
        /// <returns>A list of documents id/rev pair status from the current database that the other database couldn't be located (including the latest rev number).</returns>
        Sequencable<IdRev> GetRevisionsDiff(Sequencable<IdRev> idsWithRevisions);

        /// <summary>
        /// Gets a list of all revisions from a source that couldn't be found in the current database.
        /// Revision conflicting with current revision where discarded.
        /// </summary>
        /// <param name="idsWithRevisions">The revisions from within the source.</param>
        /// <param name="revsToPotentiallyExcludeFromSync">The revision to purge since revision was belonging to self while other side didn't know it.</param>
        /// <param name="shouldIgnoreUselessDeletedRevs">Should the syncer ignore revision unknown to server that are deleted.</param>
        /// <returns>An enumerable containing of document id/revision pair for revision that couldn't be found in current database based on the provided sequenced documents.</returns>
        Sequencable<IdRev> GetRevisionsDiff(Sequencable<IdRev> idsWithRevisions, List<RevisionToPotentiallyExcludeFromSync> revsToPotentiallyExcludeFromSync, bool shouldIgnoreUselessDeletedRevs);

        /// <summary>
        /// Obtain deletion status on revisions potentially deleted.
        /// </summary>
        /// <param name="revToPotentiallyExclude">The revision to check against for deletion status.</param>
        void ObtainDeletionStatuses(RevisionToPotentiallyExcludeFromSync revToPotentiallyExclude);

        /// <summary>
        /// Tag the revision as excluded from sync so it gets skip from further sync. Tag will be removed when document is updated.
        /// </summary>
        /// <param name="id">Id of the document to mark.</param>
        /// <param name="rev">Revision of the document to mark.</param>
        void SaveRevisionAsExcludedFromSync(string id, string rev);

        /// <summary>
        /// Persists documents to the current database.
        /// </summary>
        /// <param name="documents">The documents to be persisted to the database.</param>
        void ReplicateDocuments(Sequencable<Document> documents);

        /// <summary>
        /// Loads the documents matching the given revisions.
        /// </summary>
        /// <param name="revsDiff">The current revisions to look for.</param>
        /// <returns>The documents of the various content with their previous revisions.</returns>
        Sequencable<Document> LoadDocument(Sequencable<IdRev> revsDiff);

        /// <summary>
        /// Opens the connections to the database.
        /// </summary>
        void OpenConnections();

        /// <summary>
        /// Closes the connections to the database.
        /// </summary>
        void CloseConnections();
    }
}
