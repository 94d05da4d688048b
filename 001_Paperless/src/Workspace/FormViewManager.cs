/*
 * Manages one open form: loads its FormModel, optionally restores a saved draft, builds a FormView
 * on the UI dispatcher and turns each view event into a DraftChange held by DraftController. Save
 * folds those draft changes into the FormModel's change maps and tags, writes pending attachment
 * and external-link files to local folders and queues them for push, appends action details,
 * stores the model through Park and then discards the draft. The same instance serves the view as
 * its IAttachmentManager and IAutoincrementManager, resolving attachment bytes from the draft
 * folder, memory, local caches or cloud storage. Read-only instances get a view but no draft
 * controller or event subscriptions, so their Save only resets the renderer's initial values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using LibVLCSharp.Shared;
using ParkFramework;
using Peak.Tools;
using Peak.Tools.Attachments;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Reachable;
using Peak.Tools.Serialization;
using Obberio.Draft;
using Obberio.Models;
using static Obberio.Models.Data;
using Obberio.Models.Document;
using Obberio.Notification;
using Obberio.Properties;
using Obberio.Rendering;
using Obberio.Rendering.ModelLinkers;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Editors;
using UIUtilities.Editors.Models;
using UIUtilities.ModalManagement;
using UIUtilities.ModelLinkers;

namespace Obberio.Workspace
{
    public partial class FormViewManager : IAttachmentManager, IAutoincrementManager, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Opens a form without a draft to restore; delegates with no controller, no parent form id
        /// and no forced action-detail saving, so a fresh draft is prepared after the view is
        /// built.
        /// </summary>
        public FormViewManager(FormModelLite formModelLite, FormModel formModel, bool canAddLink, bool canSeeLinkedDocument, bool readOnly, bool validateRequirementOnOpen, bool canDiscard)
            : this(formModelLite, formModel, null, canAddLink, canSeeLinkedDocument, readOnly, validateRequirementOnOpen, canDiscard, null, false)
        {
        }

        /// <summary>
        /// Opens a form and, when draftController is not null, restores that draft into the model
        /// before the view is built.
        /// </summary>
        public FormViewManager(FormModelLite formModelLite, FormModel formModel, DraftController draftController, bool canAddLink, bool canSeeLinkedDocument, bool readOnly, bool validateRequirementOnOpen, bool canDiscard)
            : this(formModelLite, formModel, draftController, canAddLink, canSeeLinkedDocument, readOnly, validateRequirementOnOpen, canDiscard, null, false)
        {
        }

        /// <summary>
        /// Order matters: RestoreDraft runs before CreateView so the view is built from the merged
        /// model, and InitializeDraft runs after it because it subscribes to the view's events.
        /// </summary>
        public FormViewManager(FormModelLite formModelLite, FormModel formModel, DraftController draftController, bool canAddLink, bool canSeeLinkedDocument, bool readOnly, bool validateRequirementOnOpen, bool canDiscard, string parentFormModelId, bool forceSaveActionsDetails)
        {
            // Both maps are keyed by attachment id; they hold files known to the draft that Save
            // still has to write to the local folders.
            NotWrittenAttachments = new Dictionary<string, AttachmentInfo>();
            NotWrittenExternalLinks = new Dictionary<string, AttachmentInfo>();
            FormModelLite = formModelLite;
            ReadOnly = readOnly;
            CanDiscard = canDiscard;
            ParentFormModelId = parentFormModelId;
            // A null formModel is replaced by a local Park lookup using the lite model's id.
            FormModel = formModel ?? Park.Get<FormModel>(FormModelLite.Id);
            // Moves the erased rows from the obsolete property into ErasedRowsToDiscard and
            // empties the obsolete one; UpdateChangesAndTagChanges also nulls it again before each
            // save.
            FormModel.ErasedRowsToDiscard = FormModel.ErasedRowsObsolete;
            FormModel.ErasedRowsObsolete = null;
            // Snapshot compared by FormDateHasChanged; it is taken before any draft is applied, so
            // a restored date change still counts as a change.
            OriginalFormDateTime = FormModel.FormDate;

            // Read-only forms stop here: DraftController stays null, no view events are handled
            // and AddActionDetail records nothing.
            if (ReadOnly)
            {
                CreateView();
                return;
            }

            RestoreDraft();
            CreateView();
            InitializeDraft();

            void RestoreDraft()
            {
                // Restoring happens only when a controller is supplied; otherwise the model is
                // shown as loaded.
                if (draftController != null)
                {
                    DraftController = draftController;
                    // Fills both pending maps from the draft; DraftExternalLinks keeps its own
                    // copy because Save clears NotWrittenExternalLinks.
                    DraftController.LoadAttachments(NotWrittenAttachments, NotWrittenExternalLinks);
                    DraftExternalLinks = NotWrittenExternalLinks.ToDictionary(entry => entry.Key, entry => entry.Value);

                    // The draft was recorded against one import of the model; if the local model
                    // was imported again since, its changes cannot be replayed onto it.
                    if (FormModel.LastImportedDate != DraftController.Draft.LastImportedDate)
                    {
                        throw new InvalidOperationException("A draft can't be restored if the LastImporteDate of the local FormModel is not the same in the draft");
                    }

                    // Draft changes are applied to a deep copy so ConflictManager can compare the
                    // stored model with the draft-applied one and pick the result.
                    var formModelWithDraftChanges = PeakSerializer.Copy<FormModel>(FormModel);
                    DraftController.ApplyDraftChanges(formModelWithDraftChanges);
                    FormModel = ConflictManager.ResolveFormModelConflict(FormModel, formModelWithDraftChanges);
                    // The recovery date is recorded first so the immediate Save appends it to
                    // FormModel.DraftRecoveryDates; that Save also discards the restored draft,
                    // and InitializeDraft then prepares a new one.
                    DraftController.AddDraftRecoveryDate();
                    Save();
                    // From here the property passes false to later PrepareDraftInfo,
                    // ReinitializeDraft and UpdateDraftInfo calls; InitializeDraft itself still
                    // uses the constructor argument.
                    CanDiscard = false;
                }
            }

            void CreateView()
            {
                // The view is created on the UI dispatcher at Background priority and receives
                // this instance twice, as attachment manager and as autoincrement manager.
                UIThreadHandler.Post(() =>
                {
                    View = new FormView(FormModel, ApplicationProvider.Instance.CurrentWorkspaceManager.User, ParkEqualizedListProvider.Instance, ParkHelper.Instance.GetTagSuggestions, this, this, canAddLink, canSeeLinkedDocument, readOnly, validateRequirementOnOpen, true, ApplicationProvider.Instance.CurrentWorkspaceManager.DeviceIsAtCompanyTimeZone, false);
                }, DispatcherPriority.Background);
            }

            void InitializeDraft()
            {
                // Starts a fresh draft for the current model; after a restore this runs on the
                // model that Save has just stored.
                DraftController = DraftController.PrepareDraftInfo(FormModel, parentFormModelId, canDiscard);
                // Rows erased by the table filler are collected here apart from the draft's own
                // erased rows; SaveErasedRows stores and replaces this object.
                TableFillerErasedRows = new FormModelErasedRows();

                // Each handler below maps a view event to a draft change or a prompt; none of them
                // run for read-only forms.
                View.LinkerValueChanged += AddChange;
                View.LinkerValueChangedCancelled += RemoveChange;
                View.LinkerValueChangedCrashed += ShowErrorModalWhenValueChangedCrashed;
                View.LinkerInvalidImageName += ShowErrorModalWhenInvalidImageName;
                View.RowGroupAdded += RowGroupAdded;
                View.RowGroupRemoved += RowGroupRemoved;
                View.RowAdded += RowAdded;
                View.RowRemoved += RowRemoved;
                View.TableFilled += TableFilled;
                View.SaveErasedRows += SaveErasedRows;
                View.FormDateChanged += FormDateChanged;
                View.HandleRendererErrors += HandleRendererErrors;
                View.RequestPermissionToUnlockSignature += HandleRequestPermissionToUnlockSignature;
                View.RequestPermissionToClearTable += HandleRequestPermissionToClearTable;
                View.UserSignatureChanged += HandleUserSignatureChanged;
                View.TagAdded += TagAdded;
                View.TagRemoved += TagRemoved;
                // Assigned, not subscribed: the view calls it to ask whether a table holds cell
                // edits newer than its last fill.
                View.HasDraftChangesInTable = HasDraftChangesInTable;
                View.FormModelVersionUpgraded += FormModelVersionUpgraded;
                // Cancelling before saving keeps at most one pending AI-discussion change per
                // target, holding the latest serialized discussions.
                View.LinkerAiDiscussionsChanged += linker =>
                {
                    DraftController.CancelDraftChange(linker.GetTarget(), ChangeType.AiDiscussionsChanged);
                    DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.AiDiscussionsChanged, linker.GetTarget(), Park.Serialize(((IModelLinker)linker).AiDiscussions)));
                };
                View.HandleVisualElementWasShownOrHidden += HandleVisualElementWasShownOrHidden;

                // When forced, Save stores action details even if no value changed.
                ShouldSaveNextActionsDetails = forceSaveActionsDetails;

                // A form created from a parent records a Create action whose additional data is
                // the parent id serialized as an object property.
                if (ParentFormModelId != null)
                {
                    var additionalData = PeakSerializer.Serialize(new { ParentFormModelId });
                    AddActionDetail(ActionType.Create, additionalData);

                    // A model with no action details yet is treated as new, so saving of the
                    // Create action is forced even if the user edits nothing.
                    if (FormModel.ActionDetails.Count == 0)
                    {
                        ShouldSaveNextActionsDetails = true;
                    }
                }
                else
                {
                    // Forms opened on their own record an Open action instead.
                    AddActionDetail(ActionType.Open);
                }
            }
        }

        /// <summary>
        /// Recovery path: loads a RecoveryDraft from the remote company database, replays its
        /// changes, saves the merged model remotely and moves recovered .jpeg attachments into the
        /// form attachments folder in cloud storage.
        /// </summary>
        public FormViewManager(FormModelLite formModelLite, bool canAddLink, bool canSeeLinkedDocument, bool readOnly, bool validateRequirementOnOpen, bool canDiscard)
        {
            string recoveryDraftId = "";

            // The recovery cannot proceed without a draft id; the check runs before any database
            // or storage is touched.
            if (recoveryDraftId.IsNullOrEmpty())
            {
                throw new Exception("You need to fill the recoveryDraftId to continue the operation");
            }

            IRemoteParkDB remoteDatabase = ParkHelper.Instance.GetRemoteCompanyDatabase(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId, ApplicationProvider.Instance.RefreshableCredentials);
            // new Guid throws a FormatException when the id is not in a Guid format.
            RecoveryDraft recoveryDraft = ((IParkDB)remoteDatabase).Get<RecoveryDraft>(new Guid(recoveryDraftId));

            NotWrittenAttachments = new Dictionary<string, AttachmentInfo>();
            FormModelLite = formModelLite;
            ReadOnly = readOnly;
            CanDiscard = canDiscard;
            FormModel = recoveryDraft.FormModel;
            OriginalFormDateTime = FormModel.FormDate;
            // The controller is built from the stored draft info and changes rather than from the
            // local draft store.
            DraftController = DraftController.CreateController(recoveryDraft.DraftInfo, recoveryDraft.DraftChanges);

            // Same import-date rule as RestoreDraft: changes recorded against another import of
            // the model are refused.
            if (FormModel.LastImportedDate != DraftController.Draft.LastImportedDate)
            {
                throw new InvalidOperationException("A draft can't be restored if the LastImporteDate of the RecoveryDraft.FormModel is not the same in the RecoveryDraft.Draft. You have to do it manually.");
            }

            var formModelWithDraftChanges = PeakSerializer.Copy<FormModel>(FormModel);

            // The failure is written to the console and rethrown unchanged, so the constructor
            // still fails.
            try
            {
                DraftController.ApplyDraftChanges(formModelWithDraftChanges);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }

            FormModel = ConflictManager.ResolveFormModelConflict(FormModel, formModelWithDraftChanges);
            DraftController.AddDraftRecoveryDate();

            // The view is built from the merged model, which is also what the remote save below
            // stores.
            UIThreadHandler.Post(() =>
            {
                View = new FormView(FormModel, ApplicationProvider.Instance.CurrentWorkspaceManager.User, ParkEqualizedListProvider.Instance, ParkHelper.Instance.GetTagSuggestions, this, this, canAddLink, canSeeLinkedDocument, readOnly, validateRequirementOnOpen, true, ApplicationProvider.Instance.CurrentWorkspaceManager.DeviceIsAtCompanyTimeZone, false);
            }, DispatcherPriority.Background);

            // Stored in the remote company database, not the local Park store that Save uses.
            var savedFormModel = ((IParkDB)remoteDatabase).Save<FormModel>(FormModel);
            Console.WriteLine("The recoveryDraft: " + recoveryDraftId + " has created a new formModel : " + savedFormModel.Id);

            using (ICloudFileStorage cloudFileStorage = ParkHelper.Instance.GetStorage("azure", ApplicationProvider.Instance.RefreshableCredentials, ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId, ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId))
            {
                foreach (var draftChange in recoveryDraft.DraftChanges)
                {
                    // Only changes whose serialized value ends in ".jpeg" are treated as
                    // attachment references.
                    if (draftChange.SerializedValue != null && draftChange.SerializedValue.EndsWith(".jpeg"))
                    {
                        // Each recovered image is copied from its recovery name to its normal name
                        // in the same company folder, then the recovery copy is deleted; a missing
                        // file is reported and the loop goes on.
                        var recoveryAttachmentPath = CloudPath.Combine(PeakConstants.CloudFileStorage.GetFormAttachmentsFolderPath(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId), DraftController.GetRecoveryAttachmentName(recoveryDraftId, draftChange.SerializedValue));

                        if (cloudFileStorage.FileExists(recoveryAttachmentPath, CancellationToken.None))
                        {
                            var attachmentPath = CloudPath.Combine(PeakConstants.CloudFileStorage.GetFormAttachmentsFolderPath(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId), draftChange.SerializedValue ?? "");
                            cloudFileStorage.Copy(recoveryAttachmentPath, attachmentPath, CancellationToken.None);
                            cloudFileStorage.Delete(recoveryAttachmentPath, CancellationToken.None);
                            Console.WriteLine("The attachment : " + draftChange.SerializedValue + " is recovered");
                        }
                        else
                        {
                            Console.WriteLine("Warning ! The attachment : " + draftChange.SerializedValue + " is not found at path :" + recoveryAttachmentPath);
                        }
                    }
                }
            }

            // Confirming the final alert raises an exception from its callback, so the run ends
            // after recovery.
            UIThreadHandler.Post(() =>
            {
                Alert.ShowOk("The recovery is finish", "The app will crash", () => throw new Exception("The app has crash because the recovery is completed"), true);
            }, DispatcherPriority.Background);
        }

        #endregion

        #region Properties

        public FormModelLite FormModelLite { get; private set; }

        public FormModel FormModel { get; private set; }

        public FormView View { get; private set; }

        public bool CanDiscard { get; set; }

        public bool LinkHasChanged { get; set; }

        /// <summary>
        /// Compares against the date captured at construction; changing the date and then setting
        /// it back makes this false again.
        /// </summary>
        public bool FormDateHasChanged => OriginalFormDateTime != FormModel.FormDate;

        /// <summary>
        /// Set from forceSaveActionsDetails or for a new child form; lets Save store action details
        /// when there are no value changes.
        /// </summary>
        public bool ShouldSaveNextActionsDetails { get; set; }

        /// <summary>
        /// Set around the posting of a permission modal's positive callback;
        /// ShowErrorModalWhenValueChangedCrashed passes its negation to Alert.ShowOk.
        /// </summary>
        public bool IsGivingPermission { get; private set; }

        private bool FormOpenedActionIsAlreadySaved { get; set; }

        private DateTimeOffset OriginalFormDateTime { get; set; }

        /// <summary>
        /// Recomputed on each access from the current workspace's company id.
        /// </summary>
        private string FormAttachmentsFolder => FolderConstants.GetFormAttachmentsFor(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId);

        private string FormExternalLinkFolder => FolderConstants.GetExternalLinksFor(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId);

        private string ParentFormModelId { get; set; }

        private bool ReadOnly { get; set; }

        private DraftController DraftController { get; set; }

        /// <summary>
        /// Pending form attachments; a null Data means the bytes already sit in the draft
        /// attachment folder and Save moves that file instead of writing bytes.
        /// </summary>
        private Dictionary<string, AttachmentInfo> NotWrittenAttachments { get; set; }

        /// <summary>
        /// Keys carry the file name after their last '&amp;', which Save uses to build the cloud
        /// path.
        /// </summary>
        public Dictionary<string, AttachmentInfo> NotWrittenExternalLinks { get; private set; }

        /// <summary>
        /// Copy of the external links loaded from a restored draft; it is not cleared by Save.
        /// </summary>
        public Dictionary<string, AttachmentInfo> DraftExternalLinks { get; private set; }

        /// <summary>
        /// Filled by RowRemoved for table-filler erasures and swapped for an empty instance after
        /// each table-filler SaveErasedRows call.
        /// </summary>
        public FormModelErasedRows TableFillerErasedRows { get; set; }

        #endregion

        #region Methods: Save

        /// <summary>
        /// Persists the draft into the model and local store, then discards the draft and resets
        /// the renderer's initial values on every non-read-only path, even when nothing was stored.
        /// </summary>
        public void Save()
        {
            // Read-only forms store nothing; resetting initial values keeps the renderer from
            // still reporting edits.
            if (ReadOnly)
            {
                View.Renderer.ResetAllInitialValues();
                return;
            }

            // A full save runs when HasChanges is true or the draft holds erased rows, since
            // erased rows alone are not draft changes.
            if (HasChanges() || DraftController.Draft.FormModelErasedRows.ErasedRows.Count > 0)
            {
                ApplicationProvider.FileCustomTrackerOutput.Print("False in Save");
                // User interaction stays disabled during the save and is re-enabled in finally
                // even if a step throws.
                UIThreadHandler.InteractionEnabled = false;

                try
                {
                    // Must run before AddActionsDetailsAndSave so the change dates and tags are in
                    // the model when Park.Save stores it.
                    UpdateChangesAndTagChanges();

                    var writtenAttachments = new List<string>();

                    // Keys that differ only by target suffix share one file name; the first writes
                    // or moves the file and later ones are skipped. The name is still appended
                    // every time, so the push list can repeat a file name.
                    foreach (var attachment in NotWrittenAttachments)
                    {
                        var fileName = AttachmentValueHelper.RemoveTargetSuffix(attachment.Key);

                        // Without bytes in memory the file is moved out of the draft folder, so
                        // after this the draft copy no longer exists.
                        if (attachment.Value.Data == null)
                        {
                            if (!writtenAttachments.Contains(fileName))
                            {
                                var draftAttachmentPath = GetDraftAttachmentPath(attachment.Key);
                                var destinationPath = Path.Combine(FormAttachmentsFolder, fileName);
                                File.Move(draftAttachmentPath, destinationPath);
                            }
                        }
                        else if (!writtenAttachments.Contains(fileName))
                        {
                            FileHelper.WriteAllBytes(Path.Combine(FormAttachmentsFolder, fileName), attachment.Value.Data);
                        }

                        writtenAttachments.Add(fileName);
                    }

                    DatabaseInformations.AddFormAttachmentsToPush(writtenAttachments);
                    // Cleared only after every file is written; a failure above leaves the map
                    // intact for a later save.
                    NotWrittenAttachments.Clear();

                    var writtenExternalLinks = new List<string>();

                    foreach (var externalLink in NotWrittenExternalLinks)
                    {
                        // The file name is the text after the last '&'; "x&report.pdf" gives
                        // "report.pdf", and a key with no '&' gives -1 + 1 = 0, so the whole key
                        // is used.
                        var fileName = externalLink.Key.Substring(externalLink.Key.LastIndexOf('&') + 1);
                        var cloudPath = PeakConstants.CloudFileStorage.GetClientPdfFilePath(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId, fileName);
                        writtenExternalLinks.Add(cloudPath);
                        // The bytes go to the local path derived from the cloud path, and the
                        // cloud path is queued for push.
                        FileHelper.WriteAllBytes(FolderConstants.GetExternalLinkLocalFilePath(cloudPath), externalLink.Value.Data);
                    }

                    DatabaseInformations.AddExternalLinksToPush(writtenExternalLinks);
                    NotWrittenExternalLinks.Clear();

                    // Records this save's time for the form id in the shared map, under the lock
                    // that guards it.
                    lock (ApplicationProvider.Instance.BlockRefreshFormModelLock)
                    {
                        ApplicationProvider.Instance.BlockRefreshFormModels[FormModel.Id] = DateTime.Now;
                    }

                    FormModel.CleanNotUsedSignatureHash();

                    // Recovery dates require model version 16 or later, so older models are raised
                    // to exactly 16 before the dates are appended.
                    if (DraftController.Draft.DraftRecoveryDates.Count != 0)
                    {
                        if (FormModel.FormModelVersion < 16)
                        {
                            FormModel.FormModelVersion = 16;
                        }

                        FormModel.DraftRecoveryDates.AddRange(DraftController.Draft.DraftRecoveryDates);
                    }

                    // Transfers action details and stores the model; tags are pushed after this so
                    // the model is already saved.
                    AddActionsDetailsAndSave();

                    // Only AddedTag changes are sent to the tag database; removed tags are not
                    // reported there.
                    var addedTags = DraftController.Draft.DraftChanges
                        .Where(x => x.ChangeType == ChangeType.AddedTag)
                        .Select(y => y.SerializedValue)
                        .ToList();

                    if (addedTags.Count > 0)
                    {
                        ParkHelper.Instance.AddTagsInDatabase(addedTags);
                    }

                    LinkHasChanged = false;
                }
                finally
                {
                    UIThreadHandler.ForceUserInteractionEnabled();
                }
            }
            else if (ShouldSaveNextActionsDetails)
            {
                AddActionsDetailsAndSave();
            }

            // Runs whether or not anything was stored, so a draft without changes is removed as
            // well.
            DiscardDraft();
            View?.Renderer.ResetAllInitialValues();
        }

        /// <summary>
        /// Moves the draft's action details into the model and stores it; version is raised to at
        /// least 19, so 12 becomes 19 and 25 stays 25.
        /// </summary>
        private void AddActionsDetailsAndSave()
        {
            DraftController.TransferActionDetailsTo(FormModel);
            FormModel.FormModelVersion = Math.Max(19, FormModel.FormModelVersion);

            // Pending erased rows add a FormRowRemoved action and are stored before the model, so
            // that action is part of the stored model.
            if (DraftController.Draft.FormModelErasedRows.ErasedRows.Count > 0)
            {
                SaveErasedRows(null);
            }

            Park.Save<FormModel>(FormModel);
        }

        /// <summary>
        /// Replays each draft change into the model's change-date maps, tag lists and version;
        /// later changes for the same target overwrite earlier dates because the list is walked in
        /// order.
        /// </summary>
        private void UpdateChangesAndTagChanges()
        {
            foreach (var change in DraftController.Draft.DraftChanges)
            {
                switch (change.ChangeType)
                {
                    case ChangeType.ValueChanged:
                    case ChangeType.AddedRow:
                    case ChangeType.UserSignatureChanged:
                    case ChangeType.AiDiscussionsChanged:
                        FormModel.Changes[change.Target] = change.Date;
                        break;

                    // Only table-level targets record a fill date; a TableFilled change on a cell
                    // target matches no case and is skipped.
                    case ChangeType.TableFilled when change.Target.IsTable:
                        FormModel.TableFilledChanges[change.Target.TableId] = change.Date;
                        break;

                    // The row's own date is recorded, then every cell entry inside that row is
                    // dropped; ToArray takes the keys first so the dictionary is not changed while
                    // being enumerated.
                    case ChangeType.RemovedRow:
                        FormModel.Changes[change.Target] = change.Date;
                        FormModel.Changes.Keys
                            .Where(t => change.Target.ContainsCell(t))
                            .ToArray()
                            .ForEach(t => FormModel.Changes.Remove(t));
                        break;

                    case ChangeType.AddedTag:
                        var addedTag = change.SerializedValue;

                        // Tags are put at the front of both lists, and only the model's tag change
                        // date is stamped, and only when the model list actually gained the tag.
                        if (!FormModelLite.Tags.Contains(addedTag))
                        {
                            FormModelLite.Tags.Insert(0, addedTag);
                        }

                        if (!FormModel.Tags.Contains(addedTag))
                        {
                            FormModel.Tags.Insert(0, addedTag);
                            FormModel.TagsChanges[addedTag] = change.Date;
                        }
                        break;

                    case ChangeType.RemovedTag:
                        var removedTag = change.SerializedValue;

                        if (FormModelLite.Tags.Contains(removedTag))
                        {
                            FormModelLite.Tags.Remove(removedTag);
                        }

                        // The change date is stamped only when the tag was actually present in the
                        // model.
                        if (FormModel.Tags.Contains(removedTag))
                        {
                            FormModel.Tags.Remove(removedTag);
                            FormModel.TagsChanges[removedTag] = change.Date;
                        }
                        break;

                    case ChangeType.FormDateChanged:
                        FormModel.FormDateLastChanged = change.Date;
                        break;

                    case ChangeType.CopyExternalLinkChanged:
                        FormModel.AddOrUpdateFormLinkChange(change.SerializedValue, change.Date);
                        // External link changes need version 41 or later; a higher version is
                        // kept.
                        FormModel.FormModelVersion = Math.Max(FormModel.FormModelVersion, 41);
                        break;

                    case ChangeType.FormModelVersionUpgraded:
                        // Upgrade changes raise the version to at least 46; the serialized value
                        // saved with the change is not read here.
                        FormModel.FormModelVersion = Math.Max(FormModel.FormModelVersion, 46);
                        break;

                    case ChangeType.VisualElementWasShownOrHidden:
                        FormModel.AddVisualElementChange(change.Target, change.Date);
                        break;
                }
            }

            FormModel.ErasedRowsObsolete = null;
        }

        /// <summary>
        /// Adds a FormRowRemoved action and stores one erased-row set: the table filler's set when
        /// a trigger value is given, otherwise the draft's set. Version is raised to at least 50.
        /// </summary>
        private void SaveErasedRows(string triggerFromTableFiller = null)
        {
            var additionalData = new Dictionary<string, string>();
            var isFromTableFiller = triggerFromTableFiller != null;

            if (isFromTableFiller)
            {
                // The trigger value and the erased set's id are serialized into the action's
                // additional data so the action can be linked to the stored rows.
                additionalData.TryAdd("Value", triggerFromTableFiller);
                additionalData.TryAdd("ErasedRowInfoId", TableFillerErasedRows.Id);
            }
            else
            {
                additionalData.TryAdd("ErasedRowInfoId", DraftController.Draft.FormModelErasedRows.Id);
            }

            var user = ApplicationProvider.Instance.CurrentWorkspaceManager.User;
            var actionDetail = new ActionDetail
            {
                UserLinkId = user.LinkId,
                FullName = user.FullName,
                DeviceId = Licensing.DeviceId,
                DeviceName = DeviceHardware.DeviceName,
                Date = DateTimeOffset.Now,
                Type = ActionType.FormRowRemoved,
                AdditionalData = PeakSerializer.Serialize(additionalData)
            };

            FormModel.ActionDetails.Add(actionDetail);
            FormModel.FormModelVersion = Math.Max(FormModel.FormModelVersion, 50);

            // In table-filler mode the action is also recorded in the draft, and the set is
            // replaced with an empty one so the next fill starts a new record.
            if (isFromTableFiller)
            {
                Park.Save<FormModelErasedRows>(TableFillerErasedRows);
                DraftController.AddActionDetail(actionDetail);
                TableFillerErasedRows = new FormModelErasedRows();
                return;
            }

            Park.Save<FormModelErasedRows>(DraftController.Draft.FormModelErasedRows);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a form not yet in the local store counts as changed
        /// unless it is read-only, which makes a new form save even without edits.
        /// </summary>
        public bool HasChanges()
        {
            return LinkHasChanged || HasValueChanges() || !Park.Exists(FormModel.Id, false) && !ReadOnly;
        }

        private bool HasValueChanges()
        {
            // Draft attachments count as value changes even when no field change exists.
            return DraftController.Draft.DraftChanges.Any() || DraftController.Draft.DraftAttachments.Any();
        }

        #endregion

        #region Methods: Permissions

        /// <summary>
        /// Local files get a plain removal confirmation; other links need a password and the
        /// CanUnlinkDocuments permission, and the authorizing user is logged as an
        /// UnlockCopyExternalLinkRemoval action.
        /// </summary>
        public void HandleRequestPermissionToRemoveCopyExternalLink(bool isLocalFile, Action<string> positiveCallback)
        {
            string title, message;

            if (isLocalFile)
            {
                title = Resources.RemoveDocument;
                message = Resources.RemoveDocumentConfirmation;
            }
            else
            {
                title = Resources.ApprovalRequired;
                message = string.Format(Resources.NecessaryPermissionRequired, Resources.Permission_CanUnlinkDocuments);
            }

            var alertSettings = new AlertSettings(title, message, Fa.Solid.Trashcan)
            {
                LeftButtonText = Resources.Cancel,
                HideModalAfterRightButtonClick = true,
                HideModalAfterLeftButtonClick = true,
                RightButtonText = Resources.Remove,
                RightButtonIcon = Fa.Regular.Trashcan
            };

            AlertController controller;

            if (isLocalFile)
            {
                controller = new AlertController(alertSettings);
            }
            else
            {
                // The action uses the user handed back by the controller, so the entry names
                // whoever authorized the removal.
                controller = new ConfirmationWithPasswordAndUserPermissionsController(alertSettings, (user, _) =>
                {
                    FormModel.ActionDetails.Add(new ActionDetail
                    {
                        UserLinkId = user.LinkId,
                        FullName = user.FullName,
                        DeviceId = Licensing.DeviceId,
                        DeviceName = DeviceHardware.DeviceName,
                        Date = DateTimeOffset.Now,
                        Type = ActionType.UnlockCopyExternalLinkRemoval
                    });
                }, false, UserPermissions.CanUnlinkDocuments);
            }

            ShowPermissionModal(controller, positiveCallback, null);
        }

        private void HandleRendererErrors(string errorMesssage)
        {
            Alert.ShowOk(Resources.Error, errorMesssage, true);
        }

        /// <summary>
        /// Picks one of three prompts: owners who may edit get a password check that keeps the
        /// modal open; a filled, saved signature gets a removal approval; any other case gets an
        /// admin approval. The last two log an UnlockSignatureRemoval action carrying the editor
        /// caption.
        /// </summary>
        private void HandleRequestPermissionToUnlockSignature(bool isUserSignatureOwnerAndCanEdit, bool isFilledAndSavedUserSignature, Action<string> positiveCallback, Action negativeCallback, string editorCaption)
        {
            ConfirmationWithPasswordController controller = null;

            if (isUserSignatureOwnerAndCanEdit)
            {
                controller = new ConfirmationWithPasswordController(new AlertSettings(Resources.EditUserSignature, string.Format(Resources.EditOwnUserSignature, ApplicationProvider.Instance.CurrentWorkspaceManager.User.FullName), Fa.Solid.Pencil)
                {
                    LeftButtonText = Resources.Cancel,
                    HideModalAfterRightButtonClick = false,
                    HideModalAfterLeftButtonClick = false,
                    RightButtonText = Resources.Edit,
                    RightButtonIcon = Fa.Solid.Squarepen
                }, null);
            }
            else
            {
                AlertSettings alertSettings;

                if (isFilledAndSavedUserSignature)
                {
                    alertSettings = new AlertSettings(Resources.ApprovalRequired, string.Format(Resources.NecessaryPermissionRequired, Resources.Permission_CanUnlockUserSignature), Fa.Solid.Trashcan)
                    {
                        LeftButtonText = Resources.Cancel,
                        HideModalAfterRightButtonClick = true,
                        HideModalAfterLeftButtonClick = false,
                        RightButtonText = Resources.Remove,
                        RightButtonIcon = Fa.Regular.Trashcan
                    };
                }
                else
                {
                    alertSettings = new AlertSettings(Resources.AdminApprovalRequired, Resources.SignatureChange, Fa.Solid.Lock)
                    {
                        LeftButtonText = Resources.Cancel,
                        HideModalAfterRightButtonClick = false,
                        HideModalAfterLeftButtonClick = false
                    };
                }

                controller = new ConfirmationWithPasswordAndUserPermissionsController(alertSettings, (user, _) =>
                {
                    FormModel.ActionDetails.Add(new ActionDetail
                    {
                        UserLinkId = user.LinkId,
                        FullName = user.FullName,
                        DeviceId = Licensing.DeviceId,
                        DeviceName = DeviceHardware.DeviceName,
                        Date = DateTimeOffset.Now,
                        Type = ActionType.UnlockSignatureRemoval,
                        AdditionalData = editorCaption
                    });
                }, false, UserPermissions.CanUnlockUserSignature);
            }

            ShowPermissionModal(controller, positiveCallback, negativeCallback);
        }

        private void HandleRequestPermissionToClearTable(Action<string> positiveCallback, Action negativeCallback)
        {
            // The warning and the permission line are joined with a space into one message; this
            // controller requires a reason.
            var alertSettings = new AlertSettings(Resources.ApprovalRequired, Resources.TableClearWarning + " " + string.Format(Resources.NecessaryPermissionRequired, Resources.Permission_CanClearTableWithTableFiller), Fa.Solid.Lock)
            {
                LeftButtonText = Resources.Cancel,
                HideModalAfterRightButtonClick = true,
                HideModalAfterLeftButtonClick = true
            };

            // The reason typed by the approver is serialized into the AuthorizeClearTable action's
            // additional data.
            var controller = new ConfirmationWithPasswordAndUserPermissionsController(alertSettings, (user, reason) =>
            {
                FormModel.ActionDetails.Add(new ActionDetail
                {
                    UserLinkId = user.LinkId,
                    FullName = user.FullName,
                    DeviceId = Licensing.DeviceId,
                    DeviceName = DeviceHardware.DeviceName,
                    Date = DateTimeOffset.Now,
                    Type = ActionType.AuthorizeClearTable,
                    AdditionalData = Park.Serialize(reason)
                });
            }, true, UserPermissions.CanClearTableWithTableFiller);

            // Once the modal has shown, focus moves to the reason field.
            ShowPermissionModal(controller, positiveCallback, negativeCallback, () => controller.FocusOnReasonField());
        }

        private void ShowPermissionModal(AlertController controller, Action<string> positiveCallback, Action negativeCallback)
        {
            ShowPermissionModal(controller, positiveCallback, negativeCallback, null);
        }

        /// <summary>
        /// Wires the controller's buttons, shows it in a modal and disposes both when the modal
        /// hides; tapping outside hides it and runs negativeCallback.
        /// </summary>
        private void ShowPermissionModal(AlertController controller, Action<string> positiveCallback, Action negativeCallback, Action finishedShowing)
        {
            controller.RightButtonTapped += () =>
            {
                IsGivingPermission = true;

                // The positive callback runs later on the UI dispatcher at Background priority;
                // controllers that collect a reason pass it, others pass null.
                UIThreadHandler.Post(() =>
                {
                    if (controller is ConfirmationWithPasswordAndUserPermissionsController permissionsController && permissionsController.WithReason)
                    {
                        positiveCallback.Execute(permissionsController.Reason);
                        return;
                    }

                    positiveCallback.Execute(null);
                }, DispatcherPriority.Background);

                IsGivingPermission = false;
            };
            controller.LeftButtonTapped += () => OnPermissionModalLeftButtonTapped(negativeCallback);

            var modal = new Modal(controller);
            modal.ModalTitle = controller.AlertSettings.Title;
            modal.FinishedShowing += () =>
            {
                // Clears the current first responder before the optional finishedShowing action
                // runs.
                FirstResponder.Current = null;
                finishedShowing.Execute();
            };
            modal.FinishedHiding += () =>
            {
                controller.SafeDispose();
                modal.SafeDispose();
            };
            modal.OnDarkForegroundTapped += () => ModalContainer.Instance.HideModal(negativeCallback);

            ModalContainer.Instance.ShowModal(modal);
        }

        /// <summary>
        /// Stores the user in its own local database, raising its model version to at least 11 and
        /// stamping this device as the one that changed the signature.
        /// </summary>
        private void HandleUserSignatureChanged(User userToSave)
        {
            ILocalParkDB localDatabase = ParkHelper.Instance.GetLocalCompanyDatabase(userToSave.DatabaseId);
            userToSave.UserModelVersion = Math.Max(userToSave.UserModelVersion, 11);
            userToSave.SignatureChangedByDeviceId = Licensing.DeviceId;
            userToSave.SignatureChangedByDeviceName = DeviceHardware.DeviceName;
            ((IParkDB)localDatabase).Save<User>(userToSave);
        }

        #endregion

        #region Methods: Draft

        /// <summary>
        /// Removes the current draft and its stored changes; Save calls this after storing.
        /// </summary>
        public void DiscardDraft()
        {
            DraftController.DiscardDraft(DraftController.Draft, DraftController.DraftChangesDatabase);
        }

        /// <summary>
        /// Replaces the controller with a freshly prepared one for the current model, parent id and
        /// CanDiscard value.
        /// </summary>
        public void ReinitializeDraft()
        {
            DraftController = DraftController.PrepareDraftInfo(FormModel, ParentFormModelId, CanDiscard);
        }

        public string GetDraftAttachmentPath(string attachementId)
        {
            return DraftController.GetDraftAttachmentPath(attachementId);
        }

        public void AddActionDetail(ActionType type)
        {
            AddActionDetail(type, null);
        }

        public void AddActionDetail(ActionType type, string additionalData)
        {
            // Read-only instances have no controller, so the null-conditional call records nothing
            // for them.
            DraftController?.AddActionDetail(type, additionalData);
        }

        /// <summary>
        /// Signature linkers record UserSignatureChanged and others ValueChanged; cancelling first
        /// keeps one pending change per target and type holding the latest value.
        /// </summary>
        private void AddChange(ILinker linker)
        {
            var changeType = linker is CachedSignatureLinker<SignatureModel> ? ChangeType.UserSignatureChanged : ChangeType.ValueChanged;
            DraftController.CancelDraftChange(linker.GetTarget(), changeType);
            DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, changeType, linker.GetTarget(), linker.SerializedValue));

            var target = linker.GetTarget();

            // Cell edits mark their row as modified since opening; RowRemoved uses that list to
            // decide whether a removed row's attachments are kept on disk.
            if (target.IsCell)
            {
                DraftController.AddRowToRowsModifiedSinceFormWasOpened(target.RowId);
            }
        }

        public void AddCopyExternalLinkChange(string externalLinkName)
        {
            // Recorded without a target; UpdateChangesAndTagChanges turns it into a form link
            // change and a version of at least 41.
            DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.CopyExternalLinkChanged, externalLinkName));
        }

        public void CopyExternalLinkRemoved(string externalLinkName)
        {
            // Only cancels a pending change; a link that was already saved gets no removal change
            // here.
            DraftController.CancelDraftChange(externalLinkName, ChangeType.CopyExternalLinkChanged);
        }

        /// <summary>
        /// Undoes the pending change for that target and type, leaving the saved model value in
        /// effect.
        /// </summary>
        private void RemoveChange(ILinker linker)
        {
            var changeType = linker is CachedSignatureLinker<SignatureModel> ? ChangeType.UserSignatureChanged : ChangeType.ValueChanged;
            DraftController.CancelDraftChange(linker.GetTarget(), changeType);
        }

        private void ShowErrorModalWhenValueChangedCrashed(ILinker linker, string value, string sourceCaption = null)
        {
            // Falls back to the caption of the linker's target when no source caption is given.
            Alert.ShowOk(Resources.InvalidValueTypeTitle, string.Format(Resources.InvalidValueTypeMessage, value, sourceCaption ?? FormModel.VisualElements.CaptionOf(linker.GetTarget())), !IsGivingPermission);
        }

        private void ShowErrorModalWhenInvalidImageName(string imageName, string columnName)
        {
            Alert.ShowOk(Resources.InvalidCharsInImageName, string.Format(Resources.InvalidImageNameMessage, imageName, columnName, CharacterHelper.GetInvalidCharacterInDocumentIdAndFileNames(imageName)), true);
        }

        /// <summary>
        /// Recorded at table level; HasDraftChangesInTable compares its position with later cell
        /// edits.
        /// </summary>
        private void TableFilled(string tableId)
        {
            var target = new Target { TableId = tableId };
            DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.TableFilled, target));
        }

        private void RowGroupAdded(string tableId, string caption)
        {
            var target = new Target { TableId = tableId };
            DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.AddedRowGroup, target, caption));
        }

        private void RowGroupRemoved(string tableId, string caption)
        {
            var target = new Target { TableId = tableId };
            // Cancels the matching pending group addition by caption; no removal change is
            // recorded.
            DraftController.CancelDraftChange(target, caption, ChangeType.AddedRowGroup);
        }

        /// <summary>
        /// Records the row addition, then one change per cell, typed TableFilled when the row came
        /// from the table filler so HasDraftChangesInTable does not count those cells as manual
        /// edits.
        /// </summary>
        private void RowAdded(Guid rowId, string tableId, Dictionary<string, string> cells, bool fromTableFiller)
        {
            var targetRow = new Target { RowId = rowId, TableId = tableId };
            DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.AddedRow, targetRow));

            foreach (var cell in cells)
            {
                var changeType = fromTableFiller ? ChangeType.TableFilled : ChangeType.ValueChanged;
                var targetCell = new Target(tableId, rowId, cell.Key);
                DraftController.CancelDraftChange(targetCell, changeType);
                DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, changeType, targetCell, cell.Value));
            }
        }

        /// <summary>
        /// Records the erasure when the row had changes, handles its pending attachments, cancels
        /// the row's pending changes, and either records a removal or, for a row added in this
        /// draft, drops its saved change dates.
        /// </summary>
        private void RowRemoved(Row row, string tableId, RowGroup rowGroup, string reason, bool fromTableFiller, bool hadChanges)
        {
            var targetRow = new Target { RowId = row.Id, TableId = tableId };

            if (hadChanges)
            {
                if (fromTableFiller)
                {
                    TableFillerErasedRows.FormModelId = DraftController.Draft.FormModelId;

                    // An ungrouped row is keyed by its own id; for a grouped row only the first
                    // row of each group is stored, carrying the whole group.
                    if (rowGroup is null)
                    {
                        TableFillerErasedRows.ErasedRows.Add(targetRow.RowId, new ErasedRow { Target = targetRow, Row = row, Reason = reason, DeletedDate = DateTime.Now });
                    }
                    else if (!TableFillerErasedRows.ErasedRows.Any(er => er.Value.RowGroup?.Id == rowGroup.Id))
                    {
                        TableFillerErasedRows.ErasedRows.Add(targetRow.RowId, new ErasedRow { Target = targetRow, RowGroup = rowGroup, Reason = reason, DeletedDate = DateTime.Now });
                    }
                }
                else
                {
                    // Manual erasures go into the draft's own erased-row set, stored later by
                    // AddActionsDetailsAndSave.
                    DraftController.AddErasedRow(targetRow, row, reason);
                }
            }

            // Finds pending attachments whose target lies inside the removed row.
            var attachmentsToRemove = NotWrittenAttachments.Where(t => targetRow.ContainsCell(t.Value.Target)).ToArray();
            var rowWasModified = DraftController.Draft.RowsModifiedSinceFormWasOpened.Exists(t => t == targetRow.RowId);

            foreach (var attachmentToRemove in attachmentsToRemove)
            {
                var fileName = AttachmentValueHelper.RemoveTargetSuffix(attachmentToRemove.Key);

                // If the row was edited since opening, its attachment files are written to the
                // form attachments folder and queued for push, so the erased row can still refer
                // to them; otherwise they are only dropped.
                if (rowWasModified)
                {
                    var attachment = NotWrittenAttachments.FirstOrDefault(n => n.Key == attachmentToRemove.Key);

                    if (attachment.Value.Data == null)
                    {
                        var draftAttachmentPath = GetDraftAttachmentPath(attachment.Key);
                        var destinationPath = Path.Combine(FormAttachmentsFolder, fileName);
                        File.Move(draftAttachmentPath, destinationPath);
                    }
                    else
                    {
                        FileHelper.WriteAllBytes(Path.Combine(FormAttachmentsFolder, fileName), attachment.Value.Data);
                    }

                    DatabaseInformations.AddFormAttachmentsToPush(new List<string> { fileName });
                }

                NotWrittenAttachments.Remove(attachmentToRemove.Key);
                DraftController.RemoveDraftAttachment(fileName);
            }

            DraftController.CancelDraftChange(targetRow, ChangeType.ValueChanged);
            DraftController.CancelDraftChange(targetRow, ChangeType.TableFilled);
            DraftController.CancelDraftChange(targetRow, ChangeType.UserSignatureChanged);
            DraftController.CancelDraftChange(targetRow, ChangeType.AiDiscussionsChanged);

            // A failed cancel means the row existed before this draft, so a RemovedRow change is
            // recorded; a successful cancel means the row never reached the model, so only its
            // saved change dates are removed.
            if (!DraftController.CancelDraftChange(targetRow, ChangeType.AddedRow))
            {
                DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.RemovedRow, targetRow));
                return;
            }

            var rowChanges = FormModel.Changes
                .Where(change => change.Key.RowId == targetRow.RowId)
                .Select(change => change.Key)
                .ToList();

            foreach (var rowChange in rowChanges)
            {
                FormModel.Changes.Remove(rowChange);
            }
        }

        /// <summary>
        /// Tells whether the last manual cell edit in a table is newer than its last fill. With a
        /// fill at index 0 and a cell edit at index 2, 2 &gt; 0 gives true; if only a fill exists,
        /// -1 &gt; n gives false.
        /// </summary>
        private bool HasDraftChangesInTable(string tableId)
        {
            var lastCellChangeIndex = DraftController.Draft.DraftChanges.FindLastIndex(change => change.ChangeType == ChangeType.ValueChanged && change.Target.TableId == tableId && change.Target.IsCell);
            var lastTableFilledIndex = DraftController.Draft.DraftChanges.FindLastIndex(change => change.ChangeType == ChangeType.TableFilled && change.Target.TableId == tableId);

            // With neither change in the draft, saved cell change dates decide, counting only rows
            // whose id still exists in some table of the model.
            if (lastCellChangeIndex == -1 && lastTableFilledIndex == -1)
            {
                return FormModel.Changes.Any(kvp => kvp.Key.TableId == tableId
                    && FormModel.Data.Tables.Any(t => t.Value.Rows.Select(r => r.Id).Contains(kvp.Key.RowId))
                    && kvp.Key.IsCell);
            }

            return lastCellChangeIndex > lastTableFilledIndex;
        }

        private void FormModelVersionUpgraded(string formModelVersionToSave)
        {
            // The draft keeps the requested version string; at save UpdateChangesAndTagChanges
            // applies the fixed minimum of 46.
            DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.FormModelVersionUpgraded, formModelVersionToSave));
        }

        public void PrepareDraftInfo()
        {
            DraftController = DraftController.PrepareDraftInfo(FormModel, ParentFormModelId, CanDiscard);
        }

        /// <summary>
        /// Draft info is refreshed only when the draft holds changes or attachments.
        /// </summary>
        private void UpdateDraftInfo()
        {
            if (HasValueChanges())
            {
                DraftController.UpdateCurrentDraftInfo(FormModel.FormDate, FormModel.Tags, CanDiscard);
            }
        }

        /// <summary>
        /// The lite model shows the new date at once; the draft keeps a date change only while the
        /// date differs from the original, so restoring the old date leaves no pending change.
        /// </summary>
        private void FormDateChanged(DateTimeOffset date)
        {
            FormModelLite.FormDate = date;
            DraftController.CancelDraftChange(ChangeType.FormDateChanged);

            if (FormDateHasChanged)
            {
                DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.FormDateChanged));
            }

            UpdateDraftInfo();
        }

        private void TagAdded(string tag)
        {
            // Adding a tag removed earlier in this draft cancels that removal instead of recording
            // an add, so the pair leaves no change.
            if (!DraftController.CancelDraftChange(tag, ChangeType.RemovedTag))
            {
                DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.AddedTag, tag));
            }

            UpdateDraftInfo();
        }

        private void TagRemoved(string tag)
        {
            // Removing a tag added earlier in this draft cancels the addition instead of recording
            // a removal.
            if (!DraftController.CancelDraftChange(tag, ChangeType.AddedTag))
            {
                DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.RemovedTag, tag));
            }

            UpdateDraftInfo();
        }

        private void HandleVisualElementWasShownOrHidden(Target target, bool isHidden)
        {
            // Only the latest shown or hidden state per target is kept, serialized as a boolean.
            DraftController.CancelDraftChange(target, ChangeType.VisualElementWasShownOrHidden);
            DraftController.SaveDraftChange(new DraftChange(DateTimeOffset.Now, ChangeType.VisualElementWasShownOrHidden, target, PeakSerializer.Serialize(isHidden)));
        }

        #endregion

        #region Methods: Dispose

        /// <summary>
        /// Releases only the view; the draft and pending attachment maps are left as they are.
        /// </summary>
        public void Dispose()
        {
            View.SafeDispose();
            View = null;
        }

        #endregion

        #region Methods: IAutoincrementManager

        /// <summary>
        /// Asks the web service for the next value of keyName; returns null with a message when
        /// offline or when the request fails.
        /// </summary>
        string IAutoincrementManager.Get(string keyName, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (!Reachability.IsUriReachable(PeakConstants.WebSiteUri.Uri, default))
            {
                errorMessage = Resources.OnlineRequired;
                return null;
            }

            string value;
            var uri = PeakConstants.WebSiteUri.GenerateAutoincrementedValueUri;
            var companyId = ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId;

            try
            {
                using (var httpClient = new PeakHttpClient())
                {
                    // The body carries the stored credentials, the company id, the other
                    // accessible database ids with the company removed, and the key name.
                    var body = Park.Serialize(new
                    {
                        ApplicationProvider.Instance.RefreshableCredentials.Username,
                        ApplicationProvider.Instance.RefreshableCredentials.Password,
                        CompanyId = companyId,
                        OtherDatabaseIds = CommonDatabaseManager.AccessibleDatabaseIds.Except(companyId).ToList(),
                        KeyName = keyName
                    });
                    value = httpClient.Post<string>(uri, body);
                }
            }
            catch (Exception ex)
            {
                // The offline message is the default; any failure not due to lost connectivity is
                // logged and replaced with the generic error message.
                errorMessage = Resources.LostInternetWhileGeneratingValue;

                if (!ex.IsDueToOffline(true))
                {
                    Logger.Log("An error occurred while trying to generate an autoincremented value", ex);
                    errorMessage = Resources.UnexpectedErrorWhileGeneratingValue;
                }

                return null;
            }

            return value;
        }

        #endregion

        #region Methods: IAttachmentManager

        /// <summary>
        /// Looks for the attachment in this order: draft folder file, pending in-memory bytes,
        /// local form attachments, each accessible database's external-link cache, cloud form
        /// attachments (downloaded and cached), then cloud default images (not cached).
        /// </summary>
        byte[] IAttachmentManager.Get(string id, out string errorMessage)
        {
            errorMessage = string.Empty;

            var draftAttachmentPath = Path.Combine(((IAttachmentManager)this).GetDraftAttachmentFolderPath(), id);

            if (File.Exists(draftAttachmentPath))
            {
                return File.ReadAllBytes(draftAttachmentPath);
            }

            if (NotWrittenAttachments.TryGetValue(id, out var attachmentInfo))
            {
                return attachmentInfo.Data;
            }

            // Ids naming a file in the default images folder keep their full text; other ids lose
            // their target suffix to match the stored file name.
            if (!id.Contains(PeakConstants.CloudFileStorage.GetClientDefaultImagesFolderPath(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId)))
            {
                id = AttachmentValueHelper.RemoveTargetSuffix(id);
            }

            var localPath = Path.Combine(FormAttachmentsFolder, id);

            if (File.Exists(localPath))
            {
                return File.ReadAllBytes(localPath);
            }

            foreach (var databaseId in CommonDatabaseManager.AccessibleDatabaseIds)
            {
                // External-link caches store files under a hashed name of the id, one folder per
                // accessible database.
                localPath = Path.Combine(FolderConstants.GetExternalLinksFor(databaseId), FolderConstants.GetSha256HashFileName(id));

                if (File.Exists(localPath))
                {
                    return File.ReadAllBytes(localPath);
                }
            }

            using (ICloudFileStorage cloudFileStorage = ParkHelper.Instance.GetStorage("azure", ApplicationProvider.Instance.RefreshableCredentials, ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId))
            {
                try
                {
                    var cloudPath = CloudPath.Combine(PeakConstants.CloudFileStorage.GetFormAttachmentsFolderPath(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId), id);

                    // Reachability is checked before each cloud call so an unreachable storage
                    // reports the offline message instead of failing.
                    if (Reachability.IsUriReachable(cloudFileStorage.PingUri, default) && cloudFileStorage.FileExists(cloudPath, CancellationToken.None))
                    {
                        return DownloadAndCacheAttachment(cloudFileStorage, cloudPath, id);
                    }

                    cloudPath = CloudPath.Combine(PeakConstants.CloudFileStorage.GetClientDefaultImagesFolderPath(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId), id);

                    if (Reachability.IsUriReachable(cloudFileStorage.PingUri, default))
                    {
                        return cloudFileStorage.GetFile(cloudPath, CancellationToken.None);
                    }

                    errorMessage = Resources.ImageNotAvailableOffline;
                    return null;
                }
                catch (Exception ex)
                {
                    // Offline failures report the image as unavailable offline; any other
                    // exception falls through to the not-existing message.
                    if (ex.IsDueToOffline(true))
                    {
                        errorMessage = Resources.ImageNotAvailableOffline;
                        return null;
                    }
                }

                errorMessage = Resources.NotExistingImageMessage;
                return null;
            }
        }

        /// <summary>
        /// Registers new bytes with the draft and returns the id the draft controller hands back,
        /// which is the one to use afterwards; the default id is an MD5-based file name of the
        /// bytes and format.
        /// </summary>
        string IAttachmentManager.Write(byte[] bytes, string format, IModelLinker modelLinker, string path, string customId)
        {
            var attachmentId = customId;

            if (string.IsNullOrEmpty(attachmentId))
            {
                attachmentId = bytes.GetMd5FileName(format);
            }

            var attachmentInfo = new AttachmentInfo
            {
                Data = bytes,
                Target = ((ILinker)modelLinker)?.GetTarget(),
                Path = path
            };

            attachmentId = DraftController.SaveDraftAttachment(new KeyValuePair<string, AttachmentInfo>(attachmentId, attachmentInfo));

            // Bytes tied to a linker or a custom id become a pending form attachment; bytes with
            // only a path become a pending external link; bytes with neither stay only in the
            // draft.
            if (modelLinker != null || customId != null)
            {
                NotWrittenAttachments[attachmentId] = attachmentInfo;
            }
            else if (path != null)
            {
                NotWrittenExternalLinks[attachmentId] = attachmentInfo;
            }

            return attachmentId;
        }

        /// <summary>
        /// Removes the id from both pending maps and from the draft, whichever holds it.
        /// </summary>
        void IAttachmentManager.Delete(string id)
        {
            NotWrittenAttachments.Remove(id);
            NotWrittenExternalLinks.Remove(id);
            DraftController.RemoveDraftAttachment(id);
        }

        string IAttachmentManager.GetLocalFormAttachmentFolderPath()
        {
            return FormAttachmentsFolder;
        }

        /// <summary>
        /// A failure to write the local cache copy is logged but the downloaded bytes are still
        /// returned.
        /// </summary>
        private byte[] DownloadAndCacheAttachment(ICloudFileStorage cloudFileStorage, string fileCloudPath, string localFileName)
        {
            var bytes = cloudFileStorage.GetFile(fileCloudPath, CancellationToken.None);

            try
            {
                FileHelper.WriteAllBytes(Path.Combine(FormAttachmentsFolder, localFileName), bytes);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            return bytes;
        }

        /// <summary>
        /// Searches each accessible database for a shared link; the first hit wins, and an
        /// exception returns at once with its message without trying the remaining databases.
        /// </summary>
        async Task<(string, string)> IAttachmentManager.GetRemoteFormAttachmentPathAsync(string id)
        {
            var errorMessage = string.Empty;

            foreach (var databaseId in CommonDatabaseManager.AccessibleDatabaseIds)
            {
                using (ICloudFileStorage cloudFileStorage = ParkHelper.Instance.GetStorage("azure", ApplicationProvider.Instance.RefreshableCredentials, databaseId))
                {
                    var attachmentsFolderPath = PeakConstants.CloudFileStorage.GetFormAttachmentsFolderPath(databaseId);
                    var attachmentPath = CloudPath.Combine(attachmentsFolderPath, id);
                    var defaultVideosFolderPath = PeakConstants.CloudFileStorage.GetClientsDefaultVideosFolderPath(databaseId);
                    var defaultVideoPath = CloudPath.Combine(defaultVideosFolderPath, id);

                    // A bare file name is looked up in the form attachments folder, then in the
                    // default videos folder; an id with a separator is used as a full cloud path.
                    if (!id.Contains(CloudPath.DirectorySeparatorChar))
                    {
                        try
                        {
                            // ConfigureAwait(false) lets the rest of the method continue off the
                            // calling context, so it must not touch UI objects.
                            if (await cloudFileStorage.FileExistsAsync(attachmentPath, CancellationToken.None).ConfigureAwait(false))
                            {
                                return (await cloudFileStorage.GetSharedLinkForFileAsync(attachmentPath, CancellationToken.None).ConfigureAwait(false), errorMessage);
                            }

                            if (await cloudFileStorage.FileExistsAsync(defaultVideoPath, CancellationToken.None).ConfigureAwait(false))
                            {
                                return (await cloudFileStorage.GetSharedLinkForFileAsync(defaultVideoPath, CancellationToken.None).ConfigureAwait(false), errorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            return (null, GetRemoteAttachmentErrorMessage(ex));
                        }
                    }
                    else
                    {
                        try
                        {
                            if (await cloudFileStorage.FileExistsAsync(id, CancellationToken.None).ConfigureAwait(false))
                            {
                                return (await cloudFileStorage.GetSharedLinkForFileAsync(id, CancellationToken.None).ConfigureAwait(false), errorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            return (null, GetRemoteAttachmentErrorMessage(ex));
                        }
                    }
                }
            }

            // Not found in any database is reported as a video that is still being processed.
            errorMessage = Resources.WaitForVideoProcessing;
            return (null, errorMessage);
        }

        LibVLC IAttachmentManager.GetLibVlcInstance()
        {
            return ApplicationProvider.Instance.LibVlc;
        }

        string IAttachmentManager.GetDraftAttachmentFolderPath()
        {
            // Draft attachments live in a folder derived from the form id, shared by every draft
            // of the same form.
            return FolderConstants.GetDraftAttachmentsFor(DraftInfo.GetAttachmentFolderName(FormModel.Id));
        }

        /// <summary>
        /// A missing file reads as a video still being processed, lost connectivity as offline, and
        /// anything else is logged and reported as an unexpected error.
        /// </summary>
        internal static string GetRemoteAttachmentErrorMessage(Exception exception)
        {
            var errorMessage = Resources.ImageNotAvailableOffline;

            if (exception.IsOrContainsExceptionOf<CloudFileNotFoundException>())
            {
                return Resources.WaitForVideoProcessing;
            }

            if (!exception.IsDueToOffline(true))
            {
                Logger.Log("An error occurred while trying to get the BlobSasUri of a video", exception);
                errorMessage = Resources.UnexpectedError;
            }

            return errorMessage;
        }

        #endregion

        #region Classes

        /// <summary>
        /// Bytes, target and path of an attachment not yet written; Data may be null when the file
        /// is already in the draft folder, and Target is null when no linker was given.
        /// </summary>
        public class AttachmentInfo
        {
            public byte[] Data { get; set; }

            public Target Target { get; set; }

            public string Path { get; set; }
        }

        #endregion
    }
}
