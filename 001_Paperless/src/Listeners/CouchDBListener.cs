/*
 * Follows a CouchDB database's changes feed with repeated longpoll requests and raises events for
 * each deleted or changed document it reads. StartAsync or StartListeningAsync runs a background
 * task that asks GetStartingSequenceAsync where to begin and then runs ListenAsync. ListenAsync
 * builds a longpoll URI from LastProcessedSequence, hands each result to ProcessResult, and moves
 * the checkpoint forward through SaveLastSequenceAsync. On failures the loops wait on
 * PauseLoopsEvent, which PauseThenResumeLoopsAsync clears and sets again after an exponential
 * backoff, and which a reachability change can set earlier. CurrentState and
 * GetCurrentStateDetails record how far the current pass got, for diagnostics.
 */
using DatabaseHelper;
using DatabaseHelper.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ParkFramework.NoSql;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Reachable;
using Peak.Tools.Serialization;

namespace Obberio.Listeners
{
    /// <summary>
    /// Generic over T, the document payload type that ProcessResult deserializes into, either
    /// wrapped in DocumentEntity&lt;T&gt; or on its own.
    /// </summary>
    public class CouchDBListener<T> : IDisposable
    {
        /// <summary>
        /// Progress flags for one ListenAsync pass, reset at the start of every pass, so the flags
        /// show which step was reached before a stall or failure.
        /// </summary>
        public class CheckpointState
        {
            public CheckpointState()
            {
                // Starts with every flag false and no current document. PreviousDocumentProcessed
                // stays null until the first result is processed.
                ResetState();
            }

            public string CurrentDocumentProcessed { get; set; }
            /// <summary>
            /// ResetState never clears this, so it keeps the last finished document id across
            /// passes and shows where processing stopped.
            /// </summary>
            public string PreviousDocumentProcessed { get; set; }
            public bool LongpollPostExecuted { get; set; }
            public bool LongpollGetExecuted { get; set; }
            public bool LongpollCallsExecuted { get; set; }
            public bool DocumentIdDeletedExecuted { get; set; }
            public bool DocumentDeletedExecuted { get; set; }
            public bool DocumentChangedExecuted { get; set; }
            public bool DocumentWithoutEntityChangedExecuted { get; set; }
            /// <summary>
            /// Set only when a longpoll reply has at least one result. It stays false for an empty
            /// reply, which is the normal outcome when the heartbeat window passes with no changes.
            /// </summary>
            public bool AnyResultsToProcess { get; set; }
            public bool ProcessResultExecuted { get; set; }
            public bool FirstSaveLastSequenceExecuted { get; set; }
            public bool SecondSaveLastSequenceExecuted { get; set; }

            public bool IsALostConnectionError { get; set; }
            public bool IsAGeneralError { get; set; }
            public bool IsAHeartbeatJsonOrInternalServerError { get; set; }
            public bool IsAnExceptionHandlingError { get; set; }
            public bool IsALoopListeningError { get; set; }

            /// <summary>
            /// Called once at the top of each ListenAsync pass. It clears the per-pass flags and
            /// then the per-document ones.
            /// </summary>
            public void ResetState()
            {
                LongpollPostExecuted = false;
                LongpollGetExecuted = false;
                LongpollCallsExecuted = false;
                AnyResultsToProcess = false;
                ProcessResultExecuted = false;
                FirstSaveLastSequenceExecuted = false;
                SecondSaveLastSequenceExecuted = false;
                IsALostConnectionError = false;
                IsAGeneralError = false;
                IsAHeartbeatJsonOrInternalServerError = false;
                IsAnExceptionHandlingError = false;
                IsALoopListeningError = false;

                ResetStateForCurrentDocumentProcessed();
            }

            /// <summary>
            /// Called before each result in a batch, so the event flags describe only the document
            /// being processed.
            /// </summary>
            public void ResetStateForCurrentDocumentProcessed()
            {
                CurrentDocumentProcessed = string.Empty;
                DocumentIdDeletedExecuted = false;
                DocumentDeletedExecuted = false;
                DocumentChangedExecuted = false;
                DocumentWithoutEntityChangedExecuted = false;
            }

            /// <summary>
            /// One "Name: value" pair per line. GetCurrentStateDetails uses it as the
            /// "CurrentState" entry.
            /// </summary>
            public override string ToString()
            {
                return  $"CurrentDocumentProcessed: {CurrentDocumentProcessed}\n" +
                            $"PreviousDocumentProcessed: {PreviousDocumentProcessed}\n" +
                            $"LongpollPostExecuted: {LongpollPostExecuted}\n" +
                            $"LongpollGetExecuted: {LongpollGetExecuted}\n" +
                            $"LongpollCallsExecuted: {LongpollCallsExecuted}\n" +
                            $"DocumentIdDeletedExecuted: {DocumentIdDeletedExecuted}\n" +
                            $"DocumentDeletedExecuted: {DocumentDeletedExecuted}\n" +
                            $"DocumentChangedExecuted: {DocumentChangedExecuted}\n" +
                            $"DocumentWithoutEntityChangedExecuted: {DocumentWithoutEntityChangedExecuted}\n" +
                            $"AnyResultsToProcess: {AnyResultsToProcess}\n" +
                            $"ProcessResultExecuted: {ProcessResultExecuted}\n" +
                            $"FirstSaveLastSequenceExecuted: {FirstSaveLastSequenceExecuted}\n" +
                            $"SecondSaveLastSequenceExecuted: {SecondSaveLastSequenceExecuted}\n" +
                            $"IsALostConnectionError: {IsALostConnectionError}\n" +
                            $"IsAGeneralError: {IsAGeneralError}\n" +
                            $"IsAHeartbeatJsonOrInternalServerError: {IsAHeartbeatJsonOrInternalServerError}\n" +
                            $"IsAnExceptionHandlingError: {IsAnExceptionHandlingError}\n" +
                            $"IsALoopListeningError: {IsALoopListeningError}";
            }
        }
        protected static class Constants
        {
            public const int BlockedServiceTimeInterval = 600000; //10 Minutes
        }

        /// <summary>
        /// Raised in ProcessResult for results whose payload contains "EntityType" and that are
        /// either deleted or soft-deleted.
        /// </summary>
        public event Action<DocumentEntity<T>> DocumentDeleted;
        /// <summary>
        /// Raised with only the id for every deleted result, before ProcessResult looks at the
        /// payload.
        /// </summary>
        public event Action<string> DocumentIdDeleted;
        public event Action<DocumentEntity<T>> DocumentChanged;
        /// <summary>
        /// Raised for results that are not deleted and whose payload has no "EntityType", with the
        /// payload deserialized straight to T.
        /// </summary>
        public event Action<T> DocumentWithoutEntityChanged;

        /// <summary>
        /// Base changes-feed URL built in the constructor. ListenAsync adds since, feed and
        /// heartbeat to it on every pass.
        /// </summary>
        public Uri ChangesUrl { get; protected set; }

        protected string DatabaseName { get; }

        /// <summary>
        /// Serializes start, stop and filter changes so that IsRunning and the cancellation source
        /// are changed by one caller at a time.
        /// </summary>
        private AsyncMutex RunningMutex { get; } = new();
        private AsyncMutex PauseLoopEventMutex { get; } = new(); //Only used for toggling on/off the PauseLoopsEvent, which is used for pausing and resuming the loops 
        /// <summary>
        /// Created signalled, so loops run until the first failure. Loops wait on it before each
        /// attempt, which makes Reset a pause and Set a resume.
        /// </summary>
        internal AsyncManualResetEvent PauseLoopsEvent { get; } = new(true);

        /// <summary>
        /// Supplies the sleep time used by PauseThenResumeLoopsAsync and by the fallback delays
        /// when error handling itself throws.
        /// </summary>
        internal ExponentialBackoff ExponentialBackoff { get; set; } = new();
        /// <summary>
        /// Updated each time a sequence is saved. GetCurrentStateDetails uses it to report how long
        /// the checkpoint has gone without moving.
        /// </summary>
        private DateTime CheckpointLastUpdated { get; set; } = DateTime.Now;

        /// <summary>
        /// Non-null only when the listener was built with document ids. In that case ListenAsync
        /// sends it as a POST body instead of issuing a GET.
        /// </summary>
        private string Body { get; set; }
        protected CancellationTokenSource CancellationTokenSource { get; set; }

        public bool IsRunning { get; private set; }
        
        public bool StartWasCalled { get; private set; }

        /// <summary>
        /// The checkpoint each longpoll request resumes from. It is set from the starting sequence
        /// and then from each processed result and the batch's last sequence.
        /// </summary>
        internal long LastProcessedSequence { get; private set; }
        /// <summary>
        /// Extra query pairs added to every longpoll URI. They can be changed only while the
        /// listener is stopped.
        /// </summary>
        private Dictionary<string, string> FilterParameters { get; set; }

        internal IReachability Reachability { get; set; }

        ISerializer Serializer { get; }
        protected IPeakHttpClient HttpClient { get; }
        protected Uri DatabaseUri { get; set; }
        protected IRefreshableCredentials RefreshableCredentials { get; }

        /// <summary>
        /// When true, event handlers run on a separate task and their exceptions are logged. When
        /// false, they run inline and their exceptions escape ProcessResult.
        /// </summary>
        private bool ExecuteEventOnThread { get; set; }

        public CheckpointState CurrentState { get; }

        /// <summary>
        /// A one-change probe of the same feed and filter. It is only rendered, with since
        /// appended, in GetCurrentStateDetails.
        /// </summary>
        private Uri NextElementFromFilterUri { get; }  
        /// <summary>
        /// Rebuilt on every ListenAsync pass and kept afterwards, so logs and state details show
        /// the last URI that was requested.
        /// </summary>
        private Uri LongpollUri { get; set; } = null;

        private int BlockedServiceTimeInterval { get; }
        public bool IsBlocked { get; set; }

        public long PreviousProcessedSequence { get; private set; }

        /// <summary>
        /// Builds both feed URIs from the options and chooses POST with a document-id body or GET.
        /// It also subscribes to reachability changes when a Reachability instance is given.
        /// </summary>
        public CouchDBListener(CouchDBListenerOptions listenerOptions)
        {
            Serializer = listenerOptions.Serializer;
            HttpClient = listenerOptions.HttpClient;
            DatabaseUri = listenerOptions.DatabaseUri;
            // The last path segment of the database URI is used as the database name in log
            // properties.
            DatabaseName = DatabaseUri.Segments.Last();
            // For example, limit 100 gives _changes?style=main_only&limit=100&include_docs=true,
            // so each result carries the full document.
            ChangesUrl = listenerOptions.DatabaseUri
                .Append("_changes")
                .AppendQuery("style", "main_only")
                .AppendQuery("limit", listenerOptions.Limit.ToString())
                .AppendQuery("include_docs", "true");

            NextElementFromFilterUri = listenerOptions.DatabaseUri
                .Append("_changes")
                .AppendQuery("limit", "1");

            // A design-document filter takes precedence, so DocumentIds are ignored when both are
            // given. For example, design document "app" with filter "byType" appends
            // filter=app/byType.
            if (listenerOptions.DesignDocumentNameAndFilterName != null)
            {
                ChangesUrl = ChangesUrl.AppendQuery("filter", listenerOptions.DesignDocumentNameAndFilterName.DesignDocumentName + "/" + listenerOptions.DesignDocumentNameAndFilterName.FilterName);
                NextElementFromFilterUri = NextElementFromFilterUri.AppendQuery("filter", listenerOptions.DesignDocumentNameAndFilterName.DesignDocumentName + "/" + listenerOptions.DesignDocumentNameAndFilterName.FilterName);
            }
            else if (listenerOptions.DocumentIds != null)
            {
                // The built-in _doc_ids filter reads the ids from the request body. That is why
                // Body is set here, and a non-null Body makes ListenAsync use POST.
                ChangesUrl = ChangesUrl.AppendQuery("filter", "_doc_ids");
                Body = Serializer.Serialize(new { docIds = listenerOptions.DocumentIds.ToArray() });
            }

            if (listenerOptions.Descending)
            {
                ChangesUrl = ChangesUrl.AppendQuery("descending", "true");
            }

            RefreshableCredentials = listenerOptions.RefreshableCredentials;
            ExecuteEventOnThread = listenerOptions.ExecuteEventOnThread;
            CurrentState = new CheckpointState();
            BlockedServiceTimeInterval = listenerOptions.BlockedServiceTimeInterval;
            // Creates a source up front so that Cancel and GetStartingSequenceAsync have one even
            // before StartListeningAsync runs.
            GetNewCancellationTokenSource();

            if (listenerOptions.Reachability != null)
            {
                Reachability = listenerOptions.Reachability;
                // The handler only ever resumes paused loops. It never pauses them.
                Reachability.ReachabilityChanged += async isReachable => await HandleReachabilityChangedAsync(isReachable).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Holds RunningMutex so the check and the assignment cannot interleave with a start or
        /// stop. Throws InvalidOperationException while IsRunning is true.
        /// </summary>
        public virtual async Task SetFilterParametersAsync(Dictionary<string, string> filterParameters)
        {
            using (await RunningMutex.LockAsync().ConfigureAwait(false))
            {
                if (IsRunning)
                {
                    throw new InvalidOperationException("Can't change parameter when the module is running");
                }
                FilterParameters = filterParameters;
            }
        }

        /// <summary>
        /// Returns once the work is scheduled, not once listening has begun. A second call while
        /// running does nothing.
        /// </summary>
        public async Task StartListeningAsync()
        {
            using (await RunningMutex.LockAsync().ConfigureAwait(false))
            {
                if (!IsRunning)
                {
                    // Replaces the source that a previous StopAsync cancelled, so the new loops do
                    // not exit straight away.
                    GetNewCancellationTokenSource();

                    IsRunning = true;
                    // Fire-and-forget: the starting sequence is fetched, with retries, off the
                    // caller's thread. ListenAsync is launched only after it succeeds.
                    _ = Task.Run(async () =>
                    {
                        long lastSequence = await GetStartingSequenceAsync(CancellationTokenSource.Token).ConfigureAwait(false);

                        LastProcessedSequence = lastSequence;

                        // GetStartingSequenceAsync returns -1 only when cancelled, so a stop
                        // during start-up means ListenAsync never runs.
                        if (LastProcessedSequence > -1)
                        {
                            _ = Task.Run(() => ListenAsync(CancellationTokenSource.Token));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Starts the listener synchronously
        /// </summary>
        public void Start()
        {
            // Blocks the caller. A failure surfaces wrapped in an AggregateException, as Task.Wait
            // does.
            StartAsync().Wait();
        }

        /// <summary>
        /// Starts the listener
        /// </summary>
        public async Task StartAsync()
        {
            // Set before the reachability check so later ReachabilityChanged events are not
            // ignored by HandleReachabilityChangedAsync.
            StartWasCalled = true;
            // When the endpoint is reachable now, this cancels any backoff pause left over from an
            // earlier run, so listening resumes at once.
            if (Reachability != null && Reachability.GetIsReachable(true))
            {
                using (await PauseLoopEventMutex.LockAsync().ConfigureAwait(false))
                {
                    PauseLoopsEvent.Set();
                }
            }
            await StartListeningAsync().ConfigureAwait(false);
        }

        public void Stop()
        {
            // Blocks the caller until StopAsync completes.
            StopAsync().Wait();
        }

        /// <summary>
        /// Cancelling wakes loops waiting on PauseLoopsEvent or on a longpoll. Clearing
        /// StartWasCalled makes later reachability events no-ops.
        /// </summary>
        public async Task StopAsync()
        {
            using (await RunningMutex.LockAsync().ConfigureAwait(false))
            {
                Cancel();
                IsRunning = false;
                StartWasCalled = false;
            }
        }

        /// <summary>
        /// Disposes the previous source before replacing it, so the old token must no longer be
        /// needed by running loops.
        /// </summary>
        private void GetNewCancellationTokenSource()
        {
            CancellationTokenSource.SafeDispose();
            CancellationTokenSource = new CancellationTokenSource();
        }
        /// <summary>
        /// Skips Cancel when cancellation was already requested, so calling StopAsync twice only
        /// cancels once.
        /// </summary>
        private void Cancel()
        {
            if (!CancellationTokenSource.IsCancellationRequested) 
            {
                CancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Has effect only after StartAsync and before StopAsync. A change to unreachable is
        /// ignored, because the loops pause on their own when requests fail.
        /// </summary>
        protected async Task HandleReachabilityChangedAsync(bool isReachable)
        {
            if (!StartWasCalled) 
            {
                return;
            }
            if (isReachable)
            {
                using (await PauseLoopEventMutex.LockAsync().ConfigureAwait(false))
                {
                    PauseLoopsEvent.Set(); 
                }
            }
        }

        /// <summary>
        /// The pairs are added in the dictionary's enumeration order. A null or empty dictionary
        /// leaves LongpollUri as it is.
        /// </summary>
        private void ApplyFilterParameters()
        {
            if (FilterParameters != null && FilterParameters.Count > 0)
            {
                LongpollUri = FilterParameters.Aggregate(LongpollUri, (current, next) => current.AppendQuery(next.Key, next.Value));
            }
        }

        /// <summary>
        /// Retries until it succeeds or is cancelled. The base version returns the database's
        /// current last sequence, so changes made before the listener started are not replayed.
        /// </summary>
        protected virtual async Task<long> GetStartingSequenceAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Waiting here turns each failed attempt into a backoff pause, because the catch
                // block clears the event.
                await PauseLoopsEvent.WaitAsync(cancellationToken);
                
                try
                {
                    HttpDatabaseInformation dbInfo = null;
                    dbInfo = await HttpClient.GetAsync<HttpDatabaseInformation>(DatabaseUri, RefreshableCredentials, CancellationTokenSource.Token).ConfigureAwait(false);
                    return dbInfo.LastSequence;
                }
                catch (Exception e)
                {
                    try
                    {
                        // A cancellation caused by StopAsync is reported as -1 rather than logged.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return -1;
                        }
                        // Cancellations, authentication failures and offline errors are expected
                        // while waiting, so they pause the loop without being logged.
                        if (!e.IsOrContainsExceptionOf<TaskCanceledException>() && !e.IsDueToAuthentication() && !e.IsDueToOffline(false))
                        {
                            Logger.Log("An error occurred while getting the starting Sequence", e, new Dictionary<string, string> { { "person.username", DatabaseName } });
                        }
                        await PauseThenResumeLoopsAsync();
                    }
                    catch(Exception ex) 
                    {
                        Logger.Log("An error occurred while handling an exception in GetStartingSequenceAsync", ex, new Dictionary<string, string> { { "person.username", DatabaseName },
                                { "Uri", LongpollUri?.ToString() } });
                        // When handling the error fails, the loop sleeps for the backoff directly
                        // instead of relying on the pause event.
                        await Task.Delay(ExponentialBackoff.GetSleepTime()).ConfigureAwait(false);
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Clears PauseLoopsEvent so every loop blocks at its next wait, then sets it again on a
        /// background task after one backoff interval. The caller continues without waiting for the
        /// delay.
        /// </summary>
        protected async Task PauseThenResumeLoopsAsync() 
        {
            using (await PauseLoopEventMutex.LockAsync().ConfigureAwait(false))
            {
                // Only the reset takes the mutex. The delayed Set below and a reachability Set can
                // each end the pause.
                PauseLoopsEvent.Reset(); 
            }
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(ExponentialBackoff.GetSleepTime()).ConfigureAwait(false);
                    PauseLoopsEvent.Set();
                }
                catch (Exception e)
                {
                    Logger.Log("An error occurred when resuming the loops in the couchdbListener", e);
                }
            });
        }

        /// <summary>
        /// Each pass issues one longpoll request from LastProcessedSequence, processes the returned
        /// results in order, and saves the checkpoint after each one. Errors pause the loop and the
        /// same sequence is requested again on the next pass.
        /// </summary>
        private async Task ListenAsync(CancellationToken cancellationToken)
        {
            Changes changes = null;

            while (!cancellationToken.IsCancellationRequested)
            {
                await PauseLoopsEvent.WaitAsync(cancellationToken);

                // Clears the previous pass's flags, so CurrentState always describes the request
                // in progress or the last one that was made.
                CurrentState.ResetState();
                // Cleared first so that if building the URI throws, the logs show no stale URI.
                LongpollUri = null;

                try
                {
                    // For example, LastProcessedSequence 42 gives
                    // since=42&feed=longpoll&heartbeat=50000. The server holds the request open
                    // until a change arrives and keeps it alive with heartbeats.
                    LongpollUri = ChangesUrl
                        .AppendQuery("since", LastProcessedSequence.ToString())
                        .AppendQuery("feed", "longpoll")
                        .AppendQuery("heartbeat", "50000");

                    ApplyFilterParameters();

                    // POST is used only in document-id mode, because the ids travel in the body.
                    if (Body != null)
                    {
                        changes = await HttpClient.PostLongpollAsync<Changes>(LongpollUri, RefreshableCredentials, Body, cancellationToken).ConfigureAwait(false);
                        CurrentState.LongpollPostExecuted = true;
                    }
                    else
                    {
                        changes = await HttpClient.GetLongpollAsync<Changes>(LongpollUri, RefreshableCredentials, cancellationToken).ConfigureAwait(false);
                        CurrentState.LongpollGetExecuted = true;
                    }
                    CurrentState.LongpollCallsExecuted = true;

                    // A null reply or an empty result list ends the pass without moving the
                    // checkpoint.
                    if (changes != null && changes.Results.Length > 0)
                    {
                        CurrentState.AnyResultsToProcess = true;
                        foreach (Changes.Result result in changes.Results)
                        {
                            CurrentState.ResetStateForCurrentDocumentProcessed();
                            CurrentState.CurrentDocumentProcessed = result.Id;

                            // If ProcessResult throws, the sequence is not saved. The catch below
                            // pauses and the next pass asks again from the same since, so this
                            // result and the ones after it are read again.
                            ProcessResult(result);
                            CurrentState.PreviousDocumentProcessed = result.Id;
                            CurrentState.ProcessResultExecuted = true;  

                            // Saved after every result, so a failure part way through a batch
                            // resumes just after the last document that was handled.
                            await SaveLastSequenceAsync(result.Sequence).ConfigureAwait(false);
                            LastProcessedSequence = result.Sequence;
                            CurrentState.FirstSaveLastSequenceExecuted = true;
                            CheckpointLastUpdated = DateTime.Now;
                        }

                        // For example, results with sequences 10 and 11 and a last sequence of 14
                        // save 10, then 11, then 14.
                        if (LastProcessedSequence != changes.LastSequence)
                        {
                            // We save this even though we've processed all the changes, because sometimes the last sequence change is unrelated (like a design document change), but the
                            // lastSequence has changed - it can save much more time if saves this to the database
                            await SaveLastSequenceAsync(changes.LastSequence).ConfigureAwait(false);
                            LastProcessedSequence = changes.LastSequence;
                            CurrentState.SecondSaveLastSequenceExecuted = true;

                            CheckpointLastUpdated = DateTime.Now;
                        }
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        // A stop during the longpoll shows up as an exception. It ends the loop
                        // quietly instead of pausing.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // Heartbeat timeouts, JSON errors, HTTP 500 replies and offline errors are
                        // not logged, but like any other error they still cause a pause.
                        if (!e.IsDueToTimeoutOnHeartbeat(cancellationToken) && !e.IsOrContainsExceptionOf<JsonException>())
                        {
                            if (!e.IsOrContainsExceptionOf<HttpRequestStatusCodeException>(exception => exception.StatusCode == HttpStatusCode.InternalServerError) &&
                                !e.IsDueToOffline(false))
                            {

                                Logger.Log("An error occurred while listening in CouchDBListener", e, new Dictionary<string, string> { { "person.username", DatabaseName },
                                { "Uri", LongpollUri?.ToString() } });
                            }

                        }
                        // The flag is set for every caught error that reaches this point, whether
                        // it was logged or not.
                        CurrentState.IsAHeartbeatJsonOrInternalServerError = true; 
                        await PauseThenResumeLoopsAsync();
                    }
                    catch (Exception ex)
                    {
                        CurrentState.IsAnExceptionHandlingError = true;
                        Logger.Log("An error occurred while handling an exception in CouchDBListener", ex, new Dictionary<string, string> { { "person.username", DatabaseName },
                                { "Uri", LongpollUri?.ToString() } });
                        // If error handling throws, the pause event may not have been cleared, so
                        // this delay keeps the loop from retrying at once.
                        await Task.Delay(ExponentialBackoff.GetSleepTime()).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Routes one change to the events. A deleted result always raises DocumentIdDeleted first.
        /// A payload containing "EntityType" becomes DocumentEntity&lt;T&gt; and raises
        /// DocumentDeleted or DocumentChanged. Any other payload that is not deleted becomes T and
        /// raises DocumentWithoutEntityChanged.
        /// </summary>
        public virtual void ProcessResult(Changes.Result result)
        {
            if (result.Deleted)
            {
                // On the separate-task path a handler exception is logged and does not stop
                // processing. On the inline path it propagates to ListenAsync.
                if (ExecuteEventOnThread)
                {
                    PeakTask.Run(() =>
                    {
                        try
                        {
                            DocumentIdDeleted.Execute(result.Id);
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e);
                        }
                    });
                }
                else
                {
                    DocumentIdDeleted.Execute(result.Id);
                }
                CurrentState.DocumentIdDeletedExecuted = true;
            }

            // The payload is a JSON string held in a JValue. A plain substring test for
            // "EntityType" picks which type to deserialize into.
            if (((string)((JValue)result.Document).Value).Contains("EntityType"))
            {
                DocumentEntity<T> document;
                try
                {
                    document = Serializer.Deserialize<DocumentEntity<T>>((string)((JValue)result.Document).Value);
                }
                catch (Exception e)
                {
                    // A JSON error is logged and the result is skipped. ListenAsync still saves
                    // its sequence, so it is not retried. Other exceptions propagate and cause the
                    // retry.
                    if (e.IsOrContainsExceptionOf<JsonException>())
                    {
                        Logger.Log("An deserialization error occurred while listening in CouchDBListener", e, new Dictionary<string, string> { { "databaseName", DatabaseName },
                                { "documentId", result.Id } });
                        return;
                    }
                    throw;
                }

                // A result deleted on the server ends up here too, so it raises both
                // DocumentIdDeleted and DocumentDeleted. A soft-deleted one raises only
                // DocumentDeleted.
                if (result.Deleted || document.IsSoftDeleted)
                {
                    if (ExecuteEventOnThread)
                    {
                        PeakTask.Run(() =>
                        {
                            try
                            {
                                DocumentDeleted.Execute(document);
                            }
                            catch (Exception e)
                            {
                                Logger.Log(e);
                            }
                        });
                    }
                    else
                    {
                        DocumentDeleted.Execute(document);
                    }
                    CurrentState.DocumentDeletedExecuted = true;

                    return;
                }

                // A document that is not deleted but has a null Entity raises no event.
                if (result.Document != null && document.Entity != null)
                {
                    if (ExecuteEventOnThread)
                    {
                        PeakTask.Run(() =>
                        {
                            try
                            {
                                DocumentChanged.Execute(document);
                            }
                            catch (Exception e)
                            {
                                Logger.Log(e);
                            }
                        });
                    }
                    else
                    {
                        DocumentChanged.Execute(document);
                    }
                    CurrentState.DocumentChangedExecuted = true;

                    return;
                }
            }
            else if (!result.Deleted)
            {
                // Reached only for payloads without "EntityType". A deleted result of this kind
                // raises only DocumentIdDeleted above.
                T document;
                try
                {
                    document = Serializer.Deserialize<T>((string)((JValue)result.Document).Value);
                }
                catch (Exception e) when (e.IsOrContainsExceptionOf<JsonException>())
                {
                    Logger.Log("An deserialization error occurred while listening in CouchDBListener", e, new Dictionary<string, string> { { "databaseName", DatabaseName },
                            { "documentId", result.Id } });
                    return;
                }

                // The same threading choice as the other events: a separate task with logged
                // exceptions, or inline with exceptions propagating.
                if (ExecuteEventOnThread)
                {
                    PeakTask.Run(() =>
                    {
                        try
                        {
                            DocumentWithoutEntityChanged.Execute(document);
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e);
                        }
                    });
                }
                else
                {
                    DocumentWithoutEntityChanged.Execute(document);
                }
                CurrentState.DocumentWithoutEntityChangedExecuted = true;
            }
        }

        /// <summary>
        /// The base version does not store anything. Overrides can persist the sequence, and
        /// ListenAsync awaits this before moving LastProcessedSequence.
        /// </summary>
        protected virtual Task SaveLastSequenceAsync(long sequence)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Detaches all handlers before stopping, so no event fires for a result still being
        /// processed. Stop blocks until the listener is marked stopped.
        /// </summary>
        public virtual void Dispose()
        {
            DocumentChanged = null;
            DocumentDeleted = null;
            DocumentIdDeleted = null;
            DocumentWithoutEntityChanged = null;
            Stop();
            Reachability.SafeDispose();
        }

        /// <summary>
        /// A snapshot for diagnostics. NextElementFromFilterUri with since set to the checkpoint
        /// gives the request that would return the next single change.
        /// </summary>
        public Dictionary<string, string> GetCurrentStateDetails()
        {
            return new Dictionary<string, string>
            {
                { "LongPollUrl", LongpollUri?.ToString() },
                { "LastProcessedSequence", LastProcessedSequence.ToString() },
                { "NextElementFromFilterUri", NextElementFromFilterUri.AppendQuery("since", LastProcessedSequence.ToString()).ToString() },
                { "CheckpointLastUpdated", CheckpointLastUpdated.ToString(CultureInfo.InvariantCulture) },
                { "TimeElapsedSinceLastCheckpointUpdate", (DateTime.Now - CheckpointLastUpdated).ToString() },
                { "CurrentState", CurrentState?.ToString() }, //last processed document, what's the state of the processing
                { "EndpointIsReachable", Reachability?.GetIsReachable(false).ToString() },
                { "IsRunning", IsRunning.ToString() }, //have we been manually stopped
                { "IsBlocked", IsBlocked.ToString() }
            };
        }
    }
}
