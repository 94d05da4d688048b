/*
 * Central names for the database HTTP API: path segments, query argument names and fixed argument
 * values, grouped by endpoint, plus Uri extensions that build view paths from them. Reserved
 * segment and document field names begin with an underscore; query argument names do not.
 */
using System;
using Peak.Tools;

namespace DatabaseHelper
{
    public static class RestApi
    {
        /// <summary>
        /// Reserved segment names, each starting with an underscore.
        /// </summary>
        public const string AllAdmins = "_admins";
        public const string AllDatabases = "_all_dbs";
        public const string AllDocuments = "_all_docs";
        public const string BulkDocuments = "_bulk_docs";
        public const string Changes = "_changes";
        public const string Design = "_design";
        public const string Local = "_local";
        public const string RevsDiff = "_revs_diff";
        public const string States = "_states";
        public const string TempView = "_temp_view";
        public const string UpdateConfigs = "_updateconfig";
        public const string UpdateDocuments = "_update_docs";
        public const string View = "_view";
        public const string ViewCache = "_view_cache";

        /// <summary>
        /// Argument names for bulk document requests.
        /// </summary>
        public static class BulkDocumentsArgs
        {
            public const string Documents = "docs";
            public const string NewEdits = "new_edits";
        }

        /// <summary>
        /// Query argument names for the changes feed. The nested classes hold the defined values
        /// for feed, filter and style, and a default heartbeat.
        /// </summary>
        public static class ChangesArgs
        {
            public const string Conflicts = "conflicts";
            public const string Descending = "descending";
            public const string Feed = "feed";
            public const string Since = "since";
            public const string Style = "style";
            public const string IncludeDocuments = "include_docs";
            public const string Limit = "limit";
            public const string View = "view";
            public const string Filter = "filter";
            public const string Timeout = "timeout";
            public const string Heartbeat = "heartbeat";

            /// <summary>
            /// Values for the feed argument.
            /// </summary>
            public static class FeedType
            {
                public const string Longpoll = "longpoll";
                public const string Normal = "normal";
            }

            public static class PredefinedFilter
            {
                public const string ByDocumentIds = "_doc_ids";
                public const string ByViewName = "_view";
            }

            public static class StyleType
            {
                public const string AllDocuments = "all_docs";
                public const string MainOnly = "main_only";
            }

            public static class HeartbeatType
            {
                public const string Default = "50000";
            }
        }

        /// <summary>
        /// Field names inside a document body, all prefixed with an underscore. GetArgs holds the
        /// separate query argument names for reading a document, which carry no underscore.
        /// </summary>
        public static class Document
        {
            public const string Id = "_id";
            public const string Rev = "_rev";
            public const string IsDeleted = "_deleted";
            public const string Revisions = "_revisions";
            public const string Conflicts = "_conflicts";

            public static class GetArgs
            {
                public const string Conflicts = "conflicts";
                public const string Deleted = "deleted";
                public const string OpenRevs = "open_revs";
                public const string Rev = "rev";
                public const string Revs = "revs";
            }
        }

        /// <summary>
        /// Argument names for the document update endpoint, all lowercase.
        /// </summary>
        public static class UpdateDocumentsArg
        {
            public const string documentId = "documentid";
            public const string entityType = "entitytype";
            public const string progress = "progress";
        }

        /// <summary>
        /// Query argument names for view requests; StaleType lists the values defined for stale.
        /// </summary>
        public static class ViewArgs
        {
            public const string Conflicts = "conflicts";
            public const string Descending = "descending";
            public const string EndKey = "endkey";
            public const string Group = "group";
            public const string IncludeDocuments = "include_docs";
            public const string Key = "key";
            public const string Keys = "keys";
            public const string Limit = "limit";
            public const string Skip = "skip";
            public const string Stale = "stale";
            public const string StartKey = "startkey";

            public static class StaleType
            {
                public const string None = "none";
                public const string Ok = "ok";
                public const string UpdateAfter = "updateAfter";
            }
        }

        /// <summary>
        /// Shorthand for the case where the design document and the view share one name: "orders"
        /// yields the same result as AppendView(url, "orders", "orders").
        /// </summary>
        public static Uri AppendView(this Uri url, string viewName)
        {
            return AppendView(url, viewName, viewName);
        }

        /// <summary>
        /// Chains Append calls for _design, the design document name, _view and the view name, in
        /// that order, each on the Uri returned by the previous call.
        /// </summary>
        public static Uri AppendView(this Uri url, string designDocumentName, string viewName)
        {
            return url.Append(Design).Append(designDocumentName).Append(View).Append(viewName);
        }
    }
}
