/*
 * Public record pairing a document key with a source sequence and a refresh rate stored as an int.
 */
namespace PilgrimFramework.Models
{
    public class DocumentKeysToRefresh
    {
        public int Id { get; set; }
        public string DocumentKey { get; set; }
        public long SourceSequence { get; set; }
        /// <summary>
        /// Stored as a plain int; the RefreshRate enum runs from -2 (None) to 2 (Instant).
        /// </summary>
        public int RefreshRate { get; set; }
    }
}
