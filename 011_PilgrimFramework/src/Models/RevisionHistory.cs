/*
 * Internal revision-history row: sequence, document key and int id, revision, nullable parent,
 * current, deleted and head flags, and the JSON body.
 */
namespace PilgrimFramework.Models
{
    internal class RevisionHistory
    {
        public long Sequence { get; set; }
        public string DocumentKey { get; set; }
        public int DocumentId { get; set; }
        public string Revision { get; set; }
        public int? Parent { get; set; }
        public bool Current { get; set; }
        public bool Deleted { get; set; }
        public string Json { get; set; }

        public bool IsHead { get; set; }
    }
}
