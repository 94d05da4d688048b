/*
 * Internal row for a view, holding an id, name and version, with the last sequence kept as text.
 */
namespace PilgrimFramework.Models
{

    internal class LegacyView
    {
        public int ViewId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string LastSequence { get; set; }
    }
}
