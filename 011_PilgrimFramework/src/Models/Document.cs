/*
 * Internal document record holding an id, a JSON body, a deleted flag, a source sequence and its
 * revision strings; it is passed in Sequencable batches.
 */
using System.Collections.Generic;

namespace PilgrimFramework.Models
{
    internal class Document
    {
        public string Id { get; set; }
        public string Json { get; set; }
        public bool Deleted { get; set; }
        public long SourceSequence { get; set; }
        public IEnumerable<string> Revisions { get; set; }
    }
}
