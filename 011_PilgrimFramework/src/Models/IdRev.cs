/*
 * Internal triple of document id, revision and source sequence; the constructor sets all three,
 * and they stay settable afterwards.
 */
namespace PilgrimFramework.Models
{
    internal class IdRev
    {
        public IdRev(string id, string rev, long sourceSequence)
        {
            this.Id = id;
            this.Rev = rev;
            this.SourceSequence = sourceSequence;
        }

        public string Id { get; set; }
        public string Rev { get; set; }
        public long SourceSequence { get; set; }
    }
}
