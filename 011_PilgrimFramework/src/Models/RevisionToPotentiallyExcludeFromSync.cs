/*
 * Internal record of a revision that may be excluded from sync, holding the id, the revision, the
 * local current revision and the source sequence. Both deletion flags start false and are meant to
 * be filled in later through ObtainDeletionStatuses.
 */
namespace PilgrimFramework.Models
{
    internal class RevisionToPotentiallyExcludeFromSync
    {
        public RevisionToPotentiallyExcludeFromSync(string id, string rev, string localCurrentRev, long sourceSequence)
        {
            Id = id;
            Rev = rev;
            LocalCurrentRev = localCurrentRev;
            SourceSequence = sourceSequence;
            IsDeleted = false;
            IsSoftDeleted = false;
        }

        public string Id { get; set; }
        public string Rev { get; set; }
        public string LocalCurrentRev { get; set; }
        public long SourceSequence { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSoftDeleted { get; set; }
    }
}
