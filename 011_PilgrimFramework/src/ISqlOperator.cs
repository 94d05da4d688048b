using System.Collections.Generic;
using SQLite;

namespace PilgrimFramework
{
    /// <summary>
    /// Disposable. Attach takes another operator plus an alias, and Detach takes that same alias
    /// back.
    /// </summary>
    internal interface ISqlOperator : System.IDisposable
    {
        string DatabaseName { get; }
        string DatabaseFolder { get; }
        string DatabasePath { get; }
        /// <summary>
        /// T must be a class with a parameterless constructor, because every row is materialised
        /// into a new T.
        /// </summary>
        List<T> Read<T>(string query, params object[] args) where T : class, new();
        T ReadScalar<T>(string query, params object[] args);
        void WritePragma(string pragmaName, string pragmaValue);
        T WriteScalar<T>(string query, params object[] args);
        void Write(string query, params object[] args);

        /// <summary>
        /// Three write forms exist: a single query, a sequence of WriteQuery items, or an action
        /// run against the raw connection.
        /// </summary>
        void Write(IEnumerable<WriteQuery> queries);

        /// <summary>
        /// Write a set of queries against the database as they were one query.
        /// If one of the queries fail, the other are also considered failed. This doesn't discard previous transaction.
        /// </summary>
        /// <param name="operations">The operations to pass.</param>
        void Write(System.Action<SQLite.SQLiteConnection> operations);

        /// <summary>
        /// Attach an additional database to the current connection.
        /// </summary>
        /// <param name="otherDB">The SQL operator of another database to add.</param>
        /// <param name="alias">The alias to use when using the new database.</param>
        void Attach(ISqlOperator otherDB, string alias);
        /// <summary>
        /// Detach a database from the current connection.
        /// </summary>
        /// <param name="alias">The alias of the database to detach.</param>
        void Detach(string alias);
        /// <summary>
        /// Execute VACUUM statement on the database.
        /// </summary>
        void ExecuteVacuum();

        void FlushConnection();
    }
}
