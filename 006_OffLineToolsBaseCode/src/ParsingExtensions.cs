/*
 * Exposes fixed parsing markers as read-only properties, each getter returning the same literal on
 * every call.
 */
namespace Peak.Tools
{
    public static class ParsingExtensions
    {
        #region Parsing Constants

        public static string RowGroupTemporaryPrefix { get { return "$_"; } }
        public static char RowGroupDepthPrefix { get { return '#'; } }
        public static string RowGroupUniqueText { get { return "$ROWGROUP$"; } }
        
        #endregion
    }
}
