/*
 * Builds and starts the continuous cloud replications for one company database: four filtered
 * pulls (workspace models, normal models, archived-form history, deleted models) and one
 * unfiltered push, all using the company's cloud URI and RefreshableCredentials. After each pull
 * is created, its checkpoint id is saved into DatabaseInformations when the replication reports an
 * updated checkpoint. The workspace and history pulls also save the form/template model version,
 * so the next start can send them back. When a changed LocalCheckpointByCompany document arrives
 * through the CouchDB listener, GetLocalDatabaseToUpdate finds the affected local database.
 * ResetLocalDatabaseCheckpoint then gives that database a new unique id and resets the checkpoints
 * of the replications tied to it. Every start method reads RefreshableCredentials when it is
 * called, so assigning it later does not change replications that are already running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Peak.Tools.Serialization;
using ParkFramework;
using ParkFramework.Models;
using Obberio.Models;
using static ParkFramework.Park;
using Obberio.Listeners;
using ParkFramework.NoSql;
using Newtonsoft.Json;

namespace Obberio
{
    public class ApplicationProviderBase
    {
        /// <summary>
        /// Holds the listener created by the latest StartLocalCheckpointCouchDbListenerAsync call.
        /// </summary>
        protected LocalCheckpointByCompanyIdCheckpointCouchDBListener LocalCheckpointCouchDbListener { get; set; }

        /// <summary>
        /// Passed to every replication and remote database opened here, and to the listener on the
        /// common database.
        /// </summary>
        public IRefreshableCredentials RefreshableCredentials { get; set; }

        /// <summary>
        /// Each replication property stays null until its Start method runs;
        /// SetupSynchronizationCheckpointsReset uses ?. on the pulls, so a reset only touches
        /// replications that already exist.
        /// </summary>
        public ISynchronization WorkspacePull { get; set; }

        public ISynchronization NormalModelsPull { get; set; }

        public ISynchronization HistoryPull { get; set; }

        public ISynchronization DeletedPull { get; set; }

        public ISynchronization GlobalPush { get; set; }

        /// <summary>
        /// Starts the slow-refresh workspace pull in chunks of 25 documents, filtered on the
        /// current form, template and configuration model versions. With sendPreviousCheckpoint
        /// false, PreviousCheckpointId is null and the stored checkpoint is not sent. Returns the
        /// options it built.
        /// </summary>
        protected SyncOptions StartWorkspacePull(string companyId, bool shouldRecoverFromZero, bool sendPreviousCheckpoint = true)
        {
            var options = new SyncOptions
            {
                RefreshRate = RefreshRate.Slow,
                Filter = PeakConstants.Filter.WorkspaceModels.Name,
                DesignDocument = PeakConstants.Filter.WorkspaceModels.DesignDocumentName,
                ChunkSize = Constants.SmallChunkSize,
                ShouldRecoverFromZero = shouldRecoverFromZero,
                PreviousCheckpointId = sendPreviousCheckpoint ? DatabaseInformations.PreviousCheckpointIdForWorkspacePull : null
            };

            // This is needed because it triggers a full pull and re setups the replication
            // NOTE: Each time we increase the model version, and it triggers a full pull,
            // we update the application instance id so it forces a full pull on all devices.
            if (DatabaseInformations.PreviousFormModelAndTemplateModelVersionForWorkspacePull !=
                PeakConstants.CurrentConfiguration.CurrentFormModelAndTemplateModelVersion)
            {
                // Both versions are set only when they differ: a stored 3 and a current 4 send 3
                // and 4; when they are equal, both option properties keep their defaults.
                options.PreviousFormModelAndTemplateModelVersion =
                    DatabaseInformations.PreviousFormModelAndTemplateModelVersionForWorkspacePull;

                options.CurrentFormModelAndTemplateModelVersion =
                    PeakConstants.CurrentConfiguration.CurrentFormModelAndTemplateModelVersion;
            }

            // Adds the three version filter keys with Add, so this runs once on a freshly built
            // options object.
            GetWorkspaceFilterKeys(options);

            // The pull is created before the checkpoint check below, so the values stored
            // afterwards come from this new replication.
            WorkspacePull = Sync.Continuous.Pull(
                ParkHelper.Instance.GetCloudDatabaseUri(companyId),
                RefreshableCredentials,
                options);

            // Only when the checkpoint is reported as updated are the version and id stored;
            // otherwise the old values stay, and the version difference is sent again on the next
            // start.
            if (WorkspacePull.GetIsCheckpointUpdated())
            {
                DatabaseInformations.PreviousFormModelAndTemplateModelVersionForWorkspacePull =
                    PeakConstants.CurrentConfiguration.CurrentFormModelAndTemplateModelVersion;

                DatabaseInformations.PreviousCheckpointIdForWorkspacePull =
                    WorkspacePull.GetCheckpointId();
            }

            return options;
        }

        /// <summary>
        /// Same flow as the workspace pull, but at normal refresh rate, with no model-version
        /// change detection, and filtered on the equalized list, link revision, user and task
        /// schedule model versions.
        /// </summary>
        protected SyncOptions StartNormalModelPull(string companyId, bool shouldRecoverFromZero, bool sendPreviousCheckpoint = true)
        {
            var options = new SyncOptions
            {
                RefreshRate = RefreshRate.Normal,
                Filter = PeakConstants.Filter.NormalModels.Name,
                DesignDocument = PeakConstants.Filter.NormalModels.DesignDocumentName,
                ChunkSize = Constants.SmallChunkSize,
                ShouldRecoverFromZero = shouldRecoverFromZero,
                PreviousCheckpointId = sendPreviousCheckpoint ? DatabaseInformations.PreviousCheckpointIdForNormalModelPull : null
            };

            GetNormalModelFilterKeys(options);

            NormalModelsPull = Sync.Continuous.Pull(
                ParkHelper.Instance.GetCloudDatabaseUri(companyId),
                RefreshableCredentials,
                options);

            // Only the checkpoint id is stored here; unlike the workspace and history pulls, no
            // model version is recorded.
            if (NormalModelsPull.GetIsCheckpointUpdated())
            {
                DatabaseInformations.PreviousCheckpointIdForNormalModelPull =
                    NormalModelsPull.GetCheckpointId();
            }

            return options;
        }

        /// <summary>
        /// Starts the archived-form history pull filtered on the current form model version.
        /// Reverse is set when the company has access to archives. The pull carries an exclusion
        /// predicate on archived forms under ArchivedFormsExcludesKey and starts from the last
        /// sequence on cold start.
        /// </summary>
        protected SyncOptions StartHistoryPull(
            string companyId,
            bool companyHasAccessToArchives,
            bool shouldRecoverFromZero,
            bool sendPreviousCheckpoint = true)
        {
            var ignoreExclusion = false;

            // Predicate over a document's JSON, passed as Excludes, that returns the form entity's
            // IsArchived value.
            Func<string, bool> excludesArchivedForms = (json)
                => PeakSerializer.GetValue<DocumentEntity<FormModel>, bool>(formModel => formModel.Entity.IsArchived, json);

            var options = new SyncOptions
            {
                RefreshRate = RefreshRate.Slow,
                Reverse = companyHasAccessToArchives,
                Filter = PeakConstants.Filter.FormModelArchivedByVersion.Name,
                DesignDocument = PeakConstants.Filter.FormModelArchivedByVersion.DesignDocumentName,
                Excludes = ignoreExclusion ? null : excludesArchivedForms,
                ExcludesKey = ignoreExclusion ? null : Constants.ArchivedFormsExcludesKey,
                ShouldRecoverFromZero = shouldRecoverFromZero,
                ShouldStartFromLastSequenceOnColdstart = true,
                PreviousCheckpointId = sendPreviousCheckpoint ? DatabaseInformations.PreviousCheckpointIdForHistoryPull : null
            };

            // This is needed because it triggers a full pull and re setups the replication
            // NOTE: Each time we increase the model version, and it triggers a full pull,
            // we update the application instance id so it forces a full pull on all devices.
            if (DatabaseInformations.PreviousFormModelAndTemplateModelVersionForHistoryPull !=
                PeakConstants.CurrentConfiguration.CurrentFormModelAndTemplateModelVersion)
            {
                options.PreviousFormModelAndTemplateModelVersion =
                    DatabaseInformations.PreviousFormModelAndTemplateModelVersionForHistoryPull;

                options.CurrentFormModelAndTemplateModelVersion =
                    PeakConstants.CurrentConfiguration.CurrentFormModelAndTemplateModelVersion;
            }

            // Set through the indexer, so any existing value for this key is overwritten; a
            // current version of 4 sends the string "4".
            options.FilterKeys[PeakConstants.Filter.FormModelArchivedByVersion.ModelVersionKey] =
                PeakConstants.CurrentConfiguration.CurrentFormModelAndTemplateModelVersion.ToString();

            HistoryPull = Sync.Continuous.Pull(
                ParkHelper.Instance.GetCloudDatabaseUri(companyId),
                RefreshableCredentials,
                options);

            // Same rule as the workspace pull: the version and checkpoint id are stored only after
            // the replication reports an updated checkpoint.
            if (HistoryPull.GetIsCheckpointUpdated())
            {
                DatabaseInformations.PreviousFormModelAndTemplateModelVersionForHistoryPull =
                    PeakConstants.CurrentConfiguration.CurrentFormModelAndTemplateModelVersion;

                DatabaseInformations.PreviousCheckpointIdForHistoryPull =
                    HistoryPull.GetCheckpointId();
            }

            return options;
        }

        /// <summary>
        /// Starts the deleted-model pull at normal refresh rate in chunks of 100 (25 x 4). It
        /// carries an exclusion predicate under DeletedFormsExcludesKey, has
        /// ShouldIgnoreUselessDeletedRevs on, and starts from the last sequence on cold start.
        /// </summary>
        protected SyncOptions StartDeletedPull(string companyId, bool shouldRecoverFromZero, bool sendPreviousCheckpoint = true)
        {
            // Reads the document-level IsDeleted and IsSoftDeleted flags rather than fields of
            // Entity; either one being true makes the predicate return true.
            Func<string, bool> excludesDeletedForms = (json)
                => PeakSerializer.GetValue<DocumentEntity<FormModel>, bool>(formModel => formModel.IsDeleted || formModel.IsSoftDeleted, json);

            var options = new SyncOptions
            {
                RefreshRate = RefreshRate.Normal,
                Filter = PeakConstants.Filter.DeletedModels.Name,
                DesignDocument = PeakConstants.Filter.DeletedModels.DesignDocumentName,
                Excludes = excludesDeletedForms,
                ExcludesKey = Constants.DeletedFormsExcludesKey,
                ChunkSize = Constants.SmallChunkSize * 4,
                ShouldIgnoreUselessDeletedRevs = true,
                ShouldRecoverFromZero = shouldRecoverFromZero,
                ShouldStartFromLastSequenceOnColdstart = true,
                PreviousCheckpointId = sendPreviousCheckpoint ? DatabaseInformations.PreviousCheckpointIdForDeletedPull : null
            };

            DeletedPull = Sync.Continuous.Pull(
                ParkHelper.Instance.GetCloudDatabaseUri(companyId),
                RefreshableCredentials,
                options);

            if (DeletedPull.GetIsCheckpointUpdated())
            {
                DatabaseInformations.PreviousCheckpointIdForDeletedPull =
                    DeletedPull.GetCheckpointId();
            }

            return options;
        }

        /// <summary>
        /// Starts the push with default options except ShouldRecoverFromZero: no filter and no
        /// previous checkpoint id are sent, and nothing is stored afterwards.
        /// </summary>
        protected SyncOptions StartGlobalPush(string companyId, bool shouldRecoverFromZero)
        {
            var options = new SyncOptions
            {
                ShouldRecoverFromZero = shouldRecoverFromZero
            };

            GlobalPush = Sync.Continuous.Push(
                ParkHelper.Instance.GetCloudDatabaseUri(companyId),
                RefreshableCredentials,
                options);

            return options;
        }

        /// <summary>
        /// The form and template keys both take CurrentFormModelAndTemplateModelVersion, so a
        /// single version number governs both model kinds in the filter.
        /// </summary>
        public void GetWorkspaceFilterKeys(SyncOptions options)
        {
            var filterKeys = new List<KeyValuePair<string, string>>
            {
                new(
                    PeakConstants.Filter.WorkspaceModels.FormModelVersionKey,
                    PeakConstants.CurrentConfiguration.CurrentFormModelAndTemplateModelVersion.ToString()),
                new(
                    PeakConstants.Filter.WorkspaceModels.TemplateModeVersionKey,
                    PeakConstants.CurrentConfiguration.CurrentFormModelAndTemplateModelVersion.ToString()),
                new(
                    PeakConstants.Filter.WorkspaceModels.ConfigurationsModelVersionKey,
                    PeakConstants.CurrentConfiguration.CurrentConfigurationModelVersion.ToString())
            };

            foreach (var filterKey in filterKeys)
            {
                options.FilterKeys.Add(filterKey.Key, filterKey.Value);
            }
        }

        /// <summary>
        /// Adds the four normal-model version keys, each taken from its own current version.
        /// </summary>
        public void GetNormalModelFilterKeys(SyncOptions options)
        {
            var filterKeys = new List<KeyValuePair<string, string>>
            {
                new(
                    PeakConstants.Filter.NormalModels.EqualizedListModelVersionKey,
                    PeakConstants.CurrentConfiguration.CurrentEqualizedListModelVersion.ToString()),
                new(
                    PeakConstants.Filter.NormalModels.LinkRevisionModelVersionKey,
                    PeakConstants.CurrentConfiguration.CurrentLinkRevisionModelVersion.ToString()),
                new(
                    PeakConstants.Filter.NormalModels.UserModelVersionKey,
                    PeakConstants.CurrentConfiguration.CurrentUserModelVersion.ToString()),
                new(
                    PeakConstants.Filter.NormalModels.TaskScheduleModelVersionKey,
                    PeakConstants.CurrentConfiguration.CurrentTaskScheduleModelVersion.ToString())
            };

            foreach (var filterKey in filterKeys)
            {
                options.FilterKeys.Add(filterKey.Key, filterKey.Value);
            }
        }

        /// <summary>
        /// Checks the branches in order: the current company's database first, then any accessible
        /// database by company id, then the common database by name. An id that matches none of
        /// them returns null.
        /// </summary>
        protected ILocalParkDB GetLocalDatabaseToUpdate(DocumentEntity<LocalCheckpointByCompany> localCheckpointByCompany, string currentCompanyId)
        {
            ILocalParkDB localDatabaseToUpdate = null;
            if (localCheckpointByCompany.Entity.CompanyId == currentCompanyId)
            {
                localDatabaseToUpdate = ParkFramework.Park.Databases.Current;
            }
            else if (CommonDatabaseManager.AccessibleDatabaseIds.Contains(localCheckpointByCompany.Entity.CompanyId))
            {
                localDatabaseToUpdate = ParkHelper.Instance.GetLocalCompanyDatabase(localCheckpointByCompany.Entity.CompanyId);
            }
            else if (localCheckpointByCompany.Entity.CompanyId == PeakConstants.CurrentConfiguration.CommonDatabaseName)
            {
                localDatabaseToUpdate = ParkHelper.Instance.GetCommonDatabase();
            }

            return localDatabaseToUpdate;
        }

        /// <summary>
        /// Applies at most one reset per saved checkpoint document. It writes the document's
        /// SavedDate as CheckpointResetDate in the common database, then gives the local database a
        /// new unique id and reads the remote max sequence and URI. It then resets checkpoints
        /// using the same branching as GetLocalDatabaseToUpdate. Remote failures run
        /// handleExceptionOccurredDuringReset and are logged; handleSuccesfullCheckpointReset runs
        /// only for the current company.
        /// </summary>
        protected void ResetLocalDatabaseCheckpoint(DocumentEntity<LocalCheckpointByCompany> localCheckpointByCompany, ILocalParkDB localDatabaseToUpdate, string currentCompanyId, Action handleExceptionOccurredDuringReset, Action handleSuccesfullCheckpointReset)
        {
            var commonDatabase = ParkHelper.Instance.GetCommonDatabase();

            // If we've already done a reset before, we've already triggered a first pull, so we don't want to redo it
            if (commonDatabase.TryGet<LocalCheckpointByCompany>(localCheckpointByCompany.Id)?.CheckpointResetDate >= localCheckpointByCompany.SavedDate)
            {
                // Reached when the stored reset date is at least this SavedDate; if no stored
                // document exists, ?. yields null, the lifted comparison is false, and the reset
                // continues.
                return;
            }

            // Update reset date on common database
            localCheckpointByCompany.Entity.CheckpointResetDate = localCheckpointByCompany.SavedDate;
            // Because this save happens before the remote steps, a later call with the same
            // SavedDate returns early even if those steps fail.
            commonDatabase.Save(localCheckpointByCompany.Entity);

            var logAttributtes = new Dictionary<string, string>();
            logAttributtes.Add("CompanyId", localCheckpointByCompany.Entity.CompanyId);
            logAttributtes.Add("SavedByUser", localCheckpointByCompany.Entity.SavedByUser);
            logAttributtes.Add("AdditionalDetail", localCheckpointByCompany.Entity.AdditionalDetail);

            // We need to create a new local database unique id for the reset
            var newLocalDatabaseUniqueId = localDatabaseToUpdate.UpdateUniqueId();

            // UpdateUniqueId has already run before this try, so the local id is changed even when
            // the remote steps below throw.
            try
            {
                var remoteDatabase = ParkHelper.Instance.GetRemoteCompanyDatabase(localCheckpointByCompany.Entity.CompanyId, RefreshableCredentials);

                // The remote max sequence is handed to every pull's checkpoint reset.
                var remoteDatabaseMaxSequence = remoteDatabase.GetMaxSequence();
                // This URI string is what the reset calls receive as the remote database's unique
                // id.
                var remoteDatabaseUri = ParkHelper.Instance.GetCloudDatabaseUri(localCheckpointByCompany.Entity.CompanyId).ToString();

                // We've successfully created a new remote database instance. We can setup the checkpoints
                if (localCheckpointByCompany.Entity.CompanyId == currentCompanyId)
                {
                    Licensing.SetupSynchronizationCheckpointsReset(localCheckpointByCompany.Entity.CompanyId, newLocalDatabaseUniqueId, remoteDatabaseUri, remoteDatabaseMaxSequence);
                    // Only the current company's own replications are reset here, and only this
                    // branch triggers the success callback.
                    SetupSynchronizationCheckpointsReset(localCheckpointByCompany.Entity.CompanyId, newLocalDatabaseUniqueId, remoteDatabaseUri, remoteDatabaseMaxSequence, handleSuccesfullCheckpointReset);
                }
                else if (CommonDatabaseManager.AccessibleDatabaseIds.Contains(localCheckpointByCompany.Entity.CompanyId))
                {
                    Licensing.SetupSynchronizationCheckpointsReset(localCheckpointByCompany.Entity.CompanyId, newLocalDatabaseUniqueId, remoteDatabaseUri, remoteDatabaseMaxSequence);
                    LocalUserManager.SetupSynchronizationCheckpointsReset(localCheckpointByCompany.Entity.CompanyId, newLocalDatabaseUniqueId, remoteDatabaseUri, remoteDatabaseMaxSequence);
                }
                else if (localCheckpointByCompany.Entity.CompanyId == PeakConstants.CurrentConfiguration.CommonDatabaseName)
                {
                    CommonDatabaseManager.SetupSynchronizationCheckpointsReset(newLocalDatabaseUniqueId, remoteDatabaseUri, remoteDatabaseMaxSequence);
                }

                // Logged after any branch, including when the company id matched none of them.
                Logger.Log("The localCheckPointByCompany changed. If no one triggered this change intentionally, this should be looked into", LogLevel.Information, logAttributtes);
            }
            catch (Exception ex)
            {
                handleExceptionOccurredDuringReset.Execute();
                Logger.Log("An error occurred while resetting the checkpoints", ex, logAttributtes);
            }
        }

        /// <summary>
        /// The pulls receive (remote id, local id, remote max sequence). The push gets the two ids
        /// swapped and its own LastSequence, matching its opposite direction.
        /// </summary>
        private void SetupSynchronizationCheckpointsReset(
            string companyId, 
            string newLocalDatabaseUniqueId,
            string newRemoteDatabaseUniqueId,
            long newRemoteMaxSequence,
            Action handleSuccesfullCheckpointReset)
        {
            WorkspacePull?.SetupCheckpointReset(newRemoteDatabaseUniqueId, newLocalDatabaseUniqueId, newRemoteMaxSequence);
            NormalModelsPull?.SetupCheckpointReset(newRemoteDatabaseUniqueId, newLocalDatabaseUniqueId, newRemoteMaxSequence);
            HistoryPull?.SetupCheckpointReset(newRemoteDatabaseUniqueId, newLocalDatabaseUniqueId, newRemoteMaxSequence);
            DeletedPull?.SetupCheckpointReset(newRemoteDatabaseUniqueId, newLocalDatabaseUniqueId, newRemoteMaxSequence);
            GlobalPush?.SetupCheckpointReset(newLocalDatabaseUniqueId, newRemoteDatabaseUniqueId, GlobalPush.LastSequence);
            handleSuccesfullCheckpointReset.Execute();
        }

        /// <summary>
        /// Listens on the common cloud database for the checkpoint document whose id joins the
        /// company and device ids without a separator: company c1 and device d2 give
        /// "localcheckpointbycompanyid_c1d2". The handler is attached before StartAsync, so changes
        /// reported once listening begins reach it.
        /// </summary>
        protected async Task StartLocalCheckpointCouchDbListenerAsync(string companyId, string deviceId, Action<DocumentEntity<LocalCheckpointByCompany>> handleLocalCheckpointByCompanyIdChanged)
        {
            var options = new LocalCheckpointByCompanyIdCheckpointCouchDBListenerOptions
            {
                DatabaseUri = PeakConstants.CloudDataUri.CommonDatabaseUri,
                RefreshableCredentials = RefreshableCredentials,
                CheckpointId = "localcheckpointbycompanyid_" + companyId + deviceId
            };

            LocalCheckpointCouchDbListener = new LocalCheckpointByCompanyIdCheckpointCouchDBListener(options);
            LocalCheckpointCouchDbListener.DocumentChanged += handleLocalCheckpointByCompanyIdChanged;
            await LocalCheckpointCouchDbListener.StartAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Disposes the five replications through SafeDispose; the properties keep their references
		/// afterwards.
		/// </summary>
		public void SafeDisposeAllReplications()
		{
            WorkspacePull.SafeDispose();
            NormalModelsPull.SafeDispose();
            HistoryPull.SafeDispose();
            DeletedPull.SafeDispose();
            GlobalPush.SafeDispose();
        }

        /// <summary>
        /// SmallChunkSize is used directly by the workspace and normal pulls and multiplied by 4
        /// for the deleted pull.
        /// </summary>
        private static class Constants
        {
            public const int SmallChunkSize = 25;
            public const string ArchivedFormsExcludesKey = "ArchivedForms2";
            public const string DeletedFormsExcludesKey = "DeletedForms";
        }
    }
}
