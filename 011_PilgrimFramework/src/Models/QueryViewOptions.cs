/*
 * Public view-query options: key filters (a key list, a single key, or a start/end range), paging
 * through Limit and Skip, ordering, staleness, conflicts and included documents.
 */
namespace PilgrimFramework.Models
{

    public class QueryViewOptions
    {
        public string[] Keys { get; set; }
        public string SearchedKey { get; set; }
        public string Startkey { get; set; }
        public string Endkey { get; set; }
        public int Limit { get; set; }
        public int Skip { get; set; }
        public bool Descending { get; set; }
        public QueryViewOptionsStale Stale { get; set; }
        public bool Conflicts { get; set; }
        public bool IncludeDocs { get; set; }
    }

    /// <summary>
    /// None is first, so it is the value of an unset Stale property.
    /// </summary>
    public enum QueryViewOptionsStale
    {
        None,
        Ok,
        UpdateAfter
    }
}
