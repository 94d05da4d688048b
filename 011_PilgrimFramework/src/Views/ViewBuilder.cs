/*
 * Keeps a derived view table, stored through ViewSql, in step with documents read through DataSql.
 * The constructor resets the stored view when it is empty or its version differs, then marks the
 * view Completed. ProcessChange runs BodyAction on each changed document's JSON, replaces that
 * document's View rows with the emitted key/value pairs and advances LastSequence in Info. A
 * failure sets ViewError and the Error status, and both stay set, so later changes are skipped.
 * Callers of WaitUntilReachedCurrentSequence block on their own AutoResetEvent until
 * SetAllSequenceReachedHandles or Dispose wakes them to re-check the sequence.
 */
using DatabaseHelper;
using static DatabaseHelper.Models.Changes;
using Newtonsoft.Json.Linq;
using Peak.Tools;
using PilgrimFramework.Exceptions;
using PilgrimFramework.Models;
using PilgrimFramework.Utilities;
using SQLite;
using System.Diagnostics.CodeAnalysis;

namespace PilgrimFramework.Views
{
  internal class ViewBuilder
  {
    public ViewBuilder(ISqlOperator dataSql, ISqlOperator viewSql, string name, string version, Action<string, Emit> bodyAction)
    {
      DataSql = dataSql;
      ViewSql = viewSql;
      Name = name;
      Version = version;
      BodyAction = bodyAction;

      SequenceReachedWaitHandles = new List<AutoResetEvent>();
      SequenceReachedWaitHandlesLock = new object();

      InitView();

      Status = ViewStatus.Completed;
    }

    private ISqlOperator DataSql { get; }

    private ISqlOperator ViewSql { get; }

    /// <summary>
    /// Holds one event per thread currently inside WaitUntilReachedCurrentSequence; it is only read
    /// or changed under SequenceReachedWaitHandlesLock.
    /// </summary>
    private List<AutoResetEvent> SequenceReachedWaitHandles { get; set; }

    private object SequenceReachedWaitHandlesLock { get; set; }

    /// <summary>
    /// While processing changes of the <see cref="DatabaseHelper.Data.DataAccess"/>, a view can enter into an error state.
    /// No updates will be sent to this view.
    /// </summary>
    public Exception ViewError { get; set; }

    /// <summary>
    /// Remembers the last exception that was logged, so a failure repeating across many changes is
    /// logged only once.
    /// </summary>
    private Exception LastLoggedException { get; set; }

    public bool HasError => ViewError != null;

    private ViewStatus _status;

    /// <summary>
    /// Once the status is Error, the setter ignores every later value. Setting the value the status
    /// already has raises no event.
    /// </summary>
    public ViewStatus Status
    {
      get => _status;
      set
      {
        // Do not override error status
        if (_status == value || _status == ViewStatus.Error)
          return;

        _status = value;

        StatusChanged.Execute(_status);
      }
    }

    public event Action<ViewStatus> StatusChanged;

    private Action<string, Emit> BodyAction { get; set; }

    public string Name { get; private set; }

    public string Version { get; private set; }

    public bool WasNewlyCreated { get; private set; }

    private bool IsDisposed { get; set; } = false;

    /// <summary>
    /// Each waiter re-checks the view's sequence when woken, so a call here is what lets a blocked
    /// WaitUntilReachedCurrentSequence return.
    /// </summary>
    public void SetAllSequenceReachedHandles()
    {
      lock (SequenceReachedWaitHandlesLock)
      {
        foreach (AutoResetEvent hwc in SequenceReachedWaitHandles)
          hwc.Set();
      }
    }

    /// <summary>
    /// Takes the data store's max sequence as the target at call time. Example: the target is 120
    /// and the view is at 100, so the loop waits; each wake re-checks, and the loop ends once
    /// GetSequence returns 120 or more. The loop also ends if the view is disposed, and it throws
    /// if the view has failed. A Set that arrives before WaitOne leaves the event signalled, so
    /// that wake is not lost.
    /// </summary>
    public void WaitUntilReachedCurrentSequence()
    {
      long currentSequence;
      AutoResetEvent autoResetEvent;

      lock (SequenceReachedWaitHandlesLock)
      {
        currentSequence = DataSql.GetMaxSequence(includeMissingJson: true);
        autoResetEvent = new AutoResetEvent(false);
        SequenceReachedWaitHandles.Add(autoResetEvent);
      }

      try
      {
        while (currentSequence > GetSequence() && !IsDisposed)
        {
          ThrowIfFailedOrStopped();
          autoResetEvent.WaitOne();
        }
      }
      finally
      {
        // Removing the handle in finally keeps a throwing wait from leaving a stale handle in the
        // list.
        lock (SequenceReachedWaitHandlesLock)
          SequenceReachedWaitHandles.Remove(autoResetEvent);
      }
    }

    public void Dispose()
    {
      // IsDisposed is set before the waiters are woken, so each woken loop sees it and exits.
      IsDisposed = true;
      StatusChanged = null;

      SetAllSequenceReachedHandles();
    }

    public void ThrowIfFailedOrStopped()
    {
      if (HasError)
        throw new ViewException("An error occurred during the update of the view (" + Name + ")", ViewError).LogIt();
    }

    private class DocumentIdSequence
    {
      public long Sequence { get; set; }

      public long DocumentId { get; set; }
    }

    private class DocumentKeySequence
    {
      public long Sequence { get; set; }

      public string DocumentKey { get; set; }
    }

    /// <summary>
    /// BodyAction receives the JSON and an emit callback, and each emit appends one pair. An empty
    /// result means the document emitted nothing.
    /// </summary>
    private IEnumerable<KeyValuePair<string, string>> GetResults(string json)
    {
      List<KeyValuePair<string, string>> results = new List<KeyValuePair<string, string>>();

      BodyAction(json, (key, value) => results.Add(new KeyValuePair<string, string>(key, value)));

      return results;
    }

    /// <summary>
    /// Skips the change when the view has failed or has already passed its sequence. When
    /// isChangeAhead is true, the rows are written but LastSequence is left unchanged.
    /// </summary>
    public void ProcessChange(Result change, bool isChangeAhead)
    {
      if (HasError || GetSequence() >= change.Sequence)
        return;

      try
      {
        // Make sure it wasn't created before
        if (ViewSql.ReadScalar<int>("SELECT DocumentId FROM View WHERE DocumentKey = ? AND Sequence >= ? LIMIT 1", change.Id, change.Sequence) > 0)
        {
          if (!isChangeAhead)
            SetSequence(change.Sequence);

          return;
        }

        // For a deletion, the old rows are replaced by one non-emitted row that records the
        // sequence.
        if (change.Deleted)
        {
          ViewSql.Write(connection =>
          {
            DeleteDocument(connection, change.Id);
            InsertNotEmitted(connection, change.Id, change.Sequence);

            if (isChangeAhead == false)
              SetSequence(connection, change.Sequence);
          });
        }
        else
        {
          string documentJson = change.DocumentAsString;
          string? winningRevision = null;

          if (change.Changes.Length > 0)
          {
            List<string> revisions = change.Changes.Select(r => r.Revision).ToList();
            List<string> revisionsToRemove = new List<string>();

            // Finds which listed revisions are deleted in RevisionHistory. Each query carries at
            // most 900 revision placeholders plus the key parameter.
            foreach (string[] chunk in revisions.Chunkify(900))
            {
              string revParams = string.Join(",", chunk.Select(r => "?"));
              string deletedRevisionQuery = $"SELECT Revision AS Value FROM RevisionHistory INNER JOIN Document ON Document.Id = RevisionHistory.DocumentId WHERE RevisionHistory.Deleted AND Document.Key = ? AND RevisionHistory.Revision IN ({revParams})";

              List<object> parameters = new List<object>();
              parameters.Add(change.Id);
              parameters.AddRange(chunk);

              revisionsToRemove.AddRange(DataSql.Read<SQLiteObject<string>>(deletedRevisionQuery, parameters.ToArray()).Select(s => s.Value));
            }

            foreach (string revision in revisionsToRemove)
              revisions.Remove(revision);

            // The winner is chosen from the revisions that are not deleted. The rest go into
            // _conflicts; for example, with [a, b, c] and winner b, the document gets _conflicts
            // ["a","c"].
            winningRevision = RevisionHelper.GetWinningRevision(revisions);

            if (revisions.Count > 1)
            {
              revisions.Remove(winningRevision);
              documentJson = documentJson.InjectProperty("_conflicts", $"[\"{string.Join("\",\"", revisions)}\"]");
            }
          }

          var results = GetResults(documentJson);

          // The document's old rows are deleted and its new rows inserted within the same Write
          // callback.
          ViewSql.Write(connection =>
          {
            DeleteDocument(connection, change.Id);

            if (results.Any())
            {
              // DocumentId and Sequence come from the winning revision's RevisionHistory row, not
              // from change.Sequence. If no such row is found, no emitted rows are inserted.
              DocumentIdSequence? sequenceInfo = DataSql.Read<DocumentIdSequence>("SELECT Sequence, DocumentId FROM RevisionHistory INNER JOIN Document ON Document.Id = RevisionHistory.DocumentId WHERE Document.Key = ? AND RevisionHistory.Revision = ?", change.Id, winningRevision)
                .FirstOrDefault();

              if (sequenceInfo != null)
              {
                foreach (KeyValuePair<string, string?> r in results)
                  connection.Execute("INSERT INTO View (DocumentId, DocumentKey, Sequence, Key, Value, IsEmitted) VALUES (?, ?, ?, ?, ?, ?)",
                    sequenceInfo.DocumentId,
                    change.Id,
                    sequenceInfo.Sequence,
                    r.Key,
                    r.Value,
                    true);
              }
            }
            else
              InsertNotEmitted(connection, change.Id, change.Sequence);

            if (isChangeAhead == false)
              SetSequence(connection, change.Sequence);
          });
        }
      }
      catch (Exception e)
      {
        // After logging, the view is put into the sticky Error state. ViewError then blocks later
        // ProcessChange and SetSequence calls and makes ThrowIfFailedOrStopped throw.
        if (!e.IsEqualToException(LastLoggedException))
        {
          Pilgrim.Log("An error occurred while processing changes for the view (" + Name + ")", e);
          LastLoggedException = e;
        }

        Status = ViewStatus.Error;
        ViewError = new ViewException("An error occurred while processing changes for the view (" + Name + ")", e);
      }
    }

    /// <summary>
    /// No Info row means a new view. When the version differs, every emitted document is first
    /// queued for Instant refresh at its stored sequence. View and Info are then wiped and
    /// LastSequence restarts at 0, so every change is processed again.
    /// </summary>
    private void InitView()
    {
      int infoCount = ViewSql.ReadScalar<int>("SELECT COUNT(*) FROM Info");
      string? viewVersion = ViewSql.ReadScalar<string>("SELECT Version FROM Info");

      WasNewlyCreated = infoCount == 0;

      if (infoCount == 0 || viewVersion != Version)
      {
        if (viewVersion != Version)
        {
          foreach (var emittedDocument in ViewSql.Read<DocumentKeySequence>("SELECT DocumentKey, Sequence FROM View WHERE IsEmitted = 1"))
          {
            AddDocumentToRefresh(emittedDocument.DocumentKey, RefreshRate.Instant, emittedDocument.Sequence);
          }
        }

        ViewSql.Write(connection =>
        {
          connection.Execute("DELETE FROM View");
          connection.Execute("DELETE FROM Info");
          connection.Execute("INSERT INTO Info (LastSequence, Version) VALUES (?, ?)",
            0, Version);
        });
      }
    }

    public long GetSequence() => ViewSql.ReadScalar<long>("SELECT LastSequence FROM Info LIMIT 1");

    public void PurgeDocument(string documentKey)
    {
      ViewSql.Write(connection => DeleteDocument(connection, documentKey));
    }

    /// <summary>
    /// Removes the rows of every document whose DocumentId is at or below the given id.
    /// </summary>
    public void PurgeDocumentsUpToId(int documentId)
    {
      ViewSql.Write(connection => DeleteDocumentsUpToId(connection, documentId));
    }

    private void DeleteDocument(SQLiteConnection connection, string docKey)
    {
      connection.Execute("DELETE FROM View WHERE DocumentKey = ?", docKey);
    }

    private void DeleteDocumentsUpToId(SQLiteConnection connection, int docId)
    {
      connection.Execute("DELETE FROM View WHERE DocumentId <= ?", docId);
    }

    /// <summary>
    /// Writes a placeholder row with null Key and Value and IsEmitted false. The DocumentId for it
    /// is looked up by key in the data store.
    /// </summary>
    private void InsertNotEmitted(SQLiteConnection connection, string docKey, long sequence)
    {
      long documentId = DataSql.ReadScalar<long>("SELECT Id FROM Document WHERE Key = ?", docKey);

      connection.Execute("INSERT INTO View (DocumentId, DocumentKey, Sequence, Key, Value, IsEmitted) VALUES (?, ?, ?, ?, ?, ?)",
        documentId, docKey, sequence, null, null, false);
    }

    /// <summary>
    /// Only moves the sequence forward: at 100, SetSequence(90) does nothing, while
    /// SetSequence(150) writes 150.
    /// </summary>
    public void SetSequence(long sequence)
    {
      if (HasError || GetSequence() >= sequence)
        return;

      ViewSql.Write(connection =>
      {
        SetSequence(connection, sequence);
      });
    }

    /// <summary>
    /// Writes with no check, for callers that already run inside a Write callback and have done
    /// their own checks.
    /// </summary>
    private void SetSequence(SQLiteConnection connection, long sequence)
    {
      connection.Execute("UPDATE Info SET LastSequence = ?", sequence);
    }

    public void AddDocumentToRefresh(string documentKey, RefreshRate refreshRate, long sourceSequence)
    {
      ViewSql.Write("INSERT INTO DocumentKeysToRefresh (DocumentKey, RefreshRate, SourceSequence) VALUES (?, ?, ?)", documentKey, refreshRate, sourceSequence);
    }

    /// <summary>
    /// Returns the oldest SourceSequence first, at most chunkSize entries; chunkSize is put into
    /// the SQL text itself.
    /// </summary>
    public IEnumerable<DocumentKeysToRefresh> GetDocumentsToRefresh(RefreshRate refreshRate, int chunkSize)
    {
      return ViewSql.Read<DocumentKeysToRefresh>($"SELECT Id, DocumentKey, SourceSequence FROM DocumentKeysToRefresh WHERE RefreshRate = ? ORDER BY SourceSequence LIMIT {chunkSize}", refreshRate);
    }

    /// <summary>
    /// True if any entry has a higher rate, or has the same rate and an earlier source sequence.
    /// With the default 0, a same-rate entry matches only if its SourceSequence is below 0.
    /// </summary>
    public bool HasHigherPriorityDocumentsToRefresh(RefreshRate currentRate, long sourceSequence = 0)
    {
      return ViewSql.ReadScalar<int>("SELECT Id FROM DocumentKeysToRefresh WHERE RefreshRate > ? OR (RefreshRate = ? AND SourceSequence < ?) LIMIT 1", currentRate, currentRate, sourceSequence) > 0;
    }

    /// <summary>
    /// Builds one placeholder per source sequence, so only the listed entries for this key are
    /// removed.
    /// </summary>
    public void DeleteDocumentToRefresh(string documentKey, List<long> sourceSequences)
    {
      SqlQueryBuilder builder = new SqlQueryBuilder();

      builder.Append($"DELETE FROM DocumentKeysToRefresh WHERE DocumentKey = ? AND SourceSequence IN (", documentKey);
      builder.Append(string.Join(", ", sourceSequences.Select(d => $" ? ")), sourceSequences);
      builder.Append($")");

      ViewSql.Write(builder.Query, builder.QueryParameters);
    }
  }
}
