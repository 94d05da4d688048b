/*
 * Checks at intervals that workspace, archive and template document counts shown in the UI match
 * the local view, and adapts the delay between checks. Check builds a SyncResult from both
 * sources, then either records the invalid result or clears errors. The status it keeps is stored
 * in DatabaseInformations through SyncCheckStatus.
 */
namespace Obberio.Synchronization
{
    /// <summary>
    /// Will check for the synchronization status between UI and local view by comparing their document counts
    /// </summary>
    public class WorkspaceSyncChecker : SyncChecker
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WorkspaceSyncChecker() : base("Workspace")
        {
            SleepDelay = 40000;
        }

        protected override DatabaseInformations.SavedSynchronizationCheckStatus SyncCheckStatus
        {
            get => DatabaseInformations.LastWorkspaceSyncCheckStatus;
            set => DatabaseInformations.LastWorkspaceSyncCheckStatus = value;
        }

        /// <summary>
        /// Failures shorten the delay so the next check comes sooner: 40000 becomes 20000 on the
        /// first failure and 10000 on the second, returns to 40000 on the third and stays there on
        /// later failures; a valid result also resets it.
        /// </summary>
        public override void Check()
        {
            SyncResult syncResult = GenerateSyncResult();

            if (!syncResult.IsValid())
            {
                FailedSyncCount++;
                RegisterInvalidSyncResult(syncResult);

                if (FailedSyncCount < 3)
                {
                    SleepDelay /= 2;
                }
                else if (FailedSyncCount == 3)
                {
                    SleepDelay = 40000; //back to normal
                }
            }
            else
            {
                ClearSyncErrors();
                SleepDelay = 40000; // first error free revision, going back to normal sleepDelay
            }
        }

        /// <summary>
        /// The local view gives the expected counts and the UI the actual ones. When no archive
        /// password is loaded, the actual archive count is also taken from the database, so archive
        /// counts cannot mismatch.
        /// </summary>
        private SyncResult GenerateSyncResult()
        {
            DocumentCounts documentCountsFromUI = ApplicationProvider.Instance.CurrentWorkspaceManager.GetUIDocumentCounts();
            DocumentCounts documentCountsFromDatabase = DocumentCountsGetter.GetLocalViewDocumentCounts(shouldConsiderPermissions: true);
            bool isAnyUserPasswordForArchiveLoadedInLocalView = ApplicationProvider.Instance.CurrentWorkspaceManager.HasAccessToArchives;

            return new SyncResult("LocalView", "UI")
            {
                WorkspaceDocumentCounts =
                {
                    ExpectedCount = documentCountsFromDatabase.InWorkspace,
                    ActualCount = documentCountsFromUI.InWorkspace
                },
                ArchivedDocumentCounts =
                {
                    ExpectedCount = documentCountsFromDatabase.InArchive,
                    ActualCount = isAnyUserPasswordForArchiveLoadedInLocalView ? documentCountsFromUI.InArchive : documentCountsFromDatabase.InArchive
                },
                TemplateCounts =
                {
                    ExpectedCount = documentCountsFromDatabase.Templates,
                    ActualCount = documentCountsFromUI.Templates
                }
            };
        }
    }
}
