using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Peak.Tools;

namespace PilgrimFramework.Models
{

    public class ReplicationOptions
    {
        public static class Constants
        {
            public const int DefaultReplicationChunk = 200;
            public const int SmallChunkSize = 5;
        }

        /// <summary>
        /// Constructor with minimal information. This is mostly for internal uses. Defaults to 200 chunks size.
        /// </summary>
        /// <param name="continuous">Whether or not the replication job should run once, or run constantly.</param>
        /// <param name="reverse">Whether or not the replication proceeds from local to remote or the reverse.</param>
        /// <param name="refreshRate">Processing refresh rate for whenever the replicator should be checking the queue again.</param>
        /// <param name="filterName">The name of the filter used during the replication.</param>
        /// <param name="filterParameters">The parameters to pass to the filter used during the replication.</param>
        /// <param name="documentIds">The ids of the documents to replicate.</param>
        /// <param name="filterView">The view to filter as.</param>
        /// <param name="statusChanged">The method to call when the replication has changed status.</param>
        /// <param name="excludes">A function to pass to exclude post docs on replication.</param>
        /// <param name="excludesKey">The key identifier for the current excludes function.</param>
        /// <param name="transform">A function to transform json doc to post on replication.</param>
        /// <param name="transformKey">The key identifier for the current transform function.</param>
        /// <param name="version">The version of the database to replicate.</param>
        /// <param name="areRevisionsChunked">Are the revisions send in the _changes chunked.</param>
        /// <param name="handleDocumentReplicated">Handle what happen when document is replicated.</param>
        /// <param name="shouldIgnoreUselessDeletedRevs">Should the syncer ignore revision unknown to server that are deleted.</param>
        /// <param name="chunkSize">Size of the change processing queue (default:200).</param>
        /// <param name="shouldStartFailSafe">Should the syncer backup its checkpoint before sync.</param>
        /// <param name="shouldRecoverFromZero">Should the syncer set back its sequence number to zero when missing docs are found.</param>
        /// <param name="customAffixCheckpointName">A custom checkpoint name for this sync flow (used in cases where before/after sync callbacks and/or conflict resolver callbacks are used, and hence the replication flows between the two dbs are different</param>
        /// <param name="previousFormModelAndTemplateModelVersion">When non-null, it's the PFM v. that was in use for the last sync. So - this sync run should try to recover any docs that are in any non-current form or template v. from the pull repl.</param>
        /// <param name="currentFormModelAndTemplateModelVersion">The PFM form and templates version that is current at the time this sync is starting.  (Note - this is the value that should be persisted and passed on the _next_ sync).</param>
        public ReplicationOptions(bool continuous, bool reverse, RefreshRate refreshRate, string filterName, IDictionary<string, string> filterParameters,
            IEnumerable<string> documentIds, string filterView, Action<ReplicationStatus, Exception> statusChanged, Func<string, bool> excludes, string excludesKey, Func<string, string> transform, string transformKey, string version, bool areRevisionsChunked = false, Action handleDocumentReplicated = null, bool shouldIgnoreUselessDeletedRevs = false, int chunkSize = 0, bool shouldStartFailSafe = false, bool shouldRecoverFromZero = false, 
            string customAffixCheckpointName = null, int? previousFormModelAndTemplateModelVersion = null, int currentFormModelAndTemplateModelVersion = 0, bool shouldStartFromLastSequenceOnColdstart = false, string previousCheckpointId = null) : this(version)
        {
            Reverse = reverse;
            Continuous = continuous;
            RefreshRate = refreshRate;
            StatusChanged = statusChanged;
            FilterName = filterName;
            FilterView = filterView;
            AreRevisionsChunked = areRevisionsChunked;
            HandleDocumentReplicated = handleDocumentReplicated;
            ShouldIgnoreUselessDeletedRevs = shouldIgnoreUselessDeletedRevs;
            ProcessChunkSize = chunkSize > 0 ? chunkSize : Constants.DefaultReplicationChunk;
            ShouldStartFailSafe = shouldStartFailSafe;
            ShouldRecoverFromZero = shouldRecoverFromZero;
            CustomAffixCheckpointName = customAffixCheckpointName;
            PreviousFormModelAndTemplateModelVersion = previousFormModelAndTemplateModelVersion;
            CurrentFormModelAndTemplateModelVersion = currentFormModelAndTemplateModelVersion;
            ShouldStartFromLastSequenceOnColdstart = shouldStartFromLastSequenceOnColdstart;
            PreviousCheckpointId = previousCheckpointId;

            if (documentIds != null)
            {
                DocumentIds = new List<string>(documentIds).AsReadOnly();
            }

            if (filterParameters != null)
            {
                FilterParameters = new ReadOnlyDictionary<string, string>(filterParameters);
            }

            Excludes = excludes;
            if (Excludes != null)
            {
                if (excludesKey.IsNullOrEmpty())
                {
                    throw new ArgumentNullException("excludesKey");
                }
                ExcludesKey = excludesKey;
            }

            Transform = transform;
            if (Transform != null)
            {
                if (transformKey.IsNullOrEmpty())
                {
                    throw new ArgumentNullException("transformKey");
                }
                TransformKey = transformKey;
            }
        }

        /// <summary>
        /// Constructor for filtered ReplicationOptions.
        /// </summary>
        /// <param name="filterName">Filter name.</param>
        /// <param name="filterParameters">Filter parameters.</param>
        /// <param name="version">Database version.</param>
        internal ReplicationOptions(string filterName, IDictionary<string, string> filterParameters, string version = null) : this(version)
        {
            FilterName = filterName;
            if (filterParameters != null)
            {
                FilterParameters = new ReadOnlyDictionary<string, string>(filterParameters);
            }
        }

        /// <summary>
        /// Constructor for document ids filtered ReplicationOptions.
        /// </summary>
        /// <param name="documentIds">The document ids to filter against.</param>
        /// <param name="version">Database version.</param>
        internal ReplicationOptions(IEnumerable<string> documentIds, string version = null) : this(version)
        {
            DocumentIds = new List<string>(documentIds).AsReadOnly();
        }

        /// <summary>
        /// Constructor for the ReplicationOptions with specific chunk space.
        /// </summary>
        /// <param name="processChunkSize">Process chunk size.</param>
        /// <param name="documentIds">The document ids to filter against.</param>
        /// <param name="version">Database version.</param>
        internal ReplicationOptions(int processChunkSize, IEnumerable<string> documentIds, string version = null) : this(version)
        {
            ProcessChunkSize = processChunkSize;
            DocumentIds = new List<string>(documentIds).AsReadOnly();
        }

        /// <summary>
        /// Constructor for the ReplicationOptions.
        /// </summary>
        /// <param name="continuous">Continuous</param>
        /// <param name="statusChanged">Handle the status change.</param>
        /// <param name="version">Database version.</param>
        internal ReplicationOptions(bool continuous, Action<ReplicationStatus, Exception> statusChanged, string version = null) : this(version)
        {
            Continuous = continuous;
            StatusChanged = statusChanged;
        }
        
        internal ReplicationOptions(bool continuous, bool shouldStartFromLastSequenceOnColdstart , Action<ReplicationStatus, Exception> statusChanged, string version = null) : this(continuous, statusChanged,version)
        {
            ShouldStartFromLastSequenceOnColdstart = shouldStartFromLastSequenceOnColdstart;
        }

        /// <summary>
        /// Constructor for the ReplicationOptions with specific chunk space.
        /// </summary>
        /// <param name="continuous">Continuous</param>
        /// <param name="processChunkSize">Process chunk size.</param>
        internal ReplicationOptions(bool continuous, int processChunkSize)
        {
            Continuous = continuous;
            ProcessChunkSize = processChunkSize;
        }

        /// <summary>
        /// Constructor for the ReplicationOptions.
        /// </summary>
        /// <param name="continuous">Continuous</param>
        /// <param name="reverse">Reverse</param>
        internal ReplicationOptions(bool continuous, bool reverse)
        {
            Reverse = reverse;
            Continuous = continuous;
            ProcessChunkSize = Constants.DefaultReplicationChunk;
        }
        
        /// <summary>
        /// Constructor for the ReplicationOptions.
        /// </summary>
        /// <param name="continuous">Continuous</param>
        /// <param name="reverse">Reverse</param>
        internal ReplicationOptions(bool continuous, bool reverse, bool shouldStartFromLastSequenceOnColdstart)
        {
            Reverse = reverse;
            Continuous = continuous;
            ProcessChunkSize = Constants.DefaultReplicationChunk;
            ShouldStartFromLastSequenceOnColdstart = shouldStartFromLastSequenceOnColdstart;
        }
        
        /// <summary>
        /// Constructor for the ReplicationOptions with specific chunk space.
        /// </summary>
        /// <param name="continuous">Continuous</param>
        /// <param name="reverse">Reverse</param>
        /// <param name="processChunkSize">Process chunk size.</param>
        internal ReplicationOptions(bool continuous, bool reverse, int processChunkSize)
        {
            Reverse = reverse;
            Continuous = continuous;
            ProcessChunkSize = processChunkSize;
        }

        /// <summary>
        /// Constructor for the ReplicationOptions with specific chunk space and refresh rates.
        /// </summary>
        /// <param name="continuous">Continuous</param>
        /// <param name="reverse">Reverse</param>
        /// <param name="processChunkSize">Process chunk size.</param>
        /// <param name="refreshRate">Refresh rate.</param>
        internal ReplicationOptions(bool continuous, bool reverse, int processChunkSize, RefreshRate refreshRate)
        {
            Reverse = reverse;
            Continuous = continuous;
            ProcessChunkSize = processChunkSize;
            RefreshRate = refreshRate;
        }

        /// <summary>
        /// Constructor for the ReplicationOptions with specific chunk space and filter.
        /// </summary>
        /// <param name="continuous">Continuous</param>
        /// <param name="reverse">Reverse</param>
        /// <param name="processChunkSize">Process chunk size.</param>
        /// <param name="filterName">Filter name.</param>
        /// <param name="filterParameters">Filter parameters.</param>
        internal ReplicationOptions(bool continuous, bool reverse, int processChunkSize, string filterName, IDictionary<string, string> filterParameters)
        {
            Reverse = reverse;
            Continuous = continuous;
            ProcessChunkSize = processChunkSize;
            FilterName = filterName;
            if (filterParameters != null)
            {
                FilterParameters = new ReadOnlyDictionary<string, string>(filterParameters);
            }
        }

        /// <summary>
        /// Default constructor set defaults.
        /// </summary>
        /// <param name="version">Database version.</param>
        internal ReplicationOptions(string version = null)
        {
            ProcessChunkSize = Constants.DefaultReplicationChunk;
            ShouldStartFailSafe = false;
            ShouldRecoverFromZero = false;
            Version = version;
        }

        /// <summary>
        /// Constructor for chunked revisions
        /// </summary>
        /// <param name="areRevisionsChunked">Are the revisions chunked.</param>
        /// <param name="version">Database version.</param>
        internal ReplicationOptions(bool areRevisionsChunked, string version = null) : this(version)
        {
            AreRevisionsChunked = areRevisionsChunked;
        }

        /// <summary>
        /// Constructor specifying the refresh rate of the syncer worker.
        /// </summary>
        /// <param name="refreshRate">The refresh rate.</param>
        /// <param name="version">Database version.</param>
        internal ReplicationOptions(RefreshRate refreshRate, string version = null) : this(version)
        {
            RefreshRate = refreshRate;
        }

        /// <summary>
        /// Constructor for continuous long polling replication. Replication stays open for the specified time (timeout)
        /// and sends heartbeats to indicate its alive.
        /// </summary>
        /// <param name="heartbeat">Heartbeat to indicate that the replication is alive.</param>
        /// <param name="timeout">Timeout for which the replication stays open.</param>
        /// <param name="version">Database version.</param>
        internal ReplicationOptions(int heartbeat, int timeout, string version = null) : this(version)
        {
            Continuous = true;
            Heartbeat = heartbeat;
            Timeout = timeout;
        }

        internal ReplicationOptions(ReplicationOptions options)
        {
            ProcessChunkSize = options.ProcessChunkSize;
            Heartbeat = options.Heartbeat;
            Timeout = options.Timeout;
            Continuous = options.Continuous;
            Reverse = options.Reverse;
            StatusChanged = options.StatusChanged;
            FilterName = options.FilterName;
            FilterView = options.FilterView;
            DocumentIds = options.DocumentIds;
            FilterParameters = options.FilterParameters;
            AreRevisionsChunked = options.AreRevisionsChunked;
            ShouldIgnoreUselessDeletedRevs = options.ShouldIgnoreUselessDeletedRevs;
            RefreshRate = options.RefreshRate;
            ShouldStartFailSafe = options.ShouldStartFailSafe;
            ShouldRecoverFromZero = options.ShouldRecoverFromZero;
            Excludes = options.Excludes;
            ExcludesKey = options.ExcludesKey;
            Transform = options.Transform;
            TransformKey = options.TransformKey;
            Version = options.Version;

            PreviousFormModelAndTemplateModelVersion = options.PreviousFormModelAndTemplateModelVersion;
            CurrentFormModelAndTemplateModelVersion = options.CurrentFormModelAndTemplateModelVersion;
            ShouldStartFromLastSequenceOnColdstart = options.ShouldStartFromLastSequenceOnColdstart;
            CustomAffixCheckpointName = options.CustomAffixCheckpointName;
            PreviousCheckpointId = options.PreviousCheckpointId;
            HandleDocumentReplicated = options.HandleDocumentReplicated;
        }

        /// <summary>
        /// Copy constructor to be used by synchronizer.
        /// </summary>
        /// <param name="options">The options to copy.</param>
        /// <param name="continuous">The continuous option value.</param>
        internal ReplicationOptions(ReplicationOptions options, bool continuous) : this(options)
        {
            Continuous = continuous;
        }

        /// <summary>
        /// Copy constructor to be used by synchronizer.
        /// </summary>
        /// <param name="options">The options to copy.</param>
        /// <param name="continuous">The continuous option value.</param>
        /// <param name="reverse">The reverse option value.</param>
        internal ReplicationOptions(ReplicationOptions options, bool continuous, bool reverse) : this(options, continuous)
        {
            Reverse = reverse;
        }

        /// <summary>
        /// Copy constructor to be used by synchronizer.
        /// </summary>
        /// <param name="options">The options to copy.</param>
        /// <param name="continuous">The continuous option value.</param>
        /// <param name="reverse">The reverse option value.</param>
        /// <param name="shouldUseSmallChunks">Flag indicating if we should use small chunk sizes (slow query processing).</param>
        internal ReplicationOptions(ReplicationOptions options, bool continuous, bool reverse, bool shouldUseSmallChunks) : this(options, continuous,
            reverse)
        {
            ProcessChunkSize = shouldUseSmallChunks ? Constants.SmallChunkSize : options.ProcessChunkSize;
        }

        /// <summary>
        /// Copy constructor to be used by synchronizer.
        /// </summary>
        /// <param name="options">The options to copy.</param>
        /// <param name="filterParameters">The filter parameters.</param>
        internal ReplicationOptions(ReplicationOptions options, ReadOnlyDictionary<string, string> filterParameters) : this(options)
        {
            FilterParameters = filterParameters;
        }

        public bool Continuous { get; private set; }
        public bool Reverse { get; }
        public RefreshRate RefreshRate { get; }
        public int ProcessChunkSize { get; }
        public bool AreRevisionsChunked { get; }
        public bool ShouldIgnoreUselessDeletedRevs { get; }
        public bool ShouldStartFailSafe { get; }
        public bool ShouldRecoverFromZero { get; }
        public bool ShouldStartFromLastSequenceOnColdstart { get; }
        public ReadOnlyCollection<string> DocumentIds { get; }
        public string FilterView { get; }
        public Action<ReplicationStatus, Exception> StatusChanged { get; }
        public Action HandleDocumentReplicated { get; }
        public string FilterName { get; }
        public ReadOnlyDictionary<string, string> FilterParameters { get; }
        public Func<string, bool> Excludes { get; }
        public string ExcludesKey { get; }
        internal int Heartbeat { get; }

        internal int Timeout { get; }

        public Func<string, string> Transform { get; set; }

        public string TransformKey { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// The affix to use to create the internal document that tracks the checkpoint for replications/syncs. 
        /// Default is null, which passes no custom affix - and the db will use the Db Unique Id a suffix.
        /// Affixes are useful to keep multiple checkpoint records while using one single local database via multiple endpints.
        /// </summary>
        public string CustomAffixCheckpointName { get; set; }

        /// <summary>
        /// Used when we do not have a single pair of source and target databases, that can be globally paired together.
        /// The use-case is that each cron-sync job (aka, "run") has its own couch db, which is reset on job completion.
        /// Hence, the source for the sync is a different database on each call.
        /// The problem is, form models and checktemplate models are created or updated in the cron-sync DB. Hence, we need to
        /// prevent the repl deleted materialized form and checktemplate docs.
        /// </summary>
        public int? PreviousFormModelAndTemplateModelVersion { get; set; }

        /// <summary>
        /// If, for example, after Version 4 checks were released, a sync job must backtrack all the way to the first check
        /// revision. Any checks in a superseeded check template revision will be pulled down with the "All-Form" view, and
        /// those check models will be considered conflicting with user-data checks. The webrep is built in such a way that
        /// any checks in an old template version (that were enriched in a newer version) will be considered different, and
        /// will be clobbered by the older version, given that they are __potential__ conflicts
        /// </summary>
        public int CurrentFormModelAndTemplateModelVersion { get; set; }

        /// <summary>
        /// By default, null, but the user of the framework can inject this when an "Until" date range is detected on the UI.
        /// The checkpoint id to use when a replication starts, and we need to know we should include all the "previous" revisions - lets call these: the "Past"
        /// When the user changes the date range to: "Since this date", to "Between this and that date", the replication starts receiving the revisions of the documents 
        /// that were updated during the "Past" -> these are the: "Future". Requirements: create a new checkpoint (using the CheckpointId passed here plus a "Future" affix.
        /// This ensures we don't clobber with the "Past, or vice versa. Then, replication of "Future" documents which will show up as "old" now, are replicated as expected.
        /// </summary>
        public string PreviousCheckpointId { get; set; }

        /// <summary>
        /// Displays the state of the object.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder(1024);
            stringBuilder.AppendLine($"AreRevisionsChunked: {AreRevisionsChunked}");
            stringBuilder.AppendLine($"Continuous: {Continuous}");
            stringBuilder.AppendLine($"CurrentFormModelAndTemplateModelVersion: {CurrentFormModelAndTemplateModelVersion}");
            stringBuilder.AppendLine($"CustomAffixCheckpointName: {CustomAffixCheckpointName}");
            if (DocumentIds != null)
            {
                stringBuilder.AppendLine("DocumentIds:");
                foreach (var value in DocumentIds)
                {
                    stringBuilder.AppendLine($"- {value}");
                }
            }
            stringBuilder.AppendLine($"ExcludesKey: {ExcludesKey}");
            stringBuilder.AppendLine($"FilterName: {FilterName}");
            if (FilterParameters != null)
            {
                stringBuilder.AppendLine("FilterParameters:");
                foreach (var value in FilterParameters)
                {
                    stringBuilder.AppendLine($"- {value.Key} | {value.Value}");
                }
            }
            stringBuilder.AppendLine($"FilterView: {FilterView}");
            stringBuilder.AppendLine($"Heartbeat: {Heartbeat}");
            stringBuilder.AppendLine($"PreviousCheckpointId: {PreviousCheckpointId}");
            stringBuilder.AppendLine($"PreviousFormModelAndTemplateModelVersion: {PreviousFormModelAndTemplateModelVersion}");
            stringBuilder.AppendLine($"ProcessChunkSize: {ProcessChunkSize}");
            stringBuilder.AppendLine($"RefreshRate: {RefreshRate}");
            stringBuilder.AppendLine($"Reverse: {Reverse}");
            stringBuilder.AppendLine($"ShouldIgnoreUselessDeletedRevs: {ShouldIgnoreUselessDeletedRevs}");
            stringBuilder.AppendLine($"ShouldRecoverFromZero: {ShouldRecoverFromZero}");
            stringBuilder.AppendLine($"ShouldStartFailSafe: {ShouldStartFailSafe}");
            stringBuilder.AppendLine($"Timeout: {Timeout}");
            stringBuilder.AppendLine($"TransformKey: {TransformKey}");
            stringBuilder.AppendLine($"Version: {Version}");
            return stringBuilder.ToString();
        }
    }
}
