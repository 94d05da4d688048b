/*
 * Runs one long-lived background loop that feeds document changes from a SQL store to the
 * registered view builders. HandleDocumentChanged queues a changed document on each builder by
 * refresh rate and wakes the loop; StartWorker launches the loop once builders exist. Each pass
 * takes the most urgent queued documents (Instant, then Fast, then Normal) or, with none queued, a
 * chunk of changes at Slow rate, and applies each change to all builders in parallel. A volatile
 * cancellation flag and an AutoResetEvent are shared between callers and the loop; Dispose
 * cancels, waits up to five seconds for the loop to end, then disposes the builders.
 */
using DatabaseHelper.Models;
using Peak.Tools;
using PilgrimFramework.Models;
using PilgrimFramework.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PilgrimFramework.Views
{
    internal class ViewBuilderWorker : IDisposable
    {
        /// <summary>
        /// Set by CancelWorker and by DoWork's finally block, cleared by StartWorker; volatile so
        /// the loop thread sees a cancel without taking a lock.
        /// </summary>
        private volatile bool _workerCancellationPending;

        public ViewBuilderWorker(ISqlOperator dataSql)
        {
            DataSql = dataSql;
            Builders = new ConcurrentBag<ViewBuilder>();
            WorkerIsBusyLock = new object();
            // Auto-reset: a Set with no waiter stays signalled until one WaitOne consumes it, so
            // several signals sent while the loop is busy become one wakeup.
            ChangesWaitHandle = new AutoResetEvent(false);
            ProcessChunkSize = ViewBuilderWorker.Constants.ProcessChunkSize;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the maximal amount of documents to process in one chunk
        /// </summary>
        internal int ProcessChunkSize { get; set; }

        /// <summary>
        /// Gets the view builders
        /// </summary>
        public ConcurrentBag<ViewBuilder> Builders { get; }

        private ISqlOperator DataSql { get; }

        private object WorkerIsBusyLock { get; }

        /// <summary>
        /// True from StartWorker until DoWork's finally block ends; HandleDocumentChanged reads it
        /// to decide whether to signal, and Dispose polls it.
        /// </summary>
        private bool WorkerIsBusy { get; set; }

        private AutoResetEvent ChangesWaitHandle { get; }

        #endregion

        #region Public methods
        public void HandleDocumentChanged(string documentKey, RefreshRate refreshRate, long sourceSequence)
        {
            // Only rates above None are queued on the builders; the handle is signalled either way
            // while the loop runs.
            if (refreshRate > RefreshRate.None)
                foreach (var b in Builders)
                    b.AddDocumentToRefresh(documentKey, refreshRate, sourceSequence);

            if (WorkerIsBusy)
                ChangesWaitHandle.Set();
        }

        /// <summary>
        /// The long.MaxValue default passes no sequence limit; the Slow-rate wait uses that form to
        /// give up waiting when urgent documents appear.
        /// </summary>
        private bool HasHigherPriorityDocumentsToRefresh(RefreshRate currentRate, long sourceSequence = long.MaxValue)
        {
            return Builders.Any(b => b.HasHigherPriorityDocumentsToRefresh(currentRate, sourceSequence));
        }

        public void PurgeDocument(string documentKey)
        {
            foreach (var b in Builders)
                b.PurgeDocument(documentKey);
        }

        public void PurgeDocumentsUpToId(int documentId)
        {
            foreach (var b in Builders)
                b.PurgeDocumentsUpToId(documentId);
        }

        public void StartWorker()
        {
            // The lock keeps the check and set of WorkerIsBusy together, so concurrent calls start
            // one loop at most; an empty bag is skipped because DoWork's Min over no builders
            // would throw.
            lock (WorkerIsBusyLock)
                if (!WorkerIsBusy && Builders.Count >= 1)
                {
                    WorkerIsBusy = true;
                    _workerCancellationPending = false;
                    _ = PeakTask.RunLong(DoWork, ex => Pilgrim.Log(ex.Message, ex));
                }

            // Signalled even when already running, so a waiting loop wakes and rescans, for
            // example after a builder was added.
            ChangesWaitHandle.Set();
        }
        #endregion

        #region Private methods
        private void DoWork()
        {
            try
            {
                while (!_workerCancellationPending)
                {
                    // Snapshot of the bag for this pass; the wait callback compares its count with
                    // the live bag to spot added builders.
                    var builders = new List<ViewBuilder>(Builders);
                    var lowestSequenceValue = builders.Min(b => b.GetSequence());
                    var isChangeAhead = true;
                    // The first of Instant, Fast and Normal with any queued documents sets the
                    // pass's rate; if only Normal documents are queued, two empty lookups come
                    // first.
                    var currentRate = RefreshRate.Instant;
                    var documentsToRefresh = GetDocumentsToRefresh(currentRate);
                    if (documentsToRefresh.Count == 0)
                    {
                        currentRate = RefreshRate.Fast;
                        documentsToRefresh = GetDocumentsToRefresh(currentRate);
                    }

                    if (documentsToRefresh.Count == 0)
                    {
                        currentRate = RefreshRate.Normal;
                        documentsToRefresh = GetDocumentsToRefresh(currentRate);
                    }

                    Changes changes;
                    if (documentsToRefresh.Count > 0)
                    {
                        changes = SqlQueries.GetChanges(DataSql, lowestSequenceValue, documentsToRefresh.Keys, true, true);
                        // Queued documents the query does not return are removed from every
                        // builder's queue; with three keys asked and two returned, the missing key
                        // is dropped.
                        if (documentsToRefresh.Count != changes.Results.Length)
                        {
                            var changeIds = changes.Results.Select(r => r.Id).ToArray();
                            foreach (var d in documentsToRefresh.Where(d => !changeIds.Contains(d.Key)))
                                foreach (var b in builders)
                                    b.DeleteDocumentToRefresh(d.Key, d.Value);
                        }
                    }
                    else
                    {
                        currentRate = RefreshRate.Slow;
                        isChangeAhead = false;
                        // The callback marks builders Completed, blocks until the handle is set,
                        // and returns true only if no cancel arrived, no builder was added and
                        // nothing of higher priority is queued.
                        changes = SqlQueries.GetChanges(DataSql, lowestSequenceValue, ProcessChunkSize, true, true, () =>
                        {
                            foreach (var b in builders)
                                b.Status = ViewStatus.Completed;

                            return !_workerCancellationPending && ChangesWaitHandle.WaitOne() && !_workerCancellationPending &&
                              Builders.Count == builders.Count && !HasHigherPriorityDocumentsToRefresh(currentRate); // Wait for changes or cancellation
                        });
                    }

                    // A cancel during the query or the wait ends the loop; the finally block
                    // resets builder state.
                    if (_workerCancellationPending)
                        return;

                    if (changes.Results.Length > 0)
                    {
                        foreach (var b in builders)
                            b.Status = ViewStatus.Processing;

                        // Lowest source sequence among the picked documents, used as the bound for
                        // the priority check: picked sequences {7,12} and {9} give 7; a Slow pass
                        // keeps long.MaxValue.
                        var maxSequencesByPriority = long.MaxValue;
                        if (documentsToRefresh.Count > 0)
                            maxSequencesByPriority = documentsToRefresh.SelectMany(d => d.Value).Aggregate(maxSequencesByPriority, Math.Min);

                        foreach (var change in changes.Results)
                        {
                            if (_workerCancellationPending)
                                return;

                            // Checked before each change so newly queued higher-rate documents cut
                            // this chunk short; the next pass picks them up.
                            if (HasHigherPriorityDocumentsToRefresh(currentRate, maxSequencesByPriority))
                                break; // We need to stop in order to process the higher priority documents

                            // Null when the change was not queued, which is every change in a Slow
                            // pass, where the dictionary is empty.
                            documentsToRefresh.TryGetValue(change.Id, out var idsAndSequences);
                            // Changes are applied one at a time, each to all builders
                            // concurrently.
                            _ = Parallel.ForEach(builders, viewBuilder =>
                            {
                                viewBuilder.ProcessChange(change, isChangeAhead);
                                viewBuilder.SetAllSequenceReachedHandles();
                                if (idsAndSequences != null)
                                    viewBuilder.DeleteDocumentToRefresh(change.Id, idsAndSequences);
                            });
                        }
                    }

                    // Reaching the end of a pass clears errors left on builders by an earlier run
                    // of the loop.
                    foreach (var b in Builders.Where(b => b.HasError))
                        b.ViewError = null;
                }
            }
            catch (Exception exception)
            {
                // Records the exception as ViewError on builders that do not already hold one.
                Pilgrim.Log("An error occurred in the worker viewBuilderManager", exception);
                foreach (var b in Builders.Where(b => !b.HasError))
                {
                    b.ViewError = exception;
                    b.Status = ViewStatus.Error;
                }
            }
            finally
            {
                // WorkerIsBusy is cleared last, so Dispose's polling returns only after every
                // builder has been marked Completed and had its sequence handles set.
                _workerCancellationPending = true;

                foreach (var b in Builders)
                {
                    b.Status = ViewStatus.Completed;
                    b.SetAllSequenceReachedHandles();
                }

                WorkerIsBusy = false;
            }
        }

        /// <summary>
        /// Merges every builder's queue for the rate, drops duplicate key and sequence pairs, keeps
        /// the ProcessChunkSize lowest sequences and groups them by key: with chunk 2,
        /// (a,5),(b,3),(a,5),(a,9) gives {b:[3], a:[5]}.
        /// </summary>
        private Dictionary<string, List<long>> GetDocumentsToRefresh(RefreshRate refreshRate)
            => Builders.SelectMany(b => b.GetDocumentsToRefresh(refreshRate, ProcessChunkSize)).PeakDistinctBy(d => $"{d.DocumentKey}_{d.SourceSequence}")
                    .OrderBy(d => d.SourceSequence).Take(ProcessChunkSize)
                    .GroupBy(doc => doc.DocumentKey)
                    .ToDictionary(g => g.Key, grouping => grouping.Select(d => d.SourceSequence).ToList());

        private void CancelWorker()
        {
            // The flag is set before signalling so the woken loop sees the cancel.
            _workerCancellationPending = true;
            ChangesWaitHandle.Set();
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// Polls every 100 ms for up to five seconds; on timeout the TimeoutException leaves the
        /// builders undisposed.
        /// </summary>
        public void Dispose()
        {
            CancelWorker();

            var timeout = DateTime.Now.AddMilliseconds(5000);
            while (WorkerIsBusy)
            {
                if (DateTime.Now >= timeout)
                    throw new TimeoutException("Worker took too much time to stop");

                Thread.Sleep(100);
            }

            foreach (var d in Builders)
                d.Dispose();
        }

        #endregion

        internal static class Constants
        {
            /// <summary>
            /// Default chunk size, copied into ProcessChunkSize by the constructor.
            /// </summary>
            public const int ProcessChunkSize = 50;
        }
    }
}
