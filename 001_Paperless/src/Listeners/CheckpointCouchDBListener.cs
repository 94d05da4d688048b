/*
 * Keeps a CouchDB change listener's progress in a _local checkpoint document, which CouchDB does
 * not replicate. On start, GetStartingSequenceAsync loads that document and resumes from its
 * Sequence. If the document is missing, it starts from 0 or from the base listener's starting
 * sequence, and in the latter case writes the new checkpoint at once. SaveLastSequenceAsync PUTs
 * the checkpoint with its current revision and keeps the revision CouchDB returns. The shared
 * SequenceCheckpoint and the flags carry state between these calls, so loading must happen before
 * any save or sequence query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;

namespace Obberio.Listeners
{
    /// <summary>
    /// CouchDBListener that updates checkpoint when notification is considered completed.
    /// </summary>
    /// <typeparam name="T">Notification type</typeparam>
    public class CheckpointCouchDBListener<T> : CouchDBListener<T>
    {
        /// <summary>
        /// The option's CheckpointId, e.g. "mail", becomes the document id
        /// "_local/notificationlistener_mail".
        /// </summary>
        public CheckpointCouchDBListener(CheckpointCouchDBListenerOptions listenerOptions) : base(listenerOptions)
        {
            CheckpointId = $"_local/notificationlistener_{listenerOptions.CheckpointId}";
            FromZero = listenerOptions.FromZero;
        }

        public string CheckpointId { get; private set; }

        private bool FromZero { get; }
        private SequenceCheckpoint SequenceCheckpoint { get; set; }
        /// <summary>
        /// Set after a failed save that was not a conflict, so the next save reads the document's
        /// current revision before writing.
        /// </summary>
        private bool ShouldUpdateCheckpointRevision { get; set; }
        /// <summary>
        /// True only once the latest PUT succeeded; each save clears it before trying.
        /// </summary>
        private bool ListenerCheckpointSavedOnDatabase { get; set; }

        /// <summary>
        /// Needs SequenceCheckpoint to be set already; returns the in-memory value, which a save
        /// raises even when its PUT then fails.
        /// </summary>
        public long GetCurrentSequence()
        {
            return SequenceCheckpoint.Sequence;
        }

        /// <summary>
        /// Returns -1 until a save has succeeded, and while the latest save is failing or running;
        /// a checkpoint only loaded from the database also reports -1 here.
        /// </summary>
        public long GetCurrentSequenceOnDatabase()
        {
            if (!ListenerCheckpointSavedOnDatabase)
            {
                return -1;
            }

            return SequenceCheckpoint.Sequence;
        }

        /// <summary>
        /// Retries until it gets a starting sequence or the token is cancelled, and returns -1 on
        /// cancellation; each attempt first waits on PauseLoopsEvent, so paused loops hold it back.
        /// </summary>
        protected override async Task<long> GetStartingSequenceAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await PauseLoopsEvent.WaitAsync(cancellationToken);

                try
                {
                    SequenceCheckpoint result = await HttpClient.GetAsync<SequenceCheckpoint>(DatabaseUri.Append(CheckpointId), RefreshableCredentials, CancellationTokenSource.Token)
                                                                .ConfigureAwait(false);
                    SequenceCheckpoint = result;

                    return SequenceCheckpoint.Sequence;
                }
                catch (Exception ex)
                {
                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return -1;
                        }

                        // A missing checkpoint document is a first run for this CheckpointId, so a
                        // fresh checkpoint is built.
                        if (ex.IsDueToNotFound())
                        {
                            SequenceCheckpoint = new SequenceCheckpoint
                            {
                                Id = CheckpointId,
                                Sequence = FromZero ? 0 : await base.GetStartingSequenceAsync(cancellationToken).ConfigureAwait(false)
                            };

                            // A -1 from the base class is passed on without saving anything.
                            if (SequenceCheckpoint.Sequence == -1)
                            {
                                return -1;
                            }

                            // With FromZero the new checkpoint stays in memory until the first
                            // save; otherwise it is written now, so a restart resumes from the
                            // same point.
                            if (!FromZero)
                            {
                                try
                                {
                                    await SaveLastSequenceAsync(SequenceCheckpoint.Sequence).ConfigureAwait(false);
                                }
                                catch (Exception)
                                {
                                    // A failed first save restarts the whole attempt, so the next
                                    // pass reads the document from the database again.
                                    await PauseThenResumeLoopsAsync();
                                    continue;
                                }
                            }

                            return SequenceCheckpoint.Sequence;
                        }

                        // Cancellations, authentication failures and offline failures are retried
                        // without logging.
                        if (!ex.IsOrContainsExceptionOf<TaskCanceledException>()
                            && !ex.IsDueToAuthentication()
                            && !ex.IsDueToOffline(false))
                        {
                            Logger.Log("The listener cannot get the information from the database", ex, new Dictionary<string, string>
                            {
                                ["person.username"] = DatabaseUri.Segments.Last(),
                                ["CheckpointId"] = CheckpointId
                            });
                        }

                        await PauseThenResumeLoopsAsync();
                    }
                    catch (Exception e)
                    {
                        // If handling the error itself throws, the loop logs it and waits an
                        // exponential backoff delay instead of pausing the loops.
                        Logger.Log("An error occurred while handling an exception in GetStartingSequenceAsync", e, new Dictionary<string, string>
                        {
                            ["person.username"] = DatabaseUri.Segments.Last(),
                            ["CheckpointId"] = CheckpointId
                        });
                        await Task.Delay(ExponentialBackoff.GetSleepTime()).ConfigureAwait(false);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Raises the in-memory sequence before storing it, so GetCurrentSequence moves ahead even
        /// if the PUT fails, while GetCurrentSequenceOnDatabase returns -1 until it succeeds.
        /// </summary>
        protected override async Task SaveLastSequenceAsync(long sequence)
        {
            ListenerCheckpointSavedOnDatabase = false;
            SequenceCheckpoint.Sequence = sequence;
            Uri requestUri = null;
            string sequenceCheckpoint = null;
            try
            {
                SequenceCheckpoint.LastModifiedBy = Environment.MachineName;

                if (ShouldUpdateCheckpointRevision)
                {
                    string getCheckpointETag = await HttpClient
                                                     .GetETagAsync(DatabaseUri.Append(SequenceCheckpoint.Id), RefreshableCredentials, CancellationTokenSource.Token)
                                                     .ConfigureAwait(false);
                    // CouchDB sends the revision as a quoted ETag; the first and last characters
                    // are cut, so the ETag "4-abc" with its quotes becomes 4-abc.
                    string checkpointRevision = getCheckpointETag.Substring(1, getCheckpointETag.Length - 2);

                    SequenceCheckpoint.Revision = checkpointRevision;

                    ShouldUpdateCheckpointRevision = false;
                }

                requestUri = DatabaseUri.Append(SequenceCheckpoint.Id);
                sequenceCheckpoint = ParkFramework.Park.Serialize(SequenceCheckpoint);

                RequestResponse requestResponse = await HttpClient.PutAsync<RequestResponse>(requestUri, RefreshableCredentials, sequenceCheckpoint, CancellationTokenSource.Token)
                                                                  .ConfigureAwait(false);
                // Keeping the returned revision lets the next PUT update this document instead of
                // getting a 409 conflict.
                SequenceCheckpoint.Revision = requestResponse.Revision;
                ListenerCheckpointSavedOnDatabase = true;
            }
            catch (Exception ex) when (!ex.IsOrContainsExceptionOf<HttpRequestStatusCodeException>(e => e.StatusCode == HttpStatusCode.Conflict))
            {
                // Failures other than a conflict are logged unless offline, flagged so the next
                // save fetches the revision again, and rethrown.
                if (!ex.IsDueToOffline(true))
                {
                    Logger.Log($"Error saving checkpoint at uri {requestUri}. Checkpoint: {sequenceCheckpoint}", ex, new Dictionary<string, string>
                    {
                        ["person.username"] = DatabaseUri.Segments.Last()
                    });
                }

                ShouldUpdateCheckpointRevision = true;
                throw;
            }
            catch (Exception ex)
            {
                // Rebuilt because requestUri is still null if the failure came before it was
                // assigned.
                requestUri = DatabaseUri.Append(SequenceCheckpoint.Id);

                var customDetails = new Dictionary<string, string>
                {
                    { "person.username", DatabaseUri.Segments.Last() },
                    { "current version was generated by", SequenceCheckpoint.LastModifiedBy }
                };

                try
                {
                    // Reads the stored checkpoint only to log which machine wrote it; a failure of
                    // this read is ignored, so the conflict is still logged and rethrown.
                    SequenceCheckpoint checkpoint = await HttpClient
                                                          .GetAsync<SequenceCheckpoint>(requestUri, RefreshableCredentials, CancellationTokenSource.Token)
                                                          .ConfigureAwait(false);

                    customDetails.Add("conflicted version was generated by", checkpoint.LastModifiedBy);
                }
                catch (Exception)
                {
                }

                Logger.Log($"Error saving checkpoint because of conflict at uri {requestUri}. Checkpoint: {sequenceCheckpoint}", ex, customDetails);
                throw;
            }
        }
    }
}
