/*
 * Holds the path segments that RemoteCouchDB inserts between the database URI, the design document
 * name and the view name.
 */
namespace ParkFramework.Wrappers.RemoteCouchDBWrapper
{
    static class ViewConstants
    {
        public static readonly string DesignDocumentPrefix = "_design";
        public static readonly string ViewUrlPathSuffix = "_view";
    }
}
