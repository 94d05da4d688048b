/*
 * Holds three settable integer counts: documents in the workspace, documents in the archive, and
 * templates.
 */
namespace Obberio.Synchronization
{
    public class DocumentCounts
    {
        public int InWorkspace { get; set; }
        public int InArchive { get; set; }
        public int Templates { get; set; }
    }
}
