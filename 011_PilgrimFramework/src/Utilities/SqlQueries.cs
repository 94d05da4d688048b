/*
 * Runs SQLite queries over the Document and RevisionHistory tables: it finds head revisions,
 * clears the Current and IsHead flags, reads the highest sequence, and builds change feeds.
 * GetChanges does most of the work. It takes each document changed after a given sequence, loads
 * that document's head revisions, can pick a winning revision and load its JSON, and packs all of
 * this into a Changes object. JSON found stored as UTF-16 is written back to the row as UTF-8 as
 * it is read. IN lists get one placeholder per value from BuildInQuery, and the values are bound
 * as parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using PilgrimFramework.Models;
using SQLite;
using DatabaseHelper;
using DatabaseHelper.Models;

namespace PilgrimFramework.Utilities;
internal static class SqlQueries
{
    /// <summary>
    /// Caps how many characters of the byte text and the JSON go into the error log when
    /// re-encoding fails.
    /// </summary>
    private const int MaxLoggedLength = 200;

    /// <summary>
    /// Collects, for one document id, the head revisions loaded by GetChanges and the JSON of its
    /// chosen revision when full documents are requested.
    /// </summary>
    private class DocumentPart
    {
        public string Json { get; set; }

        public List<RevisionHistory> Revisions { get; } = new();

        /// <summary>
        /// True only when every head revision is deleted. All returns true on an empty list, so a
        /// document with no loaded heads also counts as deleted.
        /// </summary>
        public bool Deleted
        {
            get { return Revisions.All(r => r.Deleted); }
        }
    }

    /// <summary>
    /// One row of the first GetChanges query: the document's Id and Key, and its highest
    /// RevisionHistory sequence after the starting point.
    /// </summary>
    private class ChangeSelect
    {
        public string Key { get; set; }
        public int Id { get; set; }
        public long Sequence { get; set; }
    }

    private class DocumentIdDeleted
    {
        public int DocumentId { get; set; }
        public bool Deleted { get; set; }
    }

    /// <summary>
    /// Returns Revision and Deleted for each head of the document found by key, deleted heads
    /// included.
    /// </summary>
    public static IReadOnlyCollection<RevisionHistory> FindHeadsRevisionWithDelete(SQLiteConnection connection, string documentKey)
    {
        return
            connection.Query<RevisionHistory>(@"SELECT Revision, Deleted
                                                            FROM RevisionHistory
                                                            JOIN Document ON DocumentId = Document.Id
                                                            WHERE Document.Key = ? AND IsHead = 1",
                documentKey);
    }

    /// <summary>
    /// Adds optional filters to the base query. With both flags true, only heads that are neither
    /// deleted nor current are returned, as plain revision strings.
    /// </summary>
    public static IReadOnlyCollection<string> FindHeadsRevision(SQLiteConnection connection, int documentId, bool withoutDeleted, bool withoutCurrent)
    {
        const string command = @" SELECT Revision AS Value
                            FROM RevisionHistory
                            WHERE DocumentId = ? AND IsHead = 1";

        var builder = new StringBuilder(128);
        builder.Append(command);

        if (withoutDeleted)
        {
            builder.Append(" AND RevisionHistory.Deleted = 0 ");
        }

        if (withoutCurrent)
        {
            builder.Append(" AND Current = 0 ");
        }

        return connection.Query<SQLiteObject<string>>(builder.ToString(), documentId).Select(c => c.Value)
                   .ToArray();
    }

    public static void ClearCurrent(SQLiteConnection connection, int documentId)
    {
        const string command = @"UPDATE RevisionHistory SET Current = 0 WHERE DocumentId = ? AND Current = 1";
        connection.Execute(command, documentId);
    }

    /// <summary>
    /// A null sequence means there is no row to update, so the method does nothing.
    /// </summary>
    public static void ClearHead(SQLiteConnection connection, long? sequence)
    {
        if (sequence.HasValue == false)
        {
            return;
        }

        const string command = @"UPDATE RevisionHistory SET IsHead = 0 WHERE Sequence = ?";
        connection.Execute(command, sequence);
    }

    /// <summary>
    /// Takes the top Sequence in descending order, so the result is the newest row. Unless
    /// includeMissingJson is set, rows with no JSON are skipped.
    /// </summary>
    public static long GetMaxSequence(this ISqlOperator sql,
        bool includeMissingJson)
    {
        var builder = new StringBuilder(128);
        builder.Append("SELECT Sequence FROM RevisionHistory");
        if (includeMissingJson == false)
        {
            builder.Append(" WHERE Json IS NOT NULL");
        }

        builder.Append(" ORDER BY Sequence DESC LIMIT 1");

        return sql.ReadScalar<long>(builder.ToString());
    }


    /// <summary>
    /// Filters the feed to the given keys and applies no row limit, since a limit of 0 adds no
    /// LIMIT clause.
    /// </summary>
    public static Changes GetChanges(ISqlOperator sql,
        long sinceSequence,
        IEnumerable<string> docIds,
        bool fullDocument,
        bool includeMissingJson)
    {
        return GetChanges(sql, sinceSequence, 0, docIds, fullDocument, includeMissingJson);
    }


    public static Changes GetChanges(ISqlOperator sql,
        long sinceSequence,
        long limit,
        bool fullDocument,
        bool includeMissingJson)
    {
        return GetChanges(sql, sinceSequence, limit, null, fullDocument, includeMissingJson);
    }

    /// <summary>
    /// Long-pull form: waitForChange is called each time the query finds nothing, and the query
    /// runs again while it returns true.
    /// </summary>
    public static Changes GetChanges(ISqlOperator sql,
        long sinceSequence,
        long limit,
        bool fullDocument,
        bool includeMissingJson,
        Func<bool> waitForChange)
    {
        return GetChanges(sql, sinceSequence, limit, null, fullDocument, includeMissingJson, waitForChange);
    }

    private static Changes GetChanges(ISqlOperator sql,
        long sinceSequence,
        long limit,
        IEnumerable<string> docIds,
        bool fullDocument,
        bool includeMissingJson,
        Func<bool> waitForChange = null)
    {
        // Each piece of SQL added after this point keeps the parameters list in step with its
        // placeholders: the starting sequence, then the keys, then the limit.
        var inLongPull = waitForChange != null;
        string missingJsonCondition = includeMissingJson ? string.Empty : " AND Json IS NOT NULL";
        var parameters = new List<object>();

        var query = new StringBuilder(256);
        query.Append(
            @"SELECT Id, Key, Max(Sequence) AS Sequence
                            FROM Document
                                INNER JOIN RevisionHistory ON Id = DocumentId
                            WHERE Sequence > ?");
        parameters.Add(sinceSequence);
        query.Append($"{missingJsonCondition}");

        // A null or empty key list adds no key filter, so every changed document can be returned.
        if (docIds != null && docIds.Any())
        {
            query.Append($" AND Key IN ({docIds.BuildInQuery()})");
            parameters.AddRange(docIds);
        }

        // Results are ordered by each document's highest sequence, so the last result carries the
        // largest sequence; LastSequence relies on this.
        query.Append(@" GROUP BY Id, Key
                            ORDER BY Max(Sequence)");
        if (limit > 0)
        {
            query.Append(" LIMIT ?");
            parameters.Add(limit);
        }

        object[] ids = null;
        List<ChangeSelect> changesSelect = null;

        var headRevisions = new List<RevisionHistory>();
        do
        {
            sql.Write(connection =>
            {
                changesSelect = connection.Query<ChangeSelect>(query.ToString(), parameters.ToArray());
                // With no changed documents, ids stays null and no head revisions are loaded. The
                // loop condition then decides whether to wait and query again.
                if (changesSelect?.Count == 0)
                {
                    return;
                }

                ids = changesSelect.Select(c => (object)c.Id).ToArray();

                // Head revisions are read in groups from Chunkify(900), so no single IN list has
                // to carry every id at once.
                foreach (object[] subIds in ids.Chunkify(900))
                {
                    headRevisions.AddRange(connection.Query<RevisionHistory>($@"
                            SELECT DocumentId, Revision, Deleted
                            FROM RevisionHistory
                            WHERE DocumentId IN ({subIds.BuildInQuery()}) {missingJsonCondition} AND IsHead = 1",
                        subIds));
                }
            });
        } while (inLongPull && changesSelect.Count == 0 && waitForChange());

        if (changesSelect.Count == 0)
        {
            // An empty feed reports the caller's own starting sequence, so the next call begins
            // from the same point.
            return new Changes { Results = new Changes.Result[0], LastSequence = sinceSequence };
        }

        var documentParts = new Dictionary<int, DocumentPart>();
        foreach (var id in ids)
        {
            documentParts.Add((int)id, new DocumentPart());
        }

        foreach (var revisionHistory in headRevisions)
        {
            documentParts[revisionHistory.DocumentId].Revisions.Add(revisionHistory);
        }

        if (fullDocument)
        {
            foreach (var changeSelect in changesSelect)
            {
                long sequence;
                // A single head is already the latest change, so its sequence from the first query
                // is used directly.
                if (documentParts[changeSelect.Id].Revisions.Count == 1)
                {
                    sequence = changeSelect.Sequence;
                }
                else
                {
                    var deletedRevisions = documentParts[changeSelect.Id].Revisions.Where(r => r.Deleted).Select(r => r.Revision).ToArray();
                    var heads = documentParts[changeSelect.Id].Revisions.Select(r => r.Revision).ToArray();
                    // Deleted heads are dropped only when some, but not all, heads are deleted.
                    // With heads A (deleted) and B, only B is a candidate. If every head is
                    // deleted, all of them stay in the running.
                    if (deletedRevisions.Length != 0 && deletedRevisions.Length != documentParts[changeSelect.Id].Revisions.Count)
                    {
                        heads = heads.Except(deletedRevisions).ToArray();
                    }

                    var winningRev = RevisionHelper.GetWinningRevision(heads);

                    // Looks up the sequence of the winning revision's row, so its JSON can be read
                    // below.
                    sequence = sql.ReadScalar<long>(
                        "SELECT Sequence FROM RevisionHistory WHERE RevisionHistory.DocumentId = ? AND RevisionHistory.Revision = ?",
                        changeSelect.Id,
                        winningRev);
                }

                var json = sql.ReadScalar<string>("SELECT Json FROM RevisionHistory WHERE Sequence = ?", sequence);
                documentParts[changeSelect.Id].Json = ReencodeUtf16JsonToUtf8(sql, json, sequence);
            }
        }

        var changes = new Changes
        {
            Results = changesSelect
                .Select(c => new Changes.Result
                {
                    Id = c.Key,
                    DocumentAsString = documentParts[c.Id].Json,
                    Sequence = c.Sequence,
                    Deleted = documentParts[c.Id].Deleted,
                    Changes = documentParts[c.Id].Revisions
                        .Select(r => new Changes.Rev
                        {
                            Revision = r.Revision,
                        })
                        .ToArray()
                })
                .ToArray()
        };

        if (changes.Results.Length > 0)
        {
            // Because results are ordered by sequence, the last entry holds the highest one; this
            // becomes the resume point.
            changes.LastSequence = changes.Results.Last().Sequence;
        }

        return changes;
    }

    public static string ReencodeUtf16JsonToUtf8(ISqlOperator sqlOperator, string json, long sequence)
    {
        // A NUL as the second character marks text stored as UTF-16. For example, "{" stored as
        // UTF-16 bytes 7B 00 reads back as "{" followed by a NUL.
        if (json?.Length > 1 && json[1] == 0)
        {
            List<SQLiteObject<byte[]>> readBytes = null;
            try
            {
                // Reads the raw bytes of the column again, because the string already read has
                // lost the original encoding.
                readBytes = sqlOperator.Read<SQLiteObject<byte[]>>(
                    @"SELECT Json AS Value
                                                                                                       FROM RevisionHistory
                                                                                                       WHERE Sequence = ?",
                    sequence);

                json = Encoding.Default.GetString(Encoding.Convert(Encoding.Unicode, Encoding.UTF8,
                    readBytes[0].Value));

                // Writes the converted text back into the row, so later reads get UTF-8 without
                // converting again.
                sqlOperator.Write(connection =>
                {
                    const string command =
                        @"UPDATE RevisionHistory
                                    SET Json = ?
                                    WHERE Sequence = ? ";

                    connection.Execute(command, json, sequence);
                });
                Logger.Log("We reencoded a json to Utf8", LogLevel.Information);
            }
            catch (Exception ex)
            {
                var readBytesText = readBytes?.ToString();
                var dic = new Dictionary<string, string>();
                dic.Add("readBytes", readBytesText?.Substring(0, Math.Min(MaxLoggedLength, readBytesText.Length)));
                dic.Add("json", json.Substring(0, Math.Min(MaxLoggedLength, json.Length)));

                Logger.Log(ex, dic);
            }
        }

        return json;
    }

    /// <summary>
    /// Gives one "?" per element joined by commas: three values give "?,?,?". Callers bind the same
    /// values in the same order.
    /// </summary>
    public static string BuildInQuery<T>(this IEnumerable<T> args)
    {
        return string.Join(",", args.Select(d => "?"));
    }
}
