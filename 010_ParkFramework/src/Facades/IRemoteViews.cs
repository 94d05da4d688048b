/*
 * Opens a view defined in a remote design document, with optional caching and grouping flags.
 */
namespace ParkFramework.Facades
{
    public interface IRemoteViews
    {
        IView<T> Remote<T>(string designDocumentName, string viewName);
        IView<T> Remote<T>(string designDocumentName, string viewName, bool addToCache);
        IView<T> Remote<T>(string designDocumentName, string viewName, bool addToCache, bool grouped);
    }
}
