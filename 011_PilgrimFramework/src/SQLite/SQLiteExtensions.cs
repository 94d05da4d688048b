/*
 * Defines enums for table-creation outcomes and for the kinds of table change notifications.
 */
using Logging;

using System.Linq.Expressions;

namespace SQLite
{
    public enum CreateTableResult
    {
        Created,
        Migrated,
    }

    public enum NotifyTableChangedAction
    {
        Insert,
        Update,
        Delete,
    }
}
