/*
 * Runs the main document workspace for a signed-in user. It loads document cards and keeps them
 * matched to the local store, runs the archive and no-production flows, reopens unsaved drafts
 * after start-up, and shows and reports synchronization status. Refresh takes a cancellation
 * check, reloads the user and configuration, then calls UpdateFormModels, which uses SeekAllChange
 * to compare stored documents with on-screen cards, posts the UI changes and waits on
 * WorkspaceBlocked until the UI thread clears it. Archiving goes through ArchiveConfirmation and
 * the nested ArchiveAnimation, which shares FlippedCard, BlockedArchiveAnimationQueue and the
 * BlockRefreshFormModels map with the refresh path so an archived card is not added back. Draft
 * recovery starts in LoadWorkspaceContent and goes one draft at a time through OpenNextDraft,
 * OpenDraft and ClosedItem, while sync status changes from the SyncManager given to MonitorSync
 * are delayed by two timers before the label is animated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obberio.Draft;
using Obberio.Models;
using Obberio.Models.Document;
using Obberio.Models.Link;
using Obberio.Models.Planification;
using Obberio.Properties;
using Obberio.Synchronization;
using Obberio.Workspace.Nest;
using Obberio.Workspace.Remote;
using FeatureFlags;
using Newtonsoft.Json;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Containers;
using UIUtilities.ModalManagement;
using UIUtilities.Workspace.MenuComponents;
using ParkFramework;
using ParkFramework.Exceptions;
using Park = ParkFramework;
using static ParkFramework.Park;
using Peak.Tools;
using Peak.Tools.Attachments;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Peak.Tools.Reachable;
using Peak.Tools.Serialization;
using UIUtilities.Workspace;

namespace Obberio.Workspace;

public partial class StandardWorkspaceManager : WorkspaceManager, IStandardWorkspaceManager
{
    #region Events

    /// <summary>
    /// Passed to Logout when the change-company button is tapped. The lambda reads the field at tap
    /// time, so current subscribers are used. Dispose sets it to null so every subscriber is
    /// dropped.
    /// </summary>
    public event Action? ChangeCompanyIdTapped;

    #endregion

    #region Constant

    /// <summary>
    /// Menu item names used to find buttons again inside their containers, plus shared timing and
    /// colour values.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Name that UpdateChangeCompanyButtonVisibility uses to show or hide the change-company
        /// button in the default menu.
        /// </summary>
        public const string ChangeCompanyButtonName = "ChangeCompanyButtonName";
        /// <summary>
        /// Name the Opening handler uses to show the archive button in the form menu only for
        /// editable, unarchived documents.
        /// </summary>
        public const string ArchiveButtonName = "ArchiveButtonName";
        /// <summary>
        /// Alpha 140 of 255 is about 55 percent opacity: a dark grey veil behind the sync-report
        /// spinner.
        /// </summary>
        public static readonly Color ActivityOverlayBackgroundColor = Color.FromArgb(140, 40, 40, 40);
        /// <summary>
        /// Duration passed to the card collapse, restore and scale animations in ArchiveAnimation.
        /// </summary>
        public const double TransitionAnimationDuration = 0.3;
        public const double SyncLabelTransitionDuration = 1;
    }

    #endregion

    #region Memory

    #region Private

    /// <summary>
    /// Template picker used to create new documents. LoadWorkspaceContent builds it once and reuses
    /// it while it is non-null. Logout sets it to null so the next load builds a fresh one. Refresh
    /// updates its templates under DisposeNewFormControllerLock.
    /// </summary>
    private NavigableController? NewFormController { get; set; }

    private Modal? NewFormModal { get; set; }

    /// <summary>
    /// Lock taken by Refresh around NewFormController.UpdateTemplates.
    /// </summary>
    private object DisposeNewFormControllerLock { get; set; }

    private MenuItemButton ArchiveButton { get; set; }

    private MenuItemButton ChangeCompanyButton { get; set; }

    private ActivityOverlay SyncStatusActivity { get; set; }

    /// <summary>
    /// Time of the last left-button press on the sync label. The release handler compares against
    /// it to detect a long press.
    /// </summary>
    private DateTime SyncLabelPressedTime { get; set; }

    /// <summary>
    /// Lets only one of SetSyncStatusLabel and UpdateOfflineSyncLabel run at a time. Both are
    /// reached from timer callbacks and from sync manager events.
    /// </summary>
    private object ShowSyncStatusLock { get; }

    protected MenuItemLabel SyncLabel { get; private set; }

    /// <summary>
    /// Offline caption last posted by UpdateOfflineSyncLabel. The caption is reposted only when a
    /// newly computed one differs from it.
    /// </summary>
    private string CurrentSyncCaption { get; set; }

    private bool OpenedDocumentIsNew { get; set; }

    /// <summary>
    /// Re-entrancy guard. A Logout call that arrives while another is running returns at once.
    /// </summary>
    private bool IsLoggingOut { get; set; }

    /// <summary>
    /// Card currently flipped: set on Flipping and cleared on Unflipped. While it is non-null,
    /// archive countdowns that end are queued instead of archiving.
    /// </summary>
    public FormCard? FlippedCard { get; private set; }
    /// <summary>
    /// Holds ArchiveAnimation.CountdownEnd calls deferred while a card was flipped. The Unflipped
    /// handler runs them in order until the queue is empty.
    /// </summary>
    public Queue<Action> BlockedArchiveAnimationQueue { get; }

    /// <summary>
    /// Normalized date of the last completed Refresh. It stays DateTime.MinValue until the first
    /// one ends, so UpdateFormModels never treats the first pass as a new day.
    /// </summary>
    private DateTime LastRefreshUIExecution { get; set; }
    /// <summary>
    /// Effective archive confirmation mode. A configured NoAction becomes Warning when
    /// ArchiveInterfereObsolete is set; any other mode is returned unchanged. Example: NoAction
    /// with the flag set yields Warning, so invalid documents ask before archiving instead of
    /// archiving silently.
    /// </summary>
    public ArchivingConfirmation ArchivingConfirmation => Configurations.ArchiveInterfereObsolete && Configurations.ArchivingConfirmation == ArchivingConfirmation.NoAction ? ArchivingConfirmation.Warning : Configurations.ArchivingConfirmation;
    private IEnumerable<LinkRevision>? PdfsToSign { get; set; }

    /// <summary>
    /// Last seen task-scheduling flag state. Together with the two permission fields below, a
    /// change in any of them makes UpdateFormModels tell every card that permissions changed.
    /// </summary>
    private bool LastTaskSchedulingFeatureFlagState { get; set; }
    private bool LastCanAccessPlanification { get; set; }
    private bool LastCanApplyNoProduction { get; set; }

    /// <summary>
    /// Starts at MinValue so the first Refresh runs the force-repeat schedule pass. After that
    /// Refresh runs it at most once per minute.
    /// </summary>
    private DateTime LastTaskScheduleProcessing { get; set; } = DateTime.MinValue;

    #endregion

    #region Protected

    /// <summary>
    /// Rebuilds the offline caption ("synchronized" plus a relative time). It is started only for
    /// statuses other than Syncing and UpToDate.
    /// </summary>
    private PeakTimer SyncOfflineLabelTimer { get; set; }
    /// <summary>
    /// Delay timer for status changes. While it is enabled, new statuses are only stored in
    /// ToChangeSyncStatus, and they are applied when it ticks.
    /// </summary>
    private PeakTimer SyncChangeDelayTimer { get; set; }

    private SyncManager? SyncManager { get; set; }

    /// <summary>
    /// Status currently shown on the sync label. SetSyncStatusLabel does nothing when
    /// ToChangeSyncStatus already equals it.
    /// </summary>
    public SyncManager.SyncStatus CurrentSyncStatus { get; private set; }

    /// <summary>
    /// Latest status reported by the sync manager, which may not be on the label yet.
    /// </summary>
    private SyncManager.SyncStatus ToChangeSyncStatus { get; set; }

    /// <summary>
    /// Set once the archive-access mismatch has been seen, so Refresh posts the modal only once.
    /// AfterLogoutCleanup resets it.
    /// </summary>
    private bool AskedUserToLogout { get; set; }

    protected override bool CanEditRemoteOpen => true;

    /// <summary>
    /// UI action put off while the workspace is still loading, such as the first recovered-document
    /// message. NavigateToCompleted runs it once and clears it.
    /// </summary>
    private Action? ActionToExecuteToRecoverDocument { get; set; }

    #endregion

    #endregion

    #region Method

    #region Public

    private void InitWorkspace()
    {

        // Starts hidden. UpdateChangeCompanyButtonVisibility later toggles it by name in the
        // default menu container.
        ChangeCompanyButton.Visible = false;

        SyncLabel.TextAlignment = TextAlignment.Left;
        SyncLabel.Opacity = 0.8f;
        // Spinner overlay shown while a sync-status report is built and sent. The same instance is
        // reused for each report.
        SyncStatusActivity = ActivityOverlay.CreateClearAndWhiteActivity();
        SyncStatusActivity.BackgroundColor = Constants.ActivityOverlayBackgroundColor;
        SyncStatusActivity.ActivityIndicatorSize = 80;

        ((IMenuItem)SyncLabel).Element.PreviewMouseLeftButtonDown += (_, _) =>
        {
            SyncLabelPressedTime = DateTime.Now;
        };
        ((IMenuItem)SyncLabel).Element.PreviewMouseLeftButtonUp += (_, _) =>
        {
            // Only a hold of two seconds or more opens the report prompt. Example: press at 10.0 s
            // and release at 12.1 s gives 2.1 s and shows the prompt; a quick click is ignored.
            if (DateTime.Now - SyncLabelPressedTime >= new TimeSpan(0, 0, 2))
            {
                ShowSendSyncStatusEmail();
            }
        };
    }

    private void ShowSyncStatusActivityOverlay()
    {
        SyncStatusActivity.Show(Workspace);
    }

    private void DismissSyncStatusActivityOverlay()
    {
        SyncStatusActivity.Hide();
    }

    private void ShowArchiveConfigChangedModal()
    {
    }

    /// <summary>
    /// Shows a Yes/No box on the UI thread. Only Yes runs confirmed. Any other result runs
    /// cancelled when one is supplied, so a null cancelled simply means nothing happens on refusal.
    /// </summary>
    private void ShowConfirmationModal(string message, Action confirmed, Action? cancelled, bool withHapticFeedback = false)
    {
        UIThreadHandler.Post(() =>
        {
            if (MessageBox.Show(message, Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                cancelled?.Execute();
                return;
            }

            confirmed.Execute();
        });
    }

    private void ShowSyncStatusModalBeforeSend(StringBuilder body, string subject)
    {
        // Shows the report body before sending. Send mails it right away. The exception filter
        // only catches failures caused by being offline and shows the connect-and-retry error for
        // them; other exceptions leave the button action.
        Alert.ShowModal(new AlertSettings(Resources.SendSyncStatus, body.ToString(), Fa.Solid.Envelope)
        {
            LeftButtonText = Resources.Cancel,
            LeftButtonIcon = null,
            RightButtonText = Resources.Send,
            RightButtonIcon = null,
            RightButtonAction = () =>
            {
                try
                {
                    SendEmail(subject, body);
                }
                catch (Exception e) when (e.IsDueToOffline(true))
                {
                    ShowLostInternetErrorModal();
                }
            },
            MessageFontSize = 12
        });
    }

    private void ShowLostInternetErrorModal()
    {
        // Blocking error box asking the user to reconnect and try again. Used for report sending
        // failures.
        MessageBox.Show(Resources.ConnectInternetAndTryAgain, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
    }


    /// <summary>
    /// Start-up load of the workspace. It reports progress from 0.05 to 1 and does not return until
    /// the cards are loaded and draft recovery has finished. The UI work is posted, and the calling
    /// thread waits on an AutoResetEvent that the final draft callback sets.
    /// </summary>
    public override void LoadWorkspaceContent(Action<float> reportProgress)
    {
        // Only the new models and the cards to remove matter at load time. The active-model and
        // existing-card outputs are discarded.
        SeekAllChange(out _,
            out var newFormModels,
            out _,
            out var removeWorkspaceItem);
        float currentProgress = 0.05f;
        // Shares the 0.85 progress range between removals and additions. Example: 3 removals and
        // 14 new models give 0.85 / 17 = 0.05 per item, ending at 0.9. With no items the division
        // gives infinity in float arithmetic, but no loop step reads it.
        float oneItemProgress = (0.9f - currentProgress) / (newFormModels.Length + removeWorkspaceItem.Length);
        // Set only by the OpenNextDraft callback, once every recoverable draft has been handled.
        AutoResetEvent finishedLoadingWorkspaceContent = new AutoResetEvent(false);
        UIThreadHandler.Post(() =>
        {
            foreach (FormController item in removeWorkspaceItem)
            {
                Workspace.CurrentSection.ClearItem(item);
                currentProgress += oneItemProgress;
                reportProgress.Invoke(currentProgress);
            }

            Log($"Delete [{removeWorkspaceItem.Length}] item(s) in workspace");
            List<FormController> formControllers = new List<FormController>();
            foreach (FormModelLite liteFormModel in newFormModels)
            {
                formControllers.Add(CreateFormController(liteFormModel));
                currentProgress += oneItemProgress;
                reportProgress.Invoke(currentProgress);
            }
            // All new cards are added in one LoadItems call after they are built, not one at a
            // time.
            Workspace.CurrentSection.LoadItems(formControllers);
            Log($"Loaded [{formControllers.Count}] item(s) on the workspace");
            reportProgress.Invoke(0.95f);


            // Built only on the first load after construction or logout. Later loads reuse it and
            // only refresh its templates.
            if (NewFormController == null)
            {
                NewFormController = new NavigableController(false);
                NewFormController.FormSelectedAndFinished += HandleFormSelectedAndFinished;
                // Nest import from the picker goes through HandleNestImportTapped with fixed
                // flags.
                NewFormController.NestImportTapped += () => HandleNestImportTapped(true, true, false);
                NewFormController.Height = 500;
                NewFormModal = new Modal(NewFormController);
                NewFormModal.AnimationScale = 1.1;
                // While the picker modal is up, the section stops listening to the keyboard so
                // typing reaches the picker search field. FinishedHiding turns listening back on.
                NewFormModal.BeginShowing += () =>
                {
                    Workspace.CurrentSection.StopListeningToKeyboardInputs();
                    NewFormController.OnEnter();
                };
                NewFormModal.FinishedShowing += () =>
                {
                    NewFormController.FocusSearchField();
                };
                NewFormModal.BeginHiding += () =>
                {
                    // The search panel hidden by AddNewForm is shown again as soon as the modal
                    // starts to hide.
                    Workspace.CurrentSection.ShowSearchPanel(true);
                };
                NewFormModal.FinishedHiding += () =>
                {
                    NewFormController.OnLeave();
                    Workspace.CurrentSection.ListenToKeyboardInputs();
                };
            }

            NewFormController.UpdateTemplates();

            // Turns recovery mode on before OpenNextDraft, which returns at once unless this flag
            // is set. OpenNextDraft clears it when no draft is left.
            DraftController.IsRecoveringDocuments = true;
            OpenNextDraft(true, () =>
            {
                finishedLoadingWorkspaceContent.Set();
            });
        });
        // Blocks the loading thread until the draft callback above calls Set. Only after that is
        // progress reported as complete.
        finishedLoadingWorkspaceContent.WaitOne();
        reportProgress.Invoke(1);
    }

    /// <summary>
    /// Periodic diff between stored documents and on-screen cards. It builds cards for new
    /// documents, picks cards to remove, and updates cards whose look or relative dates changed. It
    /// then posts one UpdateContents call and sets WorkspaceBlocked, which Refresh waits on until
    /// the UI callback clears it.
    /// </summary>
    private void UpdateFormModels(DateTime today)
    {
        SeekAllChange(out FormModelLite[] activeFormModels,
            out FormModelLite[] newFormModels,
            out FormController[] existingFormControllers,
            out FormController[] removeWorkspaceItem);

        List<FormController> newFormControllers = new List<FormController>();

        foreach (var newFormModel in newFormModels)
        {
            // Each new card is built on the UI thread because it creates UI elements. The list is
            // filled by the posted actions.
            UIThreadHandler.Post(() =>
            {
                newFormControllers.Add(CreateFormController(newFormModel));
            });
        }

        // A new day is counted only once a previous Refresh has recorded a date and that date
        // differs from today. Example: last refresh Monday and this one Tuesday gives true, so
        // cards showing relative dates such as "today" are redrawn.
        bool isNewDay = LastRefreshUIExecution != DateTime.MinValue && LastRefreshUIExecution != today;
        var updatedFormController = new List<FormController>();
        foreach (var activeFormController in existingFormControllers)
        {
            var formModel = activeFormModels.FirstOrDefault(f => f.Id == activeFormController.FormModelLite.Id);
            // A card is updated only if its document is still active and either looks different
            // or, on a new day, has a date shown relative to the day.
            if (formModel != null && (
                activeFormController.FormModelLite.IsDifferentVisually(formModel)
                || (isNewDay && activeFormController.FormModelLite.HasRelativeDate(LastRefreshUIExecution, today))))
            {
                // Copies only the date and tag fields onto the card's existing lite model, so the
                // same controller instance stays in the section.
                activeFormController.FormModelLite.FormDate = formModel.FormDate;
                activeFormController.FormModelLite.DueDate = formModel.DueDate;
                activeFormController.FormModelLite.Tags = formModel.Tags;
                updatedFormController.Add(activeFormController);
            }
        }

        // Any addition, removal or change leads to a single UpdateContents call. The last argument
        // clears WorkspaceBlocked when the UI work ends, which releases the wait loop in Refresh.
        if (newFormControllers.Count > 0 || removeWorkspaceItem.Length != 0 || updatedFormController.Count > 0)
        {
            WorkspaceBlocked = true;
            UIThreadHandler.Post(() => Workspace.CurrentSection.UpdateContents(newFormControllers,
                removeWorkspaceItem,
                updatedFormController,
                User.Permissions[UserPermissions.CanCreateDocuments],
                !Workspace.CurrentSection.ItemIsOpened,
                () => WorkspaceBlocked = false));
        }
        else if (User.Permissions[UserPermissions.CanCreateDocuments] != Workspace.CurrentSection.AddCardVisible)
        {
            WorkspaceBlocked = true;
            UIThreadHandler.Post(() => UpdateUserCanCreateDocuments(true, () => WorkspaceBlocked = false));
        }

        // Planification, no-production and task-scheduling changes affect the actions on each
        // card. The new values are stored first so the notice goes out only once per change.
        if (User.Permissions[UserPermissions.CanAccessPlanification] != LastCanAccessPlanification
            || User.Permissions[UserPermissions.CanApplyNoProduction] != LastCanApplyNoProduction
            || FeatureFlagsManager.Instance.IsFeatureEnabled("TaskScheduling") != LastTaskSchedulingFeatureFlagState)
        {
            LastCanAccessPlanification = User.Permissions[UserPermissions.CanAccessPlanification];
            LastCanApplyNoProduction = User.Permissions[UserPermissions.CanApplyNoProduction];
            LastTaskSchedulingFeatureFlagState = FeatureFlagsManager.Instance.IsFeatureEnabled("TaskScheduling");
            GetExistingFormControllers().ForEach(controller =>
                controller.FormCard.OnPermissionsChanged());
        }
    }

    /// <summary>
    /// Works out what changed between the active documents in the store and the cards in the
    /// section. Documents listed in BlockRefreshFormModels are ignored on both sides, so a card
    /// being archived is neither re-added nor touched here. The opened document is never put in the
    /// removal list.
    /// </summary>
    private void SeekAllChange(out FormModelLite[] activeFormModels,
        out FormModelLite[] newFormModels,
        out FormController[] existingFormControllers,
        out FormController[] removeWorkspaceItem)
    {
        // Materialized once, so the view is read a single time for all the set operations below.
        var completeFormModels = SeekActiveFormModels().ToArray();
        existingFormControllers = GetExistingFormControllers();
        // Id of the document open in the form view. Its card must stay even if the document is no
        // longer active.
        string? openItemId = OpenedFormController?.Id;
        // Uses all active ids, including blocked ones. So a card is removed only when its document
        // has left the active set.
        var activeIds = completeFormModels.Select(f => f.Id.ToString()).ToArray();

        // BlockRefreshFormModels is written by the archive flow on other threads, so it is read
        // under its lock.
        lock (ApplicationProvider.Instance.BlockRefreshFormModelLock)
        {
            existingFormControllers = existingFormControllers
                .Where(l => !ApplicationProvider.Instance.BlockRefreshFormModels.ContainsKey(l.Id))
                .ToArray();

            activeFormModels = completeFormModels
                .Where(l => !ApplicationProvider.Instance.BlockRefreshFormModels.ContainsKey(l.Id))
                .ToArray();
        }

        // Example: cards A, B, C with active ids A, C and B not open gives removal of B. If B were
        // the open document it would stay.
        removeWorkspaceItem = existingFormControllers.Where(item => !activeIds.Contains(item.Id) && item.Id != openItemId).ToArray();
        
        var existingIds = existingFormControllers.Select(i => i.Id).ToHashSetPeak();
        // Active, unblocked documents with no card yet. A hash set makes each lookup constant
        // time.
        newFormModels = activeFormModels.Where(f => !existingIds.Contains(f.Id)).ToArray();
    }

    #endregion

    #region Private
    #region Search Form

    /* ADD FORM */
    
    private void AddNewForm(Section<FormController, WorkspaceModel> section)
    {
        // Hides the search panel, prepares the picker, then shows the modal built in
        // LoadWorkspaceContent. NewFormController must already exist.
        Workspace.CurrentSection.HideSearchPanel(true);
        NewFormController.OnEnter();
        ModalContainer.Instance.ShowModal(NewFormModal);
    }

    /// <summary>
    /// Picker finished with a chosen template. The new document gets an editable controller and is
    /// added and opened in the section. The flag records that the opened document is new.
    /// </summary>
    private void HandleFormSelectedAndFinished(FormModel formModel)
    {
        OpenedDocumentIsNew = true;
        FormModelLite formModelLite = FormModelLite.FromFormModel(formModel);
        FormController formController = CreateFormController(formModelLite, formModel, false);

        ModalContainer.Instance.HideModal();
        Workspace.CurrentSection.AddAndOpenItem(formController, null);
    }

    private FormController CreateFormController(FormModelLite formModelLite)
    {
        // Card-only controller built from the lite model. The card is refreshed before the events
        // are bound.
        FormController formController = new FormController(new WorkspaceModel(formModelLite));
        formController.FormCard.Refresh();
        BindFormControllerEvent(formController);

        return formController;
    }

    #endregion
    #region Main Panel

    public void UpdateChangeCompanyButtonVisibility(bool visible)
    {
        // Posted because the caller may be on a background thread and menu visibility is UI state.
        UIThreadHandler.Post(() =>
        {
            Workspace.CurrentSection.DefaultMenuItemContainer.SetMenuItemVisibility(Constants.ChangeCompanyButtonName, visible);
        });
    }

    #endregion

    #region Card List Item

    /// <summary>
    /// Adds workspace handlers on top of the base bindings: archive and no-production taps, the
    /// archive button state when the document opens, card focus, and flip tracking.
    /// </summary>
    protected override void BindFormControllerEvent(FormController formController)
    {
        base.BindFormControllerEvent(formController);
        formController.FormCard.ArchiveTapped += () => HandleFormCardArchiveTapped(formController);
        formController.FormCard.NoProductionTapped += () => HandleFormCardNoProductionTapped(formController);
        formController.Opening += () =>
        {
            // The archive button is shown only for an editable document that is not archived yet.
            // This needs FormModel to be loaded when Opening fires.
            Workspace.CurrentSection.FormMenuItemContainer.SetMenuItemVisibility(Constants.ArchiveButtonName, !formController.FormModel!.IsArchived && !formController.ReadOnly);
        };
        formController.FormCard.NeedToFocus += (animated, callback) =>
        {
            Workspace.CurrentSection.FocusOn(formController, callback, animated);
        };
        formController.FormCard.Flipping += () => FlippedCard = formController.FormCard;
        // Clears FlippedCard first, so deferred CountdownEnd calls see no flipped card and archive
        // now instead of queueing again.
        formController.FormCard.Unflipped += _ =>
        {
            FlippedCard = null;
            while (BlockedArchiveAnimationQueue.Count > 0)
            {
                BlockedArchiveAnimationQueue.Dequeue()?.Execute();
            }
        };
    }

    /// <summary>
    /// No-production flow. It asks for a reason in a modal and, if applied, archives the document
    /// without undo. Once the archive is saved, it reloads the document, adds the no-production
    /// entry and an action detail, and saves again. Refresh stays paused while the modal is open.
    /// </summary>
    private void HandleFormCardNoProductionTapped(FormController formController)
    {
        // Silent no-op without the no-production permission.
        if (!ApplicationProvider.Instance.CurrentWorkspaceManager!.User.Permissions[UserPermissions.CanApplyNoProduction])
        {
            return;
        }

        string formModelId = formController.Id;

        // The card may refer to a document deleted since it was drawn. The user is told and
        // nothing else happens.
        if (!Park.Park.TryGet(formModelId, out FormModel? formModel))
        {
            Alert.ShowBlockingOK(Resources.AccessingDeletedFormTitle, Resources.AccessingDeletedFormMessage);
            return;
        }

        // Timestamp taken when the modal opens, later used as the display date of the
        // no-production entry.
        DateTime noProductionDateTime = DateTime.Now;
        ApplyNoProductionController noProductionController = new ApplyNoProductionController(formModel.Name!, noProductionDateTime);

        // Set only by Apply. FinishedHiding reads it to tell Apply from Cancel, since both just
        // hide the modal.
        var confirmed = false;

        noProductionController.CancelTapped += () =>
        {
            ModalContainer.Instance.HideModal();
        };

        noProductionController.ApplyTapped += () =>
        {
            confirmed = true;
            ModalContainer.Instance.HideModal();
        };

        var noProductionModal = new Modal(noProductionController)
        {
            ModalTitle = Resources.SetNoProduction,
            LeftButton = noProductionController.CancelButton,
            RightButton = noProductionController.ApplyButton
        };

        noProductionModal.BeginShowing += () =>
        {
            // Refresh is paused while the modal is open and resumed at the end of FinishedHiding.
            ApplicationProvider.Instance.PauseRefresh();
            Workspace.CurrentSection.StopListeningToKeyboardInputs();
        };

        noProductionModal.FinishedShowing += () =>
        {
            noProductionController.FocusText();
        };

        noProductionModal.FinishedHiding += () =>
        {
            formController.FormCard.HideApplyNoProductionActivity();

            // Reset right after it is read, so the failed-to-repeat path that reopens this modal
            // starts again from an unconfirmed state.
            if (confirmed)
            {
                var reason = noProductionController.Reason;
                confirmed = false;
                // No undo is used (withUndo false), so CountdownStart archives at once. The same
                // callbacks restore keyboard listening on success and on cancel. The third
                // callback reopens this modal when the repeat template cannot be fetched.
                var archiveAnimation = new ArchiveAnimation(this, formController,
                    Resources.UnableToApplyNoProduction,
                    false,
                    () =>
                    {
                        //Add no prod to form model (do not refresh ui cause file was archived)
                        var noProdDetails = new Obberio.Models.Document.NoProduction()
                        {
                            Id = Guid.NewGuid(),
                            DisplayDate = noProductionDateTime,
                            Reason = reason,
                            UserFullName = User.FullName,
                            UserLinkId = User.LinkId
                        };
                        // Reloads the stored document inside the completion callback, so the entry
                        // is added to the version that was just archived.
                        formModel = Get<FormModel>(formModelId);
                        formModel.NoProductions.Add(noProdDetails);
                        // The change map, keyed by the new entry id, records when the entry was
                        // added.
                        formModel.NoProductionsChanges.Add(noProdDetails.Id, DateTimeOffset.Now);
                        formModel.ActionDetails.Add(new()
                        {
                            UserLinkId = User.LinkId,
                            FullName = User.FullName,
                            DeviceId = Licensing.DeviceId,
                            DeviceName = DeviceHardware.DeviceName,
                            Date = DateTimeOffset.Now,
                            Type = ActionType.NoProd,
                            AdditionalData = reason
                        });
                        Save(formModel);
                        Logger.Log($"Applied the no prod with id {noProdDetails.Id} on the form model with id : {formModelId}");
                        Workspace.CurrentSection.ListenToKeyboardInputs();
                    },
                    () =>
                    {
                        Workspace.CurrentSection.ListenToKeyboardInputs();
                    },
                    () =>
                    {
                        ModalContainer.Instance.ShowModal(noProductionModal);
                    },
                    "by no prod on the windows app");
                    archiveAnimation.Do();
            }
            else
            {
                // Only the cancel path disposes the modal and controller. The apply path keeps
                // them, since it may reopen the modal.
                noProductionModal.SafeDispose();
                noProductionController.SafeDispose();
            }

            ApplicationProvider.Instance.ResumeRefresh();
            Workspace.CurrentSection.ListenToKeyboardInputs();
        };

        // The spinner on the card is shown before the modal opens and hidden as soon as the modal
        // finishes hiding.
        formController.FormCard.ShowApplyNoProductionActivity();
        ModalContainer.Instance.ShowModal(noProductionModal);
    }

    /// <summary>
    /// Archive button in an open document. The steps run in order through an ActionQueue: disable
    /// input, show the spinner, ask for confirmation, then either archive a linked document in
    /// place or close the document and run the archive animation. The queue only moves past the
    /// confirmation step when ArchiveConfirmation calls confirmAction; cancelling just hides the
    /// spinner.
    /// </summary>
    private void HandleFormControllerArchiveTapped()
    {
        ArchiveAnimation? archiveAnimation = null;
        bool isArchivingLinkedDocument = false;
        FormModel? formModel = null;
        ActionQueue queue = new ActionQueue();
        queue.Enqueue(() =>
        {
            ApplicationProvider.FileCustomTrackerOutput.Print("False in HandleFormControllerArchiveTapped");
            UIThreadHandler.InteractionEnabled = false;
        });
        queue.Enqueue(() =>
        {
          ArchiveButton.BasicButton.ShowActivity();
        });
        Action cancelAction = () => UIThreadHandler.Post(ArchiveButton.BasicButton.HideActivity);

        #region ActionQueue

        // Input is enabled again before the dialogs appear, so the user can answer them. The
        // opened controller's state is captured here for the later steps.
        queue.Enqueue((confirmAction) =>
        {
            isArchivingLinkedDocument = OpenedFormController.IsLinkOpened;
            formModel = OpenedFormController.CurrentFormView!.FormModel;
            ApplicationProvider.FileCustomTrackerOutput.Print("True in HandleFormControllerArchiveTapped to confirm archive");
            UIThreadHandler.InteractionEnabled = true;
            ArchiveConfirmation(formModel!, confirmAction, cancelAction, isArchivingLinkedDocument);
        });

        queue.Enqueue((next) =>
        {
            ApplicationProvider.FileCustomTrackerOutput.Print("False in HandleFormControllerArchiveTapped after confirm archive");
            UIThreadHandler.InteractionEnabled = false;

            // Linked path: the linked form is archived directly with ArchiveLinkedForm, then the
            // view goes back to the original card. next is not called, so the later queue steps
            // are skipped.
            if (isArchivingLinkedDocument)
            {
                archiveAnimation = new ArchiveAnimation(this, OpenedFormController, "from inside the linked document on the windows app ");
                archiveAnimation.ArchiveLinkedForm(formModel!);
                ArchiveButton.BasicButton.HideActivity();
                FirstResponder.Current = null;
                OpenedFormController.LinksView.HandleBackToOriginalCardTapped(() =>
                {
                    ApplicationProvider.FileCustomTrackerOutput.Print("True in HandleFormControllerArchiveTapped when archiving linked form");
                    UIThreadHandler.InteractionEnabled = true;
                });
            }
            else
            {
                // Normal path: marks the controller to archive when it closes, then continues.
                OpenedFormController.SetArchiveOnClose();
                next.Execute();
            }
        });

        queue.Enqueue(() =>
        {
            // Saves the document's action details before it is closed.
            OpenedFormController.ForceSaveFormActionDetails();
        });

        queue.Enqueue(next =>
        {
            // The animation is built before CloseItem, while OpenedFormController still refers to
            // this document. Refresh is paused so the closing card is not changed under it.
            archiveAnimation = new ArchiveAnimation(this, OpenedFormController, "from inside the form on the windows app");
            ApplicationProvider.Instance.PauseRefresh();
            Workspace.CurrentSection.CloseItem(next, false);
        });

        queue.Enqueue(() => ArchiveButton.BasicButton.HideActivity());
        // Runs after the item has closed and the spinner is hidden. Do reloads the document and
        // starts the undo countdown.
        queue.Enqueue(() => archiveAnimation!.Do());

        #endregion

        // The last steps restore input and resume the refresh paused at CloseItem.
        queue.Enqueue(() => UIThreadHandler.ForceUserInteractionEnabled());
        queue.Enqueue(ApplicationProvider.Instance.ResumeRefresh);
        queue.Run();
    }

    /// <summary>
    /// Blocking alert with a single right-hand button. Input is enabled first so the alert can be
    /// tapped even if an earlier step disabled it. The document name is shown in bold inside the
    /// message.
    /// </summary>
    public void ShowUnstableModal(string title, string message, string draftFormModelName, string rightText, Action onRightTapped)
    {
        ApplicationProvider.FileCustomTrackerOutput.Print("True in ShowUnstableModal");
        UIThreadHandler.InteractionEnabled = true;

        var alertSettings = new AlertSettings(title, message, Fa.Solid.Triangleexclamation)
        {
            ShowLeftButton = false, //No cancel
            RightButtonText = rightText,
            RightBackgroundColor = AlertSettings.DefaultConstants.NeutralButtonBackgroundColor
        };


        alertSettings.MessageMaxWidth = 425;

        alertSettings.TextInBold = [draftFormModelName];
        alertSettings.IconButtonOffset = new(0, 0, 0, 5);
        alertSettings.BigIconOffset = new(0, 0, 0, 45);
        alertSettings.RightButtonWidth = 141;
        alertSettings.RightButtonAction = onRightTapped;

        Alert.ShowBlockingModal(alertSettings);
    }

  protected override void ClosedItem()
  {
    base.ClosedItem();
    // Each time a document closes, the next pending draft is opened. OpenNextDraft does nothing
    // unless recovery mode is on, which makes drafts open one after another.
    OpenNextDraft(false, null);
  }

  #endregion

    #endregion


    public override void OpenDocument(FormModel formModel)
    {
    }

    /// <summary>
    /// Logs out once even if it is called again while running. Both sync timers are stopped first
    /// so they do not touch the label during teardown. After the base logout, every card's button
    /// panel is closed on the UI thread.
    /// </summary>
    protected override void Logout(Action? eventToRaise)
    {
        if (IsLoggingOut)
        {
            return;
        }

        IsLoggingOut = true;

        ApplicationProvider.FileCustomTrackerOutput.Print("False in Logout");
        UIThreadHandler.InteractionEnabled = false;
        SyncOfflineLabelTimer.Stop();
        SyncChangeDelayTimer.Stop();

        // Set values to get the new ones when refreshing
        NewFormController = null;

        // Base logout raises eventToRaise. For the change-company button, that is
        // ChangeCompanyIdTapped.
        base.Logout(eventToRaise);
        
        // Forces pending UI work to run before the card panels are closed.
        UIThreadHandler.ForceRefresh();
        UIThreadHandler.Post(() =>
        {
            foreach (var formCardContainer in Workspace.CurrentSection.GetItems())
            {
                // we do that to avoid a token refresh if the refreshable token
                // needed internet connection
                formCardContainer.FormCard.CloseButtonPanel(false);
            }
        });
        
        ApplicationProvider.FileCustomTrackerOutput.Print("True in Logout");
        UIThreadHandler.InteractionEnabled = true;
        IsLoggingOut = false;
    }

    /// <summary>
    /// Refresh is paused for the whole search and resumed when search mode ends, so results are not
    /// reshuffled while the user types.
    /// </summary>
    private void HandleSearchModeBeginning()
    {
        ApplicationProvider.Instance.PauseRefresh();
    }

    private void HandleSearchModeEnded()
    {
        ApplicationProvider.Instance.ResumeRefresh();
    }

    public override void Dispose()
    {
        // Handlers are dropped before the timers and sync manager are disposed, then the base
        // class cleans up.
        ChangeCompanyIdTapped = null;
        SyncOfflineLabelTimer.SafeDispose();
        SyncChangeDelayTimer.SafeDispose();
        SyncManager.SafeDispose();

        base.Dispose();
    }



    #region Class lifecycle

    /// <summary>
    /// Sets up section events, timers and menu buttons, then calls InitWorkspace, which needs
    /// SyncLabel and ChangeCompanyButton to exist first.
    /// </summary>
    public StandardWorkspaceManager(User user, string companyId)
        : base(user, companyId)
    {
        Workspace.SearchModeBeginning += HandleSearchModeBeginning;
        Workspace.SearchModeEnded += HandleSearchModeEnded;

        Workspace.CurrentSection.AddTapped += AddNewForm;

        // Blocks opening a card whose document exists only as a deleted record. Exists with true
        // fails while Exists with false succeeds, and the user sees the deleted-document message.
        // Remote cards always ask for their reference to be kept.
        Workspace.CurrentSection.OpeningItem += (item, e) =>
        {
            if (!Park.Park.Exists(item.Id, true) && Park.Park.Exists(item.Id, false))
            {
                e.CanOpen = false;
                e.ErrorTitle = Resources.AccessingDeletedFormTitle;
                e.ErrorMessage = Resources.AccessingDeletedFormMessage;
            }
            e.ShouldKeepItemReference |= item is RemoteFormController;
        };

        // The preferred form language falls back to the app language when the user has none.
        // Refresh reapplies it each pass.
        Workspace.PreferredLanguage = User.PreferredFormLanguage ?? LocalizationSystem.Language;

        DisposeNewFormControllerLock = new object();
        ShowSyncStatusLock = new object();

        // Seeds the last-seen permission values so the first refresh only notifies cards when
        // something actually changed.
        LastCanAccessPlanification = User.Permissions[UserPermissions.CanAccessPlanification];
        LastCanApplyNoProduction = User.Permissions[UserPermissions.CanApplyNoProduction];

        // Offline caption refresher (30000) and status-change delay timer (5000). Only the first
        // is created with its flag set to true.
        SyncOfflineLabelTimer = new(30000, UpdateOfflineSyncLabel, true);
        SyncChangeDelayTimer = new(5000, UpdateSyncChangeDelay, false);

        BlockedArchiveAnimationQueue = new Queue<Action>();

        ArchiveButton = new MenuItemButton();
        ArchiveButton.Name = Constants.ArchiveButtonName;
        ArchiveButton.BasicButton!.Icon = Fa.Solid.Boxarchive;
        ArchiveButton.BasicButton.Tapped += _ => HandleFormControllerArchiveTapped();
        ChangeCompanyButton = new()
        {
            Name = Constants.ChangeCompanyButtonName
        };
        ChangeCompanyButton.BasicButton!.BackgroundColor = BasicButton.Constants.RedBackgroundColor;
        ChangeCompanyButton.BasicButton!.Icon = Fa.Solid.Users;
        // Change company is a logout that then raises ChangeCompanyIdTapped for the host to act
        // on.
        ChangeCompanyButton.BasicButton.Tapped += _ => Logout(ChangeCompanyIdTapped);

        SyncLabel = new MenuItemLabel();
        SyncLabel.Name = "SyncLabelName";

        // Must run after SyncLabel and ChangeCompanyButton are created, since it configures both.
        InitWorkspace();

        Workspace.CurrentSection.DefaultMenuItemContainer.AddButton(CreateLogoutButton(), MenuItemContainer.Position.Right);
        Workspace.CurrentSection.DefaultMenuItemContainer.AddButton(ChangeCompanyButton, MenuItemContainer.Position.Right);
        Workspace.CurrentSection.DefaultMenuItemContainer.AddLabel(UsernameLabel, MenuItemContainer.Position.Right);

        // The archive button goes only in the form menu, so it shows only while a document is
        // open.
        Workspace.CurrentSection.FormMenuItemContainer.AddButton(ArchiveButton, MenuItemContainer.Position.Left);

        Workspace.CurrentSection.DefaultMenuItemContainer.AddLabel(SyncLabel, MenuItemContainer.Position.Left);
    }

    #endregion

    #region Synchronization

    /// <summary>
    /// Reached by a long press on the sync label. After the user confirms, the spinner stays up
    /// while the report is built and sent asynchronously, and it is dismissed when that work ends.
    /// </summary>
    public void ShowSendSyncStatusEmail()
    {
        ShowConfirmationModal(Resources.SendSyncStatus,
            () =>
            {
                ShowSyncStatusActivityOverlay();
                UIThreadHandler.PostAsync(async () =>
                    {
                        BuildAndSendSyncStatusEmail();
                    },
                    DismissSyncStatusActivityOverlay, null, null, true, false);
            },
            null, true);
    }

    /// <summary>
    /// Report asked for remotely. A transparent request sends a reduced report silently. Otherwise
    /// the user is asked: Yes sends the full report with the spinner, and No still sends the
    /// reduced, silent one. callback runs after sending in every branch.
    /// </summary>
    protected override void RemoteSendSyncStatus(bool isTransparent, Action? callback)
    {
        if (isTransparent)
        {
            UIThreadHandler.PostAsync(async () =>
                {
                    BuildAndSendSyncStatusEmail(true);
                },
                callback, null, null, false, false);
        }
        else
        {
            ShowConfirmationModal(Resources.SupportSendSyncStatus,
                () =>
                {
                    ShowSyncStatusActivityOverlay();
                    UIThreadHandler.PostAsync(async () =>
                        {
                            BuildAndSendSyncStatusEmail(false, callback);
                        },
                        DismissSyncStatusActivityOverlay, null, null, true, false);
                },
                () =>
                {
                    UIThreadHandler.PostAsync(async () =>
                        {
                            BuildAndSendSyncStatusEmail(true);
                        },
                        callback, null, null, false, false);
                }, true);
        }
    }

    /// <summary>
    /// Builds a plain-text diagnostic report and mails it. It covers device header details,
    /// reachability, permissions, sync statuses and checkpoints, view sequences, document counts,
    /// folder sizes, uncommitted drafts and feature flags. Each risky section runs through
    /// RunActionWithErrorCatching, which writes an error line and moves on. Errors outside those
    /// sections go to the outer catch, which logs the partial body and shows an error only when not
    /// transparent; callback always runs.
    /// </summary>
    private void BuildAndSendSyncStatusEmail(bool isTransparent = false, Action? callback = null)
    {
        var subject = $"Sync status report of {User.Username} in company {ApplicationProvider.Instance.CurrentWorkspaceManager!.CompanyId}";
        // Initial capacity of 4096 characters. The builder grows past that as needed.
        var body = new StringBuilder(4096);
        try
        {
            body.AppendLine(subject);
            body.AppendLine(string.Format("Sent at : {0:dd\\/MM\\/yyyy HH:mm:ss}", DateTime.Now));
            body.AppendLine();
            var details = new Dictionary<string, string>();
            Logger.LogOptions.OnHeaderDetails(details);
            foreach (var detail in details)
            {
                body.AppendLine($"{detail.Key}: {detail.Value}");
            }

            bool isReachable = false;
            string reachability = string.Empty;
            RunActionWithErrorCatching(() =>
            {
                // First reachability check against the company cloud database. Its result decides
                // whether the extra host checks further down run.
                isReachable = Reachability.IsUriReachable(ParkHelper.Instance.GetCloudDatabaseUri(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId));
                reachability = isReachable ? "Tablet is online" : "Tablet is offline";
                body.AppendLine($"{reachability}");
            }, "getting the reachability for the company");
            body.AppendLine();
            // Case-insensitive set, so tags differing only in case count once. An empty set is
            // printed as "None".
            var permissions = new HashSet<string>(User.Permissions.UserTags, StringComparer.OrdinalIgnoreCase);
            var permissionsString = permissions.Any() ? Environment.NewLine + "\"" + String.Join("\"," + Environment.NewLine + "\"", permissions) + "\"" : "None";
            body.AppendLine($"User permission tags: {permissionsString}");
            body.AppendLine($"User has access to archives: {HasAccessToArchives}");
            body.AppendLine();

            body.AppendLine($"Current sync status: {CurrentSyncStatus}");
            body.AppendLine($"To change sync status: {ToChangeSyncStatus}");

            UIThreadHandler.Post(() => body.AppendLine($"Current sync label caption: {SyncLabel.Caption}"));
            body.AppendLine();

            ILocalParkDB localCompanyDatabase = ParkHelper.Instance.GetLocalCompanyDatabase(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId);
            long localDatabaseSequence = localCompanyDatabase.GetMaxSequence();
            var localViewsSequence = localCompanyDatabase.GetViewsSequence();

            // -1 means the remote sequence could not be read.
            long remoteDatabaseSequence = -1;
            Dictionary<string, string[]>? completeDocumentsToPush = null;
            RunActionWithErrorCatching(() =>
            {
                var completeCurrentRemoteDatabase = ParkHelper.Instance.GetRemoteCompanyDatabase(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId, ApplicationProvider.Instance.RefreshableCredentials);
                remoteDatabaseSequence = completeCurrentRemoteDatabase.GetMaxSequence();

                // The documents-to-push query is skipped for transparent reports, so those always
                // show -1 for it.
                if (!isTransparent)
                {
                    completeDocumentsToPush = Park.Park.GetDocumentsToPush(completeCurrentRemoteDatabase.DatabaseUri,
                        ApplicationProvider.Instance.RefreshableCredentials);
                }
            }, "querying information on the remote database");

            body.AppendLine($"Current local database sequence: {localDatabaseSequence}");
            body.AppendLine($"Current remote database sequence: {remoteDatabaseSequence}");
            body.AppendLine();

            // Only syncs that have a status in this map are listed in the sections below.
            IDictionary<string, SyncManager.SyncStatus> syncStatuses = SyncManager!.SyncStatusesReadonly;
            body.AppendLine("Status : Sync Name / Source / Target / Checkpoint / Recovering / Checkpoint Id");

            // Common, user-related and company syncs are listed in three blocks, each sorted by
            // name. Each dictionary starts empty, so a failed fetch leaves it empty for the
            // extra-status filter later.
            Dictionary<string, SyncInfo> commonSyncInfos = new Dictionary<string, SyncInfo>();
            RunActionWithErrorCatching(() =>
            {
                commonSyncInfos = SyncManager.GetCommonSyncInfo();
                foreach (var sync in commonSyncInfos.OrderBy(s => s.Key))
                {
                    if (syncStatuses.TryGetValue(sync.Key, out var status))
                    {
                        body.AppendLine($"{status} : {sync.Key} / {sync.Value.SourceMaxSequence} / {sync.Value.TargetMaxSequence} / {string.Join(", ", sync.Value.Checkpoints)} / {string.Join(", ", sync.Value.RecoveryCheckpoints)} / {sync.Value.CheckpointId}");
                    }
                }
            }, "getting the common sync infos");

            Dictionary<string, SyncInfo> userRelatedSyncInfos = new Dictionary<string, SyncInfo>();
            RunActionWithErrorCatching(() =>
            {
                userRelatedSyncInfos = SyncManager.GetUserRelatedSyncInfo();
                foreach (var sync in userRelatedSyncInfos.OrderBy(s => s.Key))
                {
                    if (syncStatuses.TryGetValue(sync.Key, out var status))
                    {
                        body.AppendLine($"{status} : {sync.Key} / {sync.Value.SourceMaxSequence} / {sync.Value.TargetMaxSequence} / {string.Join(", ", sync.Value.Checkpoints)} / {string.Join(", ", sync.Value.RecoveryCheckpoints)} / {sync.Value.CheckpointId}");
                    }
                }
            }, "getting the user related sync infos");

            Dictionary<string, SyncInfo> companySyncInfos = new Dictionary<string, SyncInfo>();
            RunActionWithErrorCatching(() =>
            {
                companySyncInfos = SyncManager.GetCompanySyncInfo();
                foreach (var sync in companySyncInfos.OrderBy(s => s.Key))
                {
                    if (syncStatuses.TryGetValue(sync.Key, out var status))
                    {
                        body.AppendLine($"{status} : {sync.Key} / {sync.Value.SourceMaxSequence} / {sync.Value.TargetMaxSequence} / {string.Join(", ", sync.Value.Checkpoints)} / {string.Join(", ", sync.Value.RecoveryCheckpoints)} / {sync.Value.CheckpointId}");
                    }
                }
            }, "getting the company sync infos");

            body.AppendLine();
            body.AppendLine("Status : View Name / local Sequence");

            foreach (var localViewsSeq in localViewsSequence.OrderBy(v => v.Key))
            {
                if (syncStatuses.TryGetValue(localViewsSeq.Key, out var status))
                {
                    body.AppendLine($"{status} : {localViewsSeq.Key} / {localViewsSeq.Value}");
                }
            }

            body.AppendLine();
            // Statuses whose name is in none of the view or sync dictionaries are printed last, so
            // every known status appears once.
            foreach (var extraStatus in syncStatuses.Where(s => !localViewsSequence.ContainsKey(s.Key) && !commonSyncInfos.ContainsKey(s.Key) && !userRelatedSyncInfos.ContainsKey(s.Key) && !companySyncInfos.ContainsKey(s.Key)))
            {
                body.AppendLine($"{extraStatus.Value}: {extraStatus.Key}");
            }

            body.AppendLine();
            // forms count
            var localCounts = DocumentCountsGetter.GetLocalViewDocumentCounts(false);
            // Counts from the UI, the local view and the cloud are printed side by side. A missing
            // cloud count shows as -1.
            var uiCounts = GetUIDocumentCounts();
            var remoteCounts = DocumentCountsGetter.GetWebDocumentCounts(false, permissions);
            body.AppendLine("Form counts : UI / LocalView / Cloud");
            // Cloud counts are fetched with the user's permission tags. The text warns that the
            // numbers may not match when any tag exists.
            if (permissions.Any())
                body.AppendLine($"The form counts might be erronous because the user has permission that were not considered");
            body.AppendLine($"Workspace: {uiCounts.InWorkspace} / {localCounts.InWorkspace} / {remoteCounts?.InWorkspace ?? -1}");
            body.AppendLine($"Template: {uiCounts.Templates} / {localCounts.Templates} / {remoteCounts?.Templates ?? -1}");
            body.AppendLine($"Documents to push: {completeDocumentsToPush?.Count ?? -1}");
            body.AppendLine();

            body.AppendLine("Reachability");
            // Extra host checks run only if the first company database check succeeded. Each
            // writes its own online or offline line, and a failure writes an error line in its
            // place.
            if (isReachable)
            {
                RunActionWithErrorCatching(() =>
                {
                    reachability = Reachability.IsUriReachable(ParkHelper.Instance.GetCloudDatabaseUri(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId)) ? "CloudData is online" : "CloudData is offline";
                    body.AppendLine($"{reachability}");
                }, "getting the reachability for the CloudData");
                RunActionWithErrorCatching(() =>
                {
                    reachability = Reachability.IsUriReachable(PeakConstants.WebSiteUri.Uri) ? "WebSite is online" : "WebSite is offline";
                    body.AppendLine($"{reachability}");
                }, "getting the reachability for the WebSite");
                RunActionWithErrorCatching(() =>
                {
                    reachability = Reachability.IsUriReachable(new Uri("https://www.google-analytics.com:443")) ? "google-analytics.com is online" : "google-analytics.com is offline";
                    body.AppendLine($"{reachability}");
                }, "getting the reachability for google-analytics.com");
                RunActionWithErrorCatching(() =>
                {
                    reachability = Reachability.IsUriReachable(PeakConstants.CurrentConfiguration.AzureBlobStorageAccountUri)
                        ? "Azure blob storage is online"
                        : "Azure blob storage is offline";
                    body.AppendLine($"{reachability}");
                }, "getting the reachability for the Azure blob storage");
                RunActionWithErrorCatching(() =>
                {
                    reachability = Reachability.IsUriReachable(new Uri("https://api.appcenter.ms:443")) ? "Appcenter is online" : "Appcenter is offline";
                    body.AppendLine($"{reachability}");
                }, "getting the reachability for the Appcenter");

                // Which storage hosts are checked depends on the configured cloud file storage
                // system.
                if (ApplicationProvider.Instance.CurrentWorkspaceManager.Configurations.CloudFileStorageSystem == "dropbox")
                {
                    RunActionWithErrorCatching(() =>
                    {
                        reachability = Reachability.IsUriReachable(new Uri("https://api.dropboxapi.com:443")) ? "api.dropboxapi.com is online" : "api.dropboxapi.com is offline";
                        body.AppendLine($"{reachability}");
                    }, "getting the reachability for api.dropboxapi.com");
                    RunActionWithErrorCatching(() =>
                    {
                        reachability = Reachability.IsUriReachable(new Uri("https://www.dropbox.com:443")) ? "www.dropbox.com is online" : "www.dropbox.com is offline";
                        body.AppendLine($"{reachability}");
                    }, "getting the reachability for www.dropbox.com");
                }
                else
                {
                    RunActionWithErrorCatching(() =>
                    {
                        reachability = Reachability.IsUriReachable(new Uri("http://drive.google.com:80"))
                            ? "drive.google.com is online"
                            : "drive.google.com is offline";
                        body.AppendLine($"{reachability}");
                    }, "getting the reachability for drive.google.com");
                }
            }

            var serializer = new Serializer();
            serializer.Settings.Formatting = Formatting.Indented;
            // Documents still waiting to be pushed are listed as indented JSON, only when there
            // are any.
            if (completeDocumentsToPush != null && completeDocumentsToPush.Count > 0)
            {
                body.AppendLine();
                body.AppendLine("List of documents to push");
                body.AppendLine(serializer.Serialize(completeDocumentsToPush));
            }

            body.AppendLine();
            // Folders to measure: the external links folder, the database folder and every direct
            // subfolder of the main folder. The set removes duplicates.
            var foldersToEvaluate = new HashSet<string > ()
            {
                FolderConstants.ExternalLinks,
                Park.Park.Databases.GetDatabaseFolderPath()
            };
            var paperlessDirectory = new DirectoryInfo(FolderConstants.PaperlessMainFolder);
            foldersToEvaluate.AddRange(paperlessDirectory.GetDirectories().Select(x => x.FullName));

            // Paths are shown relative to the main folder's parent, or to the main folder itself
            // when it has no parent.
            var computedPath = paperlessDirectory.Parent?.FullName ?? paperlessDirectory.FullName;
            float totalSize = 0;
            foreach (var path in foldersToEvaluate)
            {
                var directoryInfo = new DirectoryInfo(path);
                // Bytes to megabytes. Example: 5242880 bytes gives 5.00.
                var directorySize = DirectorySizeRecursive(directoryInfo) / 1024f / 1024f;
                
                var displayedPath = path.StartsWith(computedPath) ? path[computedPath.Length..] : path;
                // The folder shown as the ExternalLink path is printed but left out of the total.
                if (displayedPath != "/Documents/ExternalLink")
                {
                    totalSize += directorySize;
                }
                
                body.AppendLine($"{directorySize:0.00} mb - {displayedPath}");
            }

            body.AppendLine();
            body.AppendLine($"Paperless Total Usage: {totalSize:0.00 mb}");

            // Uncommitted drafts are grouped by company and listed by document id and name.
            var drafts = DraftController.GetDrafts();
            if (drafts is { Count: > 0 })
            {
                body.AppendLine();
                body.AppendLine("Uncommitted Drafts");
                foreach (var companyDrafts in drafts.GroupBy(d => d.CompanyId))
                {
                    body.AppendLine($"CompanyId: {companyDrafts.Key}");
                    body.AppendLine(serializer.Serialize(companyDrafts
                        .Select(i => new
                        {
                            FormModelId = i.FormModelId,
                            FormModelName = i.FormModelName
                        })));
                }
            }
            
            // Feature flags info
            body.AppendLine();
            
            body.AppendLine("FeatureFlags:");
            var featureFlags = FeatureFlagsManager.Instance.FeatureFlagsContainer.FeatureFlags;
            if (featureFlags is { Count: > 0 })
            {
                foreach (var featureFlag in featureFlags)
                {
                    body.AppendLine();
                    body.AppendLine($"Feature: {featureFlag.FeatureName}");
                    body.AppendLine($"Enabled: {featureFlag.FeatureEnabled}");
                    body.AppendLine($"ModificationAuthor: {featureFlag.ModificationAuthor}");
                    body.AppendLine($"ModificationMotivation: {featureFlag.ModificationMotivation}");
                    body.AppendLine($"ModificationDate: {featureFlag.ModificationDate}");
                }
            }
            else
            {
                body.AppendLine("No FeatureFlags found in the FeatureFlagsManager");
            }

            // Sent only after every section has been built. An exception here goes to the outer
            // catch like any other failure.
            SendEmail(subject, body);
        }
        catch (Exception e)
        {
            Logger.Log("Fail to send the SyncStatus", e, new Dictionary<string, string>
            {
                { "body", body.ToString() }
            });

            // A transparent report fails without showing anything to the user.
            if (!isTransparent)
            {
                ShowLostInternetErrorModal();
            }
        }
        finally
        {
            // Runs on success and on failure, so callers waiting on the report always move on.
            callback?.Execute();
        }

        // Runs one report section. An offline failure writes a lost-internet line. Any other
        // failure is logged and its message written into the body. The report goes on in both
        // cases.
        void RunActionWithErrorCatching(Action actionToTry, string actionDescription)
        {
            try
            {
                actionToTry.Invoke();
            }
            catch (Exception exception)
            {
                if (exception.IsDueToOffline(false))
                {
                    body.AppendLine($"The internet was lost while {actionDescription}");
                    body.AppendLine();
                }
                else
                {
                    Logger.Log("An error occurred while " + actionDescription, exception);
                    body.AppendLine($"The error \"{exception.Message}\" occurred while {actionDescription}");
                    body.AppendLine();
                }
            }
        }
    }

    private void SendEmail(string subject, StringBuilder body)
    {
        var emails = new List<string>
        {
            "support@helpdesk.example"
        };
        // Converts newlines to HTML line breaks so the plain-text report keeps its layout in the
        // mail body.
        MandrillEmailSender.SendEmail(PeakSerializer.GetDefault(), emails, "no-reply@mailer.example",
            subject, body.ToString().ReplaceNewLineWithHtmlBR());
    }

    /// <summary>
    /// Total size in bytes of all files under a directory, adding up each subfolder recursively. An
    /// access or not-found error returns 0 for the directory where it happens, including anything
    /// already summed there. The parent's total still counts its other subtrees.
    /// </summary>
    private long DirectorySizeRecursive(DirectoryInfo directoryInfo)
    {
        try
        {
            long size = 0;
            foreach (FileInfo info in directoryInfo.GetFiles())
            {
            size += info.Length;
            }

            foreach (DirectoryInfo subInfo in directoryInfo.GetDirectories())
            {
                size += DirectorySizeRecursive(subInfo);
            }

            return size;
        }
        catch (UnauthorizedAccessException)
        {
            return 0;
        }
        catch (DirectoryNotFoundException)
        {
            return 0;
        }
    }

    #endregion

    #region DraftController

    /// <summary>
    /// Opens the next draft waiting for recovery, or ends recovery mode when none is left. In both
    /// cases callback is eventually run. It also runs again through ClosedItem and through
    /// OpenDraft's recovery-draft branch, so drafts are handled one after another.
    /// </summary>
    private void OpenNextDraft(bool isInLoading, Action? callback)
    {
        if (!DraftController.IsRecoveringDocuments)
        {
            return;
        }

        var draftController = DraftController.GetNextDraftToRecover();
        if (draftController != null)
        {
            // The draft's last change time is formatted as day, full month, the localized "at"
            // word and time, for the recovery message.
            var changesDate = draftController.Draft.LastChangeDate.DateTime.ToString(LocalizationSystem.TimeFormat);
            var formattedDate = $"{draftController.Draft.LastChangeDate.DateTime.ToString(Resources.DateFormatDayAndFullMonth)} {Resources.At} {changesDate}";
            OpenDraft(draftController, formattedDate, false, isInLoading, callback);
        }
        else
        {
            // Recovery ends here. From now on ClosedItem's calls return at once.
            DraftController.IsRecoveringDocuments = false;
            callback?.Execute();
        }
    }

    /// <summary>
    /// Stores a draft that could not be reopened as a RecoveryDraft. Its attachments and external
    /// link files are written to disk and registered for pushing, then the draft is discarded. If
    /// any step throws, the document id is added to DraftFormModelIdsToIgnore.
    /// </summary>
    private void SaveRecoveryDraft(DraftController draftController)
    {
        RecoveryDraft? recovery = null;
        try
        {
            recovery = new RecoveryDraft(draftController.Draft, draftController.Draft.DraftChanges, draftController.LoadFormModelFromDraft());
            Save(recovery);

            Dictionary<string, FormViewManager.AttachmentInfo> dataAttachmentsPaths = new();
            Dictionary<string, FormViewManager.AttachmentInfo> externalLinks = new();
            draftController.LoadAttachments(dataAttachmentsPaths, externalLinks);

            // HANDLE FORM ATTACHMENTS
            List<string> formAttachmentNames = new();
            // Each attachment is renamed with the recovery id and written into the company's form
            // attachments folder. The name list skips duplicates before registering them for
            // pushing.
            foreach (var attachment in dataAttachmentsPaths)
            {
                string originalFileName = AttachmentValueHelper.RemoveTargetSuffix(attachment.Key);
                var newFileName = draftController.GetRecoveryAttachmentName(recovery.Id, originalFileName);
                var filePath = Path.Combine(FolderConstants.GetFormAttachmentsFor(draftController.Draft.CompanyId), newFileName);
                if (!formAttachmentNames.Contains(newFileName))
                {
                    formAttachmentNames.Add(newFileName);
                }
                FileHelper.WriteAllBytes(filePath, attachment.Value.Data);
            }

            DatabaseInformations.AddFormAttachmentsToPush(formAttachmentNames);

            // HANDLE EXTERNAL LINKS
            formAttachmentNames.Clear();
            // The file name is the part of the key after its last '&'. Example: "a&b&c.pdf" gives
            // "c.pdf". With no '&', LastIndexOf returns -1 and the whole key is used.
            foreach (var linkAttachment in externalLinks)
            {
                var fileName = linkAttachment.Key[(linkAttachment.Key.LastIndexOf('&') + 1)..];
                var computedPath = PeakConstants.CloudFileStorage.GetClientPdfFilePath(draftController.Draft.CompanyId, fileName);
                formAttachmentNames.Add(computedPath);
                FileHelper.WriteAllBytes(FolderConstants.GetExternalLinkLocalFilePath(computedPath), linkAttachment.Value.Data);
            }

            DatabaseInformations.AddExternalLinksToPush(formAttachmentNames);

            Log($"Draft FormModelId: {draftController.Draft.FormModelId} was not successfully recovered. The recovery {recovery.Id} has been created", LogLevel.Warning);

            // If the document already has a card, its controller discards the draft. Otherwise the
            // draft and its change database are discarded directly.
            var controller = GetExistingFormControllers().FirstOrDefault(f => f.Id == draftController.Draft.FormModelId);
            if (controller == null)
            {
                // if the form haven't been loaded in the workspace, we need to delete DraftChange as well
                DraftController.DiscardDraft(draftController.Draft, draftController.DraftChangesDatabase);
            }
            else
            {
                // if we already loaded the formcontroller the draft and draft changes will be handled in the function ClearLoadedDraft
                controller.DiscardDraft(draftController);
            }
        }
        catch (Exception e)
        {
            Log($"Recovery Draft {recovery?.Id} was not successfully saved and discarded. The recovery will retry once every launch of the app until the bug is fixed", e, LogLevel.Error);
            // The id is still recorded even when the recovery failed part way.
            DraftController.DraftFormModelIdsToIgnore.Add(draftController.Draft.FormModelId);
        }
    }

    /// <summary>
    /// Scroll the feed to the beginning
    /// </summary>
    public override void ScrollToBeginning()
    {
        UIThreadHandler.Post(() =>
        {
            Workspace.CurrentSection.SetScrollViewContentOffset(0);
        });
    }

    /// <summary>
    /// Counts read from the UI. Templates keeps its default when the picker has not been built yet.
    /// </summary>
    public override DocumentCounts GetUIDocumentCounts()
    {
        DocumentCounts counts = new DocumentCounts();
        counts.InWorkspace = Workspace.CurrentSection.ItemsCount;
        if (NewFormController != null)
        {
            counts.Templates = NewFormController.TemplateCount;
        }
        return counts;
    }
    #endregion

    protected override IEnumerable<FormModelLite> SeekActiveFormModels()
    {
        // Non-archived documents from the view, keyed by the "False" value of the archived flag,
        // that the user's tags give access to.
        return ViewContainer.FormsLiteByIsArchivedAndTemplateId.Peek(new[] { false.ToString() }).Where(a => User.HasAccessToTags(a.Tags));
    }

    private FormController[] GetExistingFormControllers()
    {
        // Every card currently in the section, as the source of truth for what is on screen.
        return Workspace.CurrentSection.GetItems();
    }

    /// <summary>
    /// Registers for status changes. Setting UpToDate and then posting Offline makes
    /// SetSyncStatusLabel see a difference, so the offline caption is painted at once instead of
    /// being skipped as unchanged.
    /// </summary>
    public override void MonitorSync(SyncManager syncManager)
    {
        SyncManager = syncManager;
        syncManager.StatusChanged += ChangeSyncStatus;
        CurrentSyncStatus = SyncManager.SyncStatus.UpToDate;
        UIThreadHandler.Post(() => ChangeSyncStatus(SyncManager.SyncStatus.Offline));
    }

    /// <summary>
    /// Clears the search on the UI thread and lets the archive-access check ask again after the
    /// next login.
    /// </summary>
    public override void AfterLogoutCleanup()
    {
        UIThreadHandler.Post(() => Workspace.CurrentSection.ClearSearch(false));
        AskedUserToLogout = false;
        base.AfterLogoutCleanup();
    }

    /// <summary>
    /// Before returning to the workspace, any flipped card is flipped back. The queue waits for the
    /// unflip to finish.
    /// </summary>
    protected override void ReturnToWorkspaceProtected(ActionQueue queue)
    {
        if (FlippedCard != null)
        {
            queue.Enqueue(next =>
            {
                FlippedCard.Unflip(next);
            });
        }
    }

    /// <summary>
    /// A document removed from the store is ignored quietly; only a document that still loads is
    /// opened.
    /// </summary>
    public override void OpenDocument(string formModelId)
    {
        FormModel formModel;
        try
        {
            formModel = Get<FormModel>(formModelId);
        }
        catch (NoSqlNotFoundException)
        {
            //can't find the formModel anymore, no need to handle it for regular refresh
            return;
        }

        OpenDocument(formModel);
    }

    /// <summary>
    /// One refresh pass, usually on a background thread. It checks for cancellation between stages,
    /// reloads the user and configuration, diffs the documents, may process force-repeat schedules,
    /// updates templates, and then sleeps in 500 steps until the UI thread clears WorkspaceBlocked.
    /// The normalized date is stored only after the UI work finishes.
    /// </summary>
    public override void Refresh(Func<bool> cancellationPendingCheck)
    {
        if (cancellationPendingCheck.Execute())
            return;

        // Reset at the start so a value left over from a cancelled pass does not stall this one.
        WorkspaceBlocked = false;
        var user = LocalUserManager.PeekByUserLinkId(User.LinkId);

        // check password and username to see if need to logout
        if (user == null)
        {
            // The user record is gone locally, so a forced logout for a lost site is triggered.
            // The pass continues after the call.
            OnForceLogoutLostSite();
        }
        else if (User.Password == user.Password && User.Username == user.Username)
        {
            // Same credentials: takes the fresh record so permission and language changes are
            // picked up.
            User = user;
        }
        else
        {
            OnForceLogoutWrongCredentials();
        }
        if (cancellationPendingCheck.Execute())
            return;

        Configurations = Get<Configurations>(Configurations.UniqueId);
        // A change in archive access only gets handled once per login; AskedUserToLogout stops
        // repeats.
        if (!AskedUserToLogout && Configurations.HasAccessToArchives != HasAccessToArchives)
        {
            AskedUserToLogout = true;
            UIThreadHandler.Post(ShowArchiveConfigChangedModal);
        }
        if (cancellationPendingCheck.Execute())
            return;

        var now = DateTime.Now;
        // Normalized date used for the new-day check in UpdateFormModels and stored after this
        // pass.
        var nowNormalized = now.Normalize(false);
        UpdateFormModels(nowNormalized);

        DateTime currentTime = DateTime.Now;
        // At most one force-repeat pass per minute. Example: last pass at 10:00:30, so a refresh
        // at 10:01:10 skips it and one at 10:01:31 runs it.
        if (currentTime > LastTaskScheduleProcessing.AddMinutes(1))
        {
            ProcessForceRepeatSchedules();
            LastTaskScheduleProcessing = currentTime;
        }

        lock (DisposeNewFormControllerLock)
        {
            NewFormController?.UpdateTemplates();
        }
        Workspace.PreferredLanguage = User.PreferredFormLanguage ?? LocalizationSystem.Language;
        // Waits for the UI callbacks posted by UpdateFormModels, so the next pass never diffs
        // against half-updated cards.
        while (WorkspaceBlocked)
        {
            Thread.Sleep(500);
        }
        LastRefreshUIExecution = nowNormalized;
    }

    private static bool IsOnDeviceTaskGenerationEnabled()
    {
        // Returns false. So ProcessForceRepeatSchedules stops at its first check, and in
        // ArchiveFormModel only documents without a StartDueDate generate their next form.
        return false;
    }

    /// <summary>
    /// Creates forms for schedules with forced repeat. It would need on-device generation on, the
    /// task-scheduling flag set and the app offline. Each schedule is processed in its own try, so
    /// one failing schedule does not stop the rest. Any other error is logged, not thrown.
    /// </summary>
    private void ProcessForceRepeatSchedules()
    {
        try
        {
            if (!IsOnDeviceTaskGenerationEnabled())
            {
                return;
            }

            if (!FeatureFlagsManager.Instance.IsFeatureEnabled("TaskScheduling"))
            {
                return;
            }

            // Exits while online, so forms are only created on the device when it is offline.
            if (ApplicationProvider.Instance.IsOnline)
            {
                return;
            }

            // All occurrences are computed in the company time zone at one fixed "now".
            var tz = Configurations.TimeZoneId.GetTimeZoneInfo();
            var now = DateTimeOffset.Now;

            foreach (var schedule in GetEnabledForceRepeatSchedules())
            {
                try
                {
                    ProcessForceRepeatSchedule(schedule, tz, now);
                }
                catch (Exception e)
                {
                    Log($"Failed to process TaskSchedule {schedule.Id} for ForceRepeat: {e.Message}", e);
                }
            }
        }
        catch (Exception e)
        {
            Log($"Failed to process ForceRepeat schedules: {e.Message}", e);
        }
    }

    private IEnumerable<TaskSchedule> GetEnabledForceRepeatSchedules()
    {
        try
        {
            // Enabled schedules with a repeat rule and forced repeat set to true. A schedule view
            // not found yields an empty list; other errors are rethrown.
            return ViewContainer.TaskSchedules.Peek()
                .Where(s => s.Enabled
                    && s.Repeat != null
                    && s.ForcedRepeat == true);
        }
        catch (Exception e)
        {
            if (e.IsDueToNotFound())
            {
                return Enumerable.Empty<TaskSchedule>();
            }

            throw;
        }
    }

    private void ProcessForceRepeatSchedule(TaskSchedule schedule, TimeZoneInfo timeZoneInfo, DateTimeOffset now)
    {
        // Existence is checked with deleted documents included, so a form the user deleted is not
        // created again. preventBacklog is passed as true.
        var occurrences = TaskScheduleFormGenerator.GetOccurrencesNeedingForms(
            schedule,
            formId => Park.Park.Exists(formId, ignoreDeleted: false),
            now,
            timeZoneInfo,
            preventBacklog: true);

        if (occurrences.Count == 0)
        {
            return;
        }

        TemplateModel? template;
        // A schedule without a template uses the default task template. A schedule whose template
        // cannot be loaded is skipped entirely with a warning.
        if (schedule.TemplateId == null)
        {
            template = TaskScheduleFormGenerator.CreateDefaultTaskTemplate();
        }
        else
        {
            if (!Park.Park.TryGet<TemplateModel>(schedule.TemplateId, out template))
            {
                Log($"Template {schedule.TemplateId} not found for TaskSchedule {schedule.Id} - skipping",
                    Peak.Tools.Logger.Models.LogLevel.Warning);
                return;
            }
        }

        foreach (var occurrence in occurrences)
        {
            CreateFormForOccurrence(schedule, template!, timeZoneInfo, occurrence);
        }
    }

    private void CreateFormForOccurrence(TaskSchedule schedule, TemplateModel template,
        TimeZoneInfo timeZoneInfo, DateTimeOffset occurrenceDate)
    {
        // The occurrence number is stored in the log line and passed to form creation along with
        // the date.
        var occurrenceNumber = TaskScheduleFormGenerator.GetOccurrenceNumber(schedule, occurrenceDate);

        var formModel = TaskScheduleFormGenerator.CreateFormFromSchedule(
            schedule,
            template,
            occurrenceDate,
            occurrenceNumber,
            timeZoneInfo);

        // The Create action detail names the schedule in its additional data, tying the form back
        // to the schedule that produced it.
        formModel.ActionDetails.Add(new ActionDetail
        {
            UserLinkId = User.LinkId,
            FullName = User.FullName,
            DeviceId = Licensing.DeviceId,
            DeviceName = DeviceHardware.DeviceName,
            Date = DateTimeOffset.Now,
            Type = ActionType.Create,
            AdditionalData = $"TaskSchedule:{schedule.Id}"
        });

        Save(formModel);
        Park.Park.Log($"Created form {formModel.Id} for TaskSchedule {schedule.Id} (occurrence {occurrenceNumber})");
    }

    #region Synchronization

    /// <summary>
    /// Status changes are delayed before reaching the label. Syncing, or any change while the delay
    /// timer runs, restarts the timer, and the latest stored status is applied when it ticks.
    /// Otherwise the label changes at once. Example: UpToDate, Syncing, UpToDate within one delay
    /// leaves the label unchanged, because the tick finds the stored status equal to the shown one.
    /// </summary>
    private void ChangeSyncStatus(SyncManager.SyncStatus syncStatus)
    {
        ToChangeSyncStatus = syncStatus;
        if (SyncChangeDelayTimer.Enabled || syncStatus == SyncManager.SyncStatus.Syncing)
        {
            SyncChangeDelayTimer.Stop();
            Thread.Sleep(100); // sometimes, the last stop doesn't stop the timer early enough...
            SyncChangeDelayTimer.Start();
        }
        else
        {
            SetSyncStatusLabel();
        }
    }

    /// <summary>
    /// Offline timer tick. It recomputes the relative offline caption under the status lock and
    /// posts an update only when the text changed.
    /// </summary>
    private void UpdateOfflineSyncLabel()
    {
        // Sync with offline text
        lock (ShowSyncStatusLock)
        {
            string caption = GetSyncOfflineText(CurrentSyncCaption);
            if (CurrentSyncCaption != caption)
            {
                UIThreadHandler.Post(() =>
               {
                   CurrentSyncCaption = caption;
                   SyncLabel.Caption = caption;
               });
            }
        }
    }


    /// <summary>
    /// Returns "synchronized" plus the relative text for the last online date. When the helper
    /// reports no new text, the current caption is returned unchanged.
    /// </summary>
    private string GetSyncOfflineText(string currentText)
    {
        string? newText;

        if (!DateHelper.GetLastUpdatedText(SyncManager.LastDateOnline, currentText, out newText, true))
        {
            return CurrentSyncCaption;
        }

        return Resources.Synchronized + " " + newText;
    }

    private void UpdateSyncChangeDelay()
    {
        SetSyncStatusLabel();
    }

    /// <summary>
    /// Applies ToChangeSyncStatus to the label under the lock. The delay timer is restarted so
    /// changes that follow are put off, and the offline timer runs only for offline-like statuses.
    /// The caption fades out, changes and fades back in through an ActionQueue.
    /// </summary>
    private void SetSyncStatusLabel()
    {
        lock (ShowSyncStatusLock)
        {
            if (CurrentSyncStatus == ToChangeSyncStatus)
            {
                return;
            }
            // CurrentSyncStatus is updated before the animation, so later calls with the same
            // status return early while it plays.
            CurrentSyncStatus = ToChangeSyncStatus;

            //Stop and start timers and sleep (not too long, prefer a high value of time to be pass and sleep early for better apperance)
            SyncChangeDelayTimer.Start();
            SyncOfflineLabelTimer.Stop();

            string newCaption;
            switch (CurrentSyncStatus)
            {
                case SyncManager.SyncStatus.Syncing:
                    newCaption = Resources.Syncing;
                    break;
                case SyncManager.SyncStatus.UpToDate:
                    newCaption = Resources.Synchronized;
                    break;
                // Every status other than Syncing and UpToDate shows the relative offline text,
                // and the timer that keeps that text current is started.
                default:
                    newCaption = GetSyncOfflineText(string.Empty);
                    Thread.Sleep(100);

                    SyncOfflineLabelTimer.Start();

                    break;
            }

            ActionQueue queue = new ActionQueue();
            queue.EnqueueAnimateDouble(1, ((IMenuItem)SyncLabel).Element, UIElement.OpacityProperty, 0);
            queue.Enqueue(() => SyncLabel.Caption = newCaption);
            queue.EnqueueAnimateDouble(1, ((IMenuItem)SyncLabel).Element, UIElement.OpacityProperty, 1);
            queue.Run();
        }
    }

    #endregion

    #region Archive Forms

    /// <summary>
    /// Decides whether archiving may go ahead, in a fixed order. Empty autoincrement keys block it
    /// with an error. NoAction mode or a valid document proceed, asking first only for linked
    /// documents. Warning mode asks the user. Any other mode blocks it. Refresh is paused while a
    /// question is shown and resumed after either answer.
    /// </summary>
    private void ArchiveConfirmation(FormModel formModel, Action confirmed, Action? cancelled, bool isArchivingLinkedDocument = false)
    {
        //Redirection of the events to resume the refresh
        Action confirmedWithResume = () =>
        {
            confirmed?.Execute();
            ApplicationProvider.Instance.ResumeRefresh();
        };
        Action cancelledWithResume = () =>
        {
            cancelled?.Execute();
            ApplicationProvider.Instance.ResumeRefresh();
        };

        Action archiveOrConfirmLinked = () =>
        {
            if (isArchivingLinkedDocument)
            {
                ApplicationProvider.Instance.PauseRefresh();
                ShowConfirmationModal(string.Format(Resources.ArchiveLinkedDocConfirmationMessage, formModel.Name),
                    confirmedWithResume,
                    cancelledWithResume);
            }
            else
            {
                // An unlinked document that passed the checks is archived without a question, and
                // refresh is not paused.
                confirmed?.Execute();
            }
        };

        if (formModel.HasEmptyAutoincrementKeys())
        {
            // A blocking alert runs cancelled when dismissed, so the caller's cancel path also
            // runs here.
            Alert.ShowBlockingOK(Resources.Error, Resources.AutoincrementKeyFieldIsEmpty, cancelled);
        }
        else if (ArchivingConfirmation == ArchivingConfirmation.NoAction || Validator.Instance.IsValid(formModel))
        {
            archiveOrConfirmLinked();
        }
        else if (ArchivingConfirmation == ArchivingConfirmation.Warning)
        {
            ApplicationProvider.Instance.PauseRefresh();
            ShowConfirmationModal(Resources.ArchiveConfirmationMessage, confirmedWithResume, cancelledWithResume);
        }
        else
        {
            Alert.ShowBlockingOK(Resources.Archive, Resources.ArchivePreventMessage, cancelled);
        }
    }

    /// <summary>
    /// Archive tapped on a card in the list. The user confirms first, then ArchiveAnimation runs
    /// with undo. Refresh is paused before it and resumed after completion or undo, because the
    /// same next goes to both callbacks.
    /// </summary>
    private void HandleFormCardArchiveTapped(FormController formController)
    {
        ActionQueue queue = new ActionQueue();

        _ = formController.Model;


        queue.Enqueue((next) =>
        {
            formController.FormCard.ShowArchiveActivity();

            // Uses the controller's loaded model when there is one, otherwise reads the document
            // from the store by the card's id.
            var model = formController.FormModel ?? Get<FormModel>(formController.FormModelLite.Id);

            ArchiveConfirmation(model, next, () =>
                {
                    UIThreadHandler.Post(formController.FormCard.HideArchiveActivity);
                },
            false);
        });

        queue.Enqueue(() =>
        {
            //In the case of the archiving a linked document, the queue/callback of the archivingConfirmation is not executed,
            // so arriving here means we are not archiving a linked document but a normal document with FormCard.ArchiveTapped event.
            ApplicationProvider.Instance.PauseRefresh();
        });

        queue.Enqueue(next =>
        {
            // Undo is on. next is both the completed and the cancelled callback, so the queue
            // reaches ResumeRefresh either way.
            var archiveAnimation = new ArchiveAnimation(this, formController, Resources.UnableToArchive, true, next, next, null, "from Workspace on the windows app");
            archiveAnimation.Do();
            formController.FormCard.HideArchiveActivity();
        });

        queue.Enqueue(ApplicationProvider.Instance.ResumeRefresh);

        queue.Run();
    }

    /// <summary>
    /// The message names the date of the recovered changes. When the draft came from another user,
    /// the message also names that user and shows their name through the alert.
    /// </summary>
    private void BuildRecoveredMessage(DraftController draftController, string formattedDate)
    {
        string message;
        string otherUserName = string.Empty;
        if (draftController.Draft.UserLinkId == ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId)
        {
            message = string.Format(Resources.DocumentRecoveredMessage, formattedDate);
        }
        else
        {
            message = string.Format(Resources.DocumentRecoveredMessageOtherMadeChanges, draftController.Draft.UserFullName, formattedDate);
            otherUserName = draftController.Draft.UserFullName;
        }
        Alert.ShowInformationBlockingOk(Resources.DocumentRecovered, message, otherUserName);
    }

    /// <summary>
    /// Hides the loading spinner modal if one was shown. At most one recovered message is shown per
    /// recovery. During loading only the first message is stored, to run after navigation
    /// completes.
    /// </summary>
    private void ShowRecoveredMessage(ActivityOverlay? spinner, bool oneAlertHasAlreadyBeenShown, DraftController draftController,
        string formattedDate, bool isInLoading)
    {
        if (spinner != null)
        {
            ModalContainer.Instance.HideModal();
        }
        if (!oneAlertHasAlreadyBeenShown)
        {
            var buildRecoveredMessageAction = () => BuildRecoveredMessage(draftController, formattedDate);
            if (isInLoading)
            {
                if (ActionToExecuteToRecoverDocument == null)
                {
                    ActionToExecuteToRecoverDocument = buildRecoveredMessageAction;
                }
            }
            else
            {
                buildRecoveredMessageAction();
            }
        }
    }

    /// <summary>
    /// Reopens one draft. A draft whose document now exists only as deleted is saved into that
    /// document without any UI. A root draft opens its own document. A linked draft opens its
    /// parent and selects the linked document. If the parent cannot be loaded, the draft becomes a
    /// recovery draft and the next one is tried. A spinner covers the opening only after loading
    /// has finished.
    /// </summary>
    private void OpenDraft(DraftController draftController, string formattedDate, bool oneAlertHasAlreadyBeenShown, bool isInLoading, Action? callback)
    {
        var animated = !isInLoading;
        ActivityOverlay? spinner = null;
        FormModel? formModel;
        
        // Same deleted-only test as in OpeningItem. The draft is saved with a DataRecovery action
        // detail, and both objects are disposed once the using blocks end.
        if (!Park.Park.Exists(draftController.Draft.FormModelId, true) && Park.Park.Exists(draftController.Draft.FormModelId, false))
        {
            //This is a draft (unsent form) so we need to save the document as is
            formModel = draftController.LoadFormModelFromDraft();
            using (var formController = CreateFormController(FormModelLite.FromFormModel(formModel), formModel, draftController, false))
            using (var viewManager = formController.GetFormViewManager(draftController.Draft.CanDiscard))
            {
                viewManager.AddActionDetail(ActionType.DataRecovery);
                viewManager.Save();
            }
            callback?.Execute();
            return;
        }

        Action<FormController>? openRecoveredFormController = null;
        DraftController? firstDraftController = null;
        bool firstDocumentCanDiscard = false;

        // No parent id means the draft belongs to a root document. It is opened with the draft
        // controller so the recovered changes are applied.
        if (string.IsNullOrEmpty(draftController.Draft.ParentFormModelId))
        {
            firstDraftController = draftController;
            firstDocumentCanDiscard = draftController.Draft.CanDiscard;

            formModel = draftController.LoadFormModelFromDraft();

            openRecoveredFormController = _ =>
            {
                ShowRecoveredMessage(spinner, oneAlertHasAlreadyBeenShown, draftController, formattedDate, isInLoading);

                callback?.Execute();
            };
        }
        else if (Park.Park.TryGet(draftController.Draft.ParentFormModelId!, out formModel!))
        {
            // Linked draft: the parent is opened, then its links view selects the linked document.
            // This gives the linked view the containers it needs. A selection failure shows the
            // unstable-document alert and moves on.
            var linkedFormModel = draftController.LoadFormModelFromDraft();
            // if the linked document was not open before, we need to open the root form and select it. So the fullscreencontainer are initialized
            openRecoveredFormController = formController =>
            {
                formController.LinksView.Select(FormModelLite.FromFormModel(linkedFormModel), linkedFormModel,
                    draftController, animated, isArchived =>
                    {
                        ShowRecoveredMessage(spinner, oneAlertHasAlreadyBeenShown, draftController, formattedDate, isInLoading);
                    },
                    () => //this is the behavior of Select windows in the callback with an exception and it behave like that cause there is only one device mode
                    {
                        ShowAlertUnstable(draftController, $"{draftController.Draft.LastChangeDate.DateTime.ToString(LocalizationSystem.TimeFormat)} {Resources.Date} {draftController.Draft.LastChangeDate.DateTime.ToString(Resources.DateFormatDayAndFullMonth)}", isInLoading, true);

                        callback?.Execute();
                    });
            };
        }

        // Reached when the parent document could not be loaded.
        if (formModel == null)
        {
            SaveRecoveryDraft(draftController);
            OpenNextDraft(isInLoading, callback);
            return;
        }

        if (!isInLoading)
        {
            spinner = new ActivityOverlay();
            Modal modal = new(spinner)
            {
                ShouldCloseWhenTappingOutside = false
            };
            // The spinner is a modal that tapping outside cannot close. It is hidden when opening
            // finishes.
            ModalContainer.Instance.ShowModal(modal, UIThreadHandler.ForceRefresh);
        }
        OpenFormModel(formModel, firstDraftController, firstDocumentCanDiscard, animated, openRecoveredFormController, () =>
        {
            if (!isInLoading)
            {
                ModalContainer.Instance.HideModal();
            }
            callback?.Execute();
        });
    }

    /// <summary>
    /// Tells the user that a draft could not be reopened. Tapping OK turns it into a recovery
    /// draft. During loading it replaces any stored message, unlike ShowRecoveredMessage, which
    /// keeps the first.
    /// </summary>
    private void ShowAlertUnstable(DraftController draftController, string formattedDate, bool isInLoading, bool isLinked = false)
    {
        var draftFormModelName = draftController.Draft.FormModelName;
        var alertAction = () =>
        {
            ShowUnstableModal(Resources.UnstableDocumentFound, string.Format(isLinked ? Resources.UnstableLinkedDocumentFoundMessage : Resources.UnstableDocumentFoundMessage, draftFormModelName, formattedDate), draftFormModelName, Resources.OK, () =>
            {
                SaveRecoveryDraft(draftController);
            });
        };

        if (isInLoading)
        {
            ActionToExecuteToRecoverDocument = alertAction;
        }
        else
        {
            alertAction();
        }
    }

    /// <summary>
    /// The base class entry point. It forwards with no draft controller and no completion action.
    /// </summary>
    protected override void OpenFormModel(FormModel formModel, bool canDiscard, bool animated, Action<FormController>? callback)
    {
        OpenFormModel(formModel, null, canDiscard, animated, callback, null);
    }

    private FormController CreateFormController(FormModelLite formModelLite, FormModel model, bool readOnly)
    {
        return CreateFormController(formModelLite, model, null, readOnly);
    }

    /// <summary>
    /// Every editable controller goes through here. shouldDisposeFormController is true only for
    /// documents opened as outsiders.
    /// </summary>
    private FormController CreateFormController(FormModelLite formModelLite, FormModel model, DraftController? draftController, bool readOnly, bool shouldDisposeFormController = false)
    {
        return CreateFormController(new WorkspaceModel(formModelLite, model, draftController, readOnly, shouldDisposeFormController));
    }

    private FormController CreateFormController(WorkspaceModel workspaceModel)
    {
        FormController formController = new FormController(workspaceModel);
        BindFormControllerEvent(formController);

        return formController;
    }

    protected override void BindNestController(NestController controller, bool closeOnSave)
    {
        base.BindNestController(controller, closeOnSave);

        // Keeps each template id in at most one of the added and removed maps, stamped with the
        // time of the local change, and updates the picker at once. NewFormController must exist
        // by then.
        controller.Saved += templateId =>
        {
            lock (ApplicationProvider.Instance.BlockRefreshTemplateLock)
            {
                ApplicationProvider.Instance.BlockRefreshRemovedTemplates.Remove(templateId);
                ApplicationProvider.Instance.BlockRefreshAddedTemplates[templateId] = DateTime.Now;
            }
            NewFormController!.AddOrUpdateTemplate(templateId);
        };
        controller.Deleted += templateId =>
        {
            lock (ApplicationProvider.Instance.BlockRefreshTemplateLock)
            {
                ApplicationProvider.Instance.BlockRefreshAddedTemplates.Remove(templateId);
                ApplicationProvider.Instance.BlockRefreshRemovedTemplates[templateId] = DateTime.Now;
            }
            NewFormController!.RemoveTemplate(templateId);
        };
    }

    private void OpenOutsider(FormModelLite formModelLite, FormModel formModel, bool animated, bool readOnly, bool canDiscard, Action<FormController>? callback = null)
    {
        OpenOutsider(formModelLite, formModel, null, animated, readOnly, canDiscard, callback, null);
    }
    /// <summary>
    /// Opens a document that has no card in the section. Its controller is marked to be disposed
    /// when it closes.
    /// </summary>
    private void OpenOutsider(FormModelLite formModelLite, FormModel formModel, DraftController? draftController, bool animated, bool readOnly, bool canDiscard, Action<FormController>? callback = null, Action? exceptionCallback = null)
    {
        FormController formController = CreateFormController(formModelLite, formModel, draftController, readOnly, true);

        Workspace.CurrentSection.OpenOutsiderItem(formController, animated, canDiscard, callback, exceptionCallback);
    }

    protected override void NavigateToCompleted()
    {
        base.NavigateToCompleted();
        // Runs the message or alert put off during loading, then clears it so it runs only once.
        ActionToExecuteToRecoverDocument?.Execute();
        ActionToExecuteToRecoverDocument = null;
    }

    #region Archive Forms

    /// <summary>
    /// Archives one document, with an optional undo countdown. Do reloads the document, checks the
    /// repeat template and collapses the card. The countdown runs on a DispatcherTimer.
    /// CountdownEnd archives unless undo was tapped. WorkspaceModel.ArchiveDecisionTaken makes sure
    /// only one of undo and archive wins.
    /// </summary>
    public class ArchiveAnimation
    {
        /// <summary>
        /// Short form: the default unable-to-archive title, undo enabled, and no callbacks.
        /// </summary>
        public ArchiveAnimation(StandardWorkspaceManager workspaceManager, FormController formController, string archivedAdditionalData) : this(workspaceManager, formController,  Resources.UnableToArchive, true,  null, null, null, archivedAdditionalData)
        {
        }
        public ArchiveAnimation(StandardWorkspaceManager workspaceManager, FormController formController, string noTemplateAlertTitle, bool withUndo, Action? animationCompletedCallback, Action? animationCancelledCallback, Action? failedToRepeatForNoProduction, string archivedAdditionalData)
        {
            WorkspaceManager = workspaceManager;
            FormController = formController;
            FormCard = FormController.FormCard;
            UndoCard = FormController.UndoCard;
            WithUndo = withUndo;
            NoTemplateAlertTitle = noTemplateAlertTitle;
            AnimationCompletedCallback = animationCompletedCallback;
            AnimationCancelledCallback = animationCancelledCallback;
            FailedToRepeatForNoProduction = failedToRepeatForNoProduction;
            ArchivedAdditionalData = archivedAdditionalData;

            DispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            // 4.3 seconds between starting the countdown and the automatic archive.
            DispatcherTimer.Interval = TimeSpan.FromSeconds(4.3);
            //the timer is a little bit longer than the progress bar animation to have time to finish it
            DispatcherTimer.Tick += (sender, args) => CountdownEnd();

        }

        private System.Windows.Threading.DispatcherTimer DispatcherTimer { get; }

        #region Method

        /// <summary>
        /// Finds the card for the model and removes it, reordering the rest.
        /// </summary>
        private void RemoveFormModelFromWorkspace(WorkspaceModel model)
        {
            FormController? formController = WorkspaceManager.Workspace.CurrentSection.GetFormControllerFromModel(model);
            WorkspaceManager.Workspace.CurrentSection.RemoveItemAndReorder(formController);
        }

        /// <summary>
        /// Starts the animated archive. It reloads the document, resets the decision flag,
        /// completes at once if the document is already archived, and cancels if the repeat
        /// template cannot be found. It then swaps in the undo card when undo is on, collapses the
        /// card, and starts the countdown.
        /// </summary>
        public void Do()
        {
            try
            {
                FormModel = Get<FormModel>(FormController.Id);
            }
            catch (NoSqlNotFoundException)
            {
                Alert.ShowBlockingOK(Resources.AccessingDeletedFormTitle, Resources.AccessingDeletedFormMessage);
                AnimationCancelledCallback?.Execute();
                return;
            }

            // The flag is reset for this run, so a decision left on the model by an earlier run
            // does not block it.
            FormController.Model!.ArchiveDecisionTaken = false;
            WorkspaceModel = FormController.Model;

            if (FormModel.IsArchived)
            {
                AnimationCompletedCallback?.Execute();
                return;
            }

            if (!TryGetTemplateModelToRepeat(FormModel, NoTemplateAlertTitle, FailedToRepeatForNoProduction, out var templateModelForRepeat))
            {
                AnimationCancelledCallback?.Execute();
                return;
            }

            TemplateModelForRepeat = templateModelForRepeat;

            if (WithUndo)
            {
                // Tapped handlers are reset before subscribing, so a tap runs only this
                // animation's handler.
                FormController.SwitchToUndoCard();
                //Reconfigure undo tapped action
                UndoCard.ResetTappedAction();
                UndoCard.Tapped += UndoCardTapped;
            }

            ActionQueue queue = new();
            // The card collapses and shrinks to 0.9 scale. The countdown starts only after the
            // scale animation calls next.
            queue.Enqueue(next =>
                     {
                         WpfAnimation.AnimateVisibility(Constants.TransitionAnimationDuration, FormCard.GlobalCardContainer!, Visibility.Collapsed);
                         WpfAnimation.ScaleTo(Constants.TransitionAnimationDuration, FormCard.GlobalCardContainer!, 0.9, next);
                     });
            queue.Enqueue(CountdownStart);

            queue.Run();
        }

        /// <summary>
        /// Undo wins only if the countdown has not already decided. It stops the timer, restores
        /// the card at full scale, resumes the refresh paused in CountdownStart, and runs the
        /// cancelled callback.
        /// </summary>
        private void UndoCardTapped()
        {
            if (WorkspaceModel.ArchiveDecisionTaken)
            {
                return;
            }

            WorkspaceModel.ArchiveDecisionTaken = true;

            DispatcherTimer.Stop();

            ActionQueue queue = new();
            queue.Enqueue(next =>
                     {
                         FormController.SwitchToFormCard();
                         WpfAnimation.AnimateVisibility(Constants.TransitionAnimationDuration, FormCard.GlobalCardContainer!, Visibility.Visible);
                         WpfAnimation.ScaleTo(Constants.TransitionAnimationDuration, FormCard.GlobalCardContainer!, 1, next);
                     });
            queue.Enqueue(() =>
                     {
                         ApplicationProvider.Instance.ResumeRefresh();
                         FormController.UndoCard!.ResetCountdown();
                         AnimationCancelledCallback?.Execute();
            });
            queue.Run();
        }

        /// <summary>
        /// Pauses refresh, then either shows the undo countdown and starts the timer, or archives
        /// at once when undo is off.
        /// </summary>
        private void CountdownStart()
        {
            ActionQueue queue = new();
            queue.Enqueue(ApplicationProvider.Instance.PauseRefresh);

            if (WithUndo)
            {
                queue.Enqueue(UndoCard.ShowTextAndCountdown);
                queue.Enqueue(UndoCard.DoCountdownAnimation);
                queue.Enqueue(() => { DispatcherTimer.Start(); });
            }
            else
            {
                queue.Enqueue(CountdownEnd);
            }

            queue.Run();
        }

        /// <summary>
        /// Timer tick or direct call. If any card is flipped, the call is queued in
        /// BlockedArchiveAnimationQueue and runs again on unflip. If undo already decided, it does
        /// nothing. Otherwise it marks the decision, blocks the id from refresh, archives in the
        /// background and removes the card.
        /// </summary>
        private void CountdownEnd()
        {
            DispatcherTimer.Stop();

            if (WorkspaceManager.FlippedCard != null)
            {
                WorkspaceManager.BlockedArchiveAnimationQueue.Enqueue(CountdownEnd);
                return;
            }

            if (WorkspaceModel.ArchiveDecisionTaken)
            {
                return;
            }

            WorkspaceModel.ArchiveDecisionTaken = true;

            lock (ApplicationProvider.Instance.BlockRefreshFormModelLock)
            {
                // The timestamped block keeps SeekAllChange from adding back or touching this card
                // while the archive save is pending.
                ApplicationProvider.Instance.BlockRefreshFormModels[FormModel.Id] = DateTime.Now;
            }

            ArchiveFormModel(FormModel, TemplateModelForRepeat, Environment.MachineName, WorkspaceManager.User);

            RemoveFormModelFromWorkspace(WorkspaceModel);
        }

        /// <summary>
        /// Archives a linked document at once, with no animation or undo. The same template check
        /// and refresh block are used. The card is found through a fresh WorkspaceModel built from
        /// the document.
        /// </summary>
        public void ArchiveLinkedForm(FormModel formModel)
        {
            if (!TryGetTemplateModelToRepeat(formModel, NoTemplateAlertTitle, FailedToRepeatForNoProduction, out var templateModelForRepeat))
            {
                AnimationCancelledCallback?.Execute();
                return;
            }

            TemplateModelForRepeat = templateModelForRepeat;

            lock (ApplicationProvider.Instance.BlockRefreshFormModelLock)
            {
                ApplicationProvider.Instance.BlockRefreshFormModels[formModel.Id] = DateTime.Now;
            }

            ArchiveFormModel(formModel, TemplateModelForRepeat, Environment.MachineName, WorkspaceManager.User);
            WorkspaceModel workspaceModel = new(FormModelLite.FromFormModel(formModel), formModel);
            RemoveFormModelFromWorkspace(workspaceModel);
        }

        /// <summary>
        /// Saves the archive on a background task. It sets the archived flag and date, raises
        /// FormModelVersion to at least 19 (17 becomes 19, 21 stays 21), and adds an Archive action
        /// detail. It may generate the next repeated form. On success it resumes refresh and runs
        /// the completed callback. On failure before the save it removes the refresh block, resumes
        /// refresh and runs the cancelled callback.
        /// </summary>
        private void ArchiveFormModel(FormModel formModel, TemplateModel? templateModelForRepeat, string deviceName, User user)
        {
            var archiveSaved = false;
            PeakTask.Run(() =>
            {
                formModel.IsArchived = true;
                var archivedDate = DateTimeOffset.Now;
                formModel.ArchivedDate = archivedDate;
                formModel.FormModelVersion = Math.Max(formModel.FormModelVersion, 19);
                formModel.ActionDetails.Add(new ActionDetail
                {
                    UserLinkId = user.LinkId,
                    FullName = user.FullName,
                    DeviceId = Licensing.DeviceId,
                    DeviceName = deviceName,
                    Date = archivedDate,
                    Type = ActionType.Archive,
                    AdditionalData = ArchivedAdditionalData
                });
                // The next form is generated only for a repeating document with a template.
                // Because on-device generation is off, documents with a StartDueDate never
                // generate here.
                if (formModel.Repeat != null && templateModelForRepeat != null && (!formModel.StartDueDate.HasValue || IsOnDeviceTaskGenerationEnabled()))
                {
                    int skippedFormCount = 0;
                    List<DateTimeOffset>? skippedDates = null;
                    FormModel? newFormModel = Repeater.GenerateNextForm(templateModelForRepeat, formModel,
                        WorkspaceManager.Configurations.TimeZoneId.GetTimeZoneInfo(), out skippedFormCount, out skippedDates,
                        scheduleId =>
                        {
                            // Schedule lookup used by the repeater. A failed read shows the
                            // connect-and-retry alert and rethrows, so the failure handler runs.
                            try
                            {
                                return Get<TaskSchedule>(scheduleId);
                            }
                            catch (Exception)
                            {
                                UIThreadHandler.Post(() =>
                                {
                                    Alert.ShowOk(Resources.Error, Resources.ConnectInternetAndTryAgain, true);
                                });
                                throw;
                            }
                        });

                    templateModelForRepeat = null;
                    
                    newFormModel?.ActionDetails.Add(new ActionDetail
                    {
                        UserLinkId = user.LinkId,
                        FullName = user.FullName,
                        DeviceId = Licensing.DeviceId,
                        DeviceName = DeviceHardware.DeviceName,
                        Date = DateTimeOffset.Now,
                        Type = ActionType.Create
                    });

                    // A null next form is only logged as a warning. The archive itself is still
                    // saved below.
                    if (newFormModel != null)
                    {
                        Save(newFormModel);
                    }
                    else
                    {
                        Log($"The repeat fail for the document {formModel.Id} with due date {formModel.DueDate!.Value.ToString("o")} and repeat {formModel.Repeat.GetType().Name}", LogLevel.Warning);
                    }
                    Save(formModel); // Save after next form generation as GenerateNextForm modifies formModel (preventng skipped forms behavior)
                    Log($"Saved and archived the model name :[{formModel.Name}], id :[{formModel.Id}]");

                    if (skippedFormCount > 0)
                    {
                        var firstSkippedDate = skippedDates!.First();
                        var lastSkippedDate = skippedDates!.Last();
                        // One skipped date gets the single-date message. Otherwise the message
                        // gives the count and the range, followed by every date except the last.
                        // The last date is added when ten or fewer were skipped, otherwise an
                        // ellipsis. Example: three skipped dates list all three.
                        if (firstSkippedDate == lastSkippedDate)
                        {
                            UIThreadHandler.Post(() =>
                            {
                                Alert.ShowOk(Resources.ArchiveSkippedDateTitle,
                                    string.Format(Resources.ArchiveSkippedDateMessage,
                                        formModel.Name,
                                        firstSkippedDate.DateTime.ToString(Resources.DateDisplayFormat)), true);
                            });
                        }
                        else
                        {
                            var listedDatesBuilder = new StringBuilder(256);
                            foreach (var skippedDate in skippedDates!.Where(date => date != lastSkippedDate))
                            {
                                listedDatesBuilder.AppendLine(skippedDate.DateTime.ToString(Resources.DateDisplayFormat));
                            }

                            listedDatesBuilder.AppendLine(skippedFormCount <= 10
                                ? lastSkippedDate.DateTime.ToString(Resources.DateDisplayFormat)
                                : "...");

                            UIThreadHandler.Post(() =>
                            {
                                Alert.ShowOk(Resources.ArchiveSkippedDatesTitle,
                                    string.Format(Resources.ArchiveSkippedDatesMessage,
                                        formModel.Name,
                                        skippedFormCount,
                                        firstSkippedDate.DateTime.ToString(Resources.DateDisplayFormat),
                                        lastSkippedDate.DateTime.ToString(Resources.DateDisplayFormat),
                                        listedDatesBuilder), true);
                            });
                        }
                    }
                }
                else
                {
                    Save(formModel);
                    Log($"Saved and archived the model name :[{formModel.Name}], id :[{formModel.Id}]");
                }

                // Marked only after the saves succeed, so a later exception, such as one from the
                // completed callback, is just logged.
                archiveSaved = true;
                ApplicationProvider.Instance.ResumeRefresh();
                AnimationCompletedCallback?.Execute();
            }, exception =>
            {
                Log("An error occured during the archive", exception);
                // After a successful save, the block and callbacks are left as they are.
                if (archiveSaved)
                {
                    return;
                }
                lock (ApplicationProvider.Instance.BlockRefreshFormModelLock)
                {
                    ApplicationProvider.Instance.BlockRefreshFormModels.Remove(formModel.Id);
                }
                ApplicationProvider.Instance.ResumeRefresh();
                AnimationCancelledCallback?.Execute();
            });
        }

        /// <summary>
        /// Finds the template to repeat from. A non-repeating document gets true with null. A null
        /// or custom task template id uses the default task template. A local template is used when
        /// present. A decommissioned one shows an alert and returns true with null, so the archive
        /// goes ahead without repeating. Otherwise the template is read from the remote database,
        /// and a failure there shows an alert and returns false.
        /// </summary>
        private bool TryGetTemplateModelToRepeat(FormModel formModel, string alertTitle, Action? failedToRepeat, out TemplateModel? templateModelForRepeat)
        {
            templateModelForRepeat = null;
            if (formModel.Repeat != null)
            {
                if (formModel.TemplateId == null || formModel.TemplateId == "CustomTaskTemplate")
                {
                    templateModelForRepeat = TaskScheduleFormGenerator.CreateDefaultTaskTemplate();
                }
                else if (Park.Park.TryGet(formModel.TemplateId, out TemplateModel? templateModel))
                {
                    templateModelForRepeat = templateModel;
                }
                else
                {
                    // Deleted-only test: the template id is found only when deleted records are
                    // counted.
                    if (!Park.Park.Exists(formModel.TemplateId, true) && Park.Park.Exists(formModel.TemplateId, false))
                    {
                        UIThreadHandler.Post(() =>
                        {
                            Alert.ShowBlockingOK(Resources.UnableToRepeat, Resources.TemplateIsDecommissioned);
                        });

                        return true;
                    }
                    
                    try
                    {
                        var remoteDb = ParkHelper.Instance.GetRemoteCompanyDatabase(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId, ApplicationProvider.Instance.RefreshableCredentials);
                        var modelTemplateId = remoteDb.Get<TemplateModel>(formModel.TemplateId!);
                        templateModelForRepeat = modelTemplateId;
                    }
                    catch (Exception exception)
                    {
                        Log($"Failed to archive the form model {formModel.Id}, it is not possible to find the template id {formModel.TemplateId}", exception);
                        UIThreadHandler.Post(() =>
                        {
                            // The alert's callback is failedToRepeat, which for the no-production
                            // flow reopens its modal.
                            Alert.ShowOk(alertTitle, Resources.ConnectInternetAndTryAgain, failedToRepeat, true);
                        });

                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Run when the archive is refused, undone or fails before saving.
        /// </summary>
        private Action? AnimationCancelledCallback { get; }
        /// <summary>
        /// Run after the archive is saved, or at once when the document was already archived.
        /// </summary>
        private Action? AnimationCompletedCallback { get; }
        private Action? FailedToRepeatForNoProduction { get; }
        private StandardWorkspaceManager WorkspaceManager { get; }
        private FormController FormController { get; }
        private FormCard FormCard { get; }

        private UndoCard UndoCard { get; }

        /// <summary>
        /// Reloaded from the store by Do, then used by CountdownEnd for the archive and the refresh
        /// block.
        /// </summary>
        private FormModel FormModel { get; set; }

        /// <summary>
        /// The card's model, whose ArchiveDecisionTaken flag decides between undo and archive.
        /// </summary>
        private WorkspaceModel WorkspaceModel { get; set; }

        /// <summary>
        /// Template found by Do or ArchiveLinkedForm, then handed to ArchiveFormModel.
        /// </summary>
        private TemplateModel? TemplateModelForRepeat { get; set; }

        /// <summary>
        /// Text stored as additional data on the Archive action detail.
        /// </summary>
        private string ArchivedAdditionalData { get; set; }

        #endregion

        /// <summary>
        /// Title of the alert shown when the repeat template cannot be fetched.
        /// </summary>
        private string NoTemplateAlertTitle { get; }

        /// <summary>
        /// False skips the undo card and countdown, so CountdownStart archives at once.
        /// </summary>
        private bool WithUndo { get; }
        #endregion
    }
    #endregion
    #endregion
}
