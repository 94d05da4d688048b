/*
 * Keeps per-form drafts so unsaved edits can be recovered. Each draft is a DraftInfo record in one
 * shared static database, found through a view keyed by company id, plus a per-form-model changes
 * database. That database holds a FormModel snapshot saved by PrepareDraftInfo and the DraftChange
 * entries added by SaveDraftChange. GetDraft and GetNextDraftToRecover rebuild a controller from
 * that stored data, and ApplyDraftChanges replays the changes, in list order, onto the loaded
 * snapshot. Attachments are files in a per-draft folder; SaveDraftAttachment encodes a target or a
 * path into each file name, and LoadAttachments parses the same scheme back.
 */
namespace Obberio.Draft;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ParkFramework;
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Obberio.Models;
using Obberio.Models.Document;
using Obberio.Rendering.ModelLinkers;
using Obberio.Workspace;
using AttachmentInfo = Obberio.Workspace.FormViewManager.AttachmentInfo;
using RowGroup = Obberio.Models.Data.RowGroup;
using Table = Obberio.Models.Data.Table;

#nullable enable

/// <summary>
///     Manages the drafts of the forms in a session.
/// </summary>
public class DraftController
{
    /// <summary>
    ///     Constants used by the drafts controller class.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        ///     Represents the character to use to separate the file name from its full path.
        /// </summary>
        public const char PathNameSeparationChar = '&';

        /// <summary>
        ///     A unique string to separate recovery value from file name, when drafts are saved in a folder.
        /// </summary>
        public const string FolderNameSeparationString = "8897d136b8824100b6b23fe67827a288";
    }

    /// <summary>
    ///     Creates an instance of the <see cref="DraftController" /> class.
    /// </summary>
    private DraftController(DraftInfo draft, ILocalParkDB draftChangesDatabase) :
        this(draft, draftChangesDatabase, [])
    { }

    /// <summary>
    ///     Creates an instance of the <see cref="DraftController" /> class.
    /// </summary>
    private DraftController(DraftInfo draft, ILocalParkDB draftChangesDatabase, List<DraftChange> draftChanges)
    {
        Draft = draft;
        // Changes loaded from the per-form database are appended to Draft.DraftChanges, the
        // in-memory list that ApplyDraftChanges and CancelDraftChange then read and edit.
        Draft.DraftChanges.AddRange(draftChanges);
        DraftChangesDatabase = draftChangesDatabase;
    }

    /// <summary>
    ///     Initializes static members of the <see cref="DraftController" /> class.
    /// </summary>
    static DraftController()
    {
        // Runs once, before first use of the class; every instance shares the ignore list, the
        // drafts database and the view set up here.
        DraftFormModelIdsToIgnore = [];
        DraftsInfosDatabase = ParkHelper.Instance.GetDraftsDatabase();
        // The view emits each DraftInfo keyed by its CompanyId, so GetUserDrafts can fetch one
        // company's drafts with a single keyed Get.
        DraftInfoView = DraftsInfosDatabase.Views.Create<DraftInfo>("draftsByCompanyId", "1",
            (draftInfo, emit) => emit(draftInfo.CompanyId, draftInfo));
    }

    private static ILocalParkDB DraftsInfosDatabase { get; }

    private static IView<DraftInfo> DraftInfoView { get; }

    /// <summary>
    ///     Gets or sets a value indicating whether documents are in the process of being recovered.
    /// </summary>
    public static bool IsRecoveringDocuments { get; set; }

    /// <summary>
    ///     Gets a list of FormModels to be ignored.
    /// </summary>
    public static List<string> DraftFormModelIdsToIgnore { get; }

    /// <summary>
    ///     Gets the associated draft.
    /// </summary>
    public DraftInfo Draft { get; }

    /// <summary>
    ///     Gets the local Park database associated with the draft.
    /// </summary>
    public ILocalParkDB DraftChangesDatabase { get; }

    /// <summary>
    /// Returns the drafts the current user may see within the current company, after filtering by
    /// owner, tags, archive permission and the ignore list.
    /// </summary>
    private static List<DraftInfo> GetUserDrafts()
    {
        return DraftInfoView.Get(ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId).Where(d =>
        {
            // A draft owned by another user is kept only when the current user has access to its
            // form tags. A draft owned by the current user skips this check.
            if (d.UserLinkId != ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId &&
                !ApplicationProvider.Instance.CurrentWorkspaceManager.User.HasAccessToTags(d.FormModelTags))
                return false;

            // An archived draft is hidden unless the user holds the CanEditArchivedForm
            // permission, whoever owns it.
            if (d.IsArchived &&
                !ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanEditArchivedForm])
                return false;

            // Form models listed in DraftFormModelIdsToIgnore are dropped last, after the access
            // checks have passed.
            return !DraftFormModelIdsToIgnore.Contains(d.FormModelId);
        }).ToList();
    }

    /// <summary>
    /// Opens the draft's changes database and reads all of its DraftChange documents. A draft with
    /// no changes is deleted as a side effect and yields null, even though it still holds the
    /// FormModel snapshot from PrepareDraftInfo.
    /// </summary>
    private static DraftController? GetControllerFromDraft(DraftInfo draft)
    {
        var draftChangesDatabase = ParkHelper.Instance.GetDraftChangesDatabase(draft.FormModelId);
        var draftChanges = draftChangesDatabase.Views.OfType<DraftChange>().ToList();

        if (draftChanges.Count == 0)
        {
            // DiscardDraft removes the info record, the attachments folder and the changes
            // database together.
            DiscardDraft(draft, draftChangesDatabase);
            return null;
        }

        return new(draft, draftChangesDatabase, draftChanges);
    }

    /// <summary>
    /// Wraps the given changes without a changes database; the null! means the members that read or
    /// write DraftChangesDatabase have no database behind them on this instance.
    /// </summary>
    public static DraftController CreateController(DraftInfo draft, List<DraftChange> draftChanges)
    {
        return new(draft, null!, draftChanges);
    }

    /// <summary>
    ///     Gets the draft associated with the specified FormModel id.
    /// </summary>
    /// <param name="formModelId"></param>
    public static DraftController? GetDraft(string formModelId)
    {
        // Only the first visible draft for the form model is used. When that draft has no changes,
        // it is discarded and null is returned.
        var drafts = GetUserDrafts();
        var controller = default(DraftController);
        var draft = drafts.FirstOrDefault(d => d.FormModelId == formModelId);

        if (draft != null)
            controller = GetControllerFromDraft(draft);

        return controller;
    }

    /// <summary>
    /// Reads the whole view with no key. Unlike GetUserDrafts, it applies no company, user, archive
    /// or ignore filtering.
    /// </summary>
    public static IReadOnlyCollection<DraftInfo?> GetDrafts()
    {
        return DraftInfoView.Get();
    }

    /// <summary>
    ///     Gets the next draft to try to recover.
    /// </summary>
    public static DraftController? GetNextDraftToRecover()
    {
        var drafts = GetUserDrafts();
        var controller = default(DraftController);

        // Takes drafts from the front and discards each empty one along the way. Example: with [A
        // with no changes, B with 3 changes, C], A is deleted, a controller for B is returned, and
        // C is left untouched.
        while (drafts.Count > 0 && controller == null)
        {
            var draft = drafts[0];

            drafts.RemoveAt(0);
            controller = GetControllerFromDraft(draft);
        }

        return controller;
    }

    /// <summary>
    ///     Launches the draft management for the specified FormModel.
    /// </summary>
    public static DraftController PrepareDraftInfo(FormModel formModel, string? parentFormModelId, bool canDiscard)
    {
        // The new DraftInfo copies the form model's identity, dates and archive flag, plus the
        // current company and user, which GetUserDrafts later filters on.
        var draft = new DraftInfo
        {
            CanDiscard = canDiscard,
            FormModelId = formModel.Id,
            FormModelName = formModel.Name,
            FormModelTemplateId = formModel.TemplateId,
            LastImportedDate = formModel.LastImportedDate,
            FormModelDate = formModel.FormDate,
            IsArchived = formModel.IsArchived,
            ParentFormModelId = parentFormModelId,
            CompanyId = ApplicationProvider.Instance.CurrentWorkspaceManager.CompanyId,
            UserFullName = ApplicationProvider.Instance.CurrentWorkspaceManager.User.FullName,
            UserLinkId = ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId
        };

        draft.FormModelTags.AddRange(formModel.Tags);

        // Saving the info record makes the draft visible through DraftInfoView straight away.
        DraftsInfosDatabase.Save(draft);

        var draftChangesDatabase = ParkHelper.Instance.GetDraftChangesDatabase(draft.FormModelId);

        // This snapshot is the base that LoadFormModelFromDraft reads back and that
        // ApplyDraftChanges later replays the changes onto.
        draftChangesDatabase.Save(formModel);

        // Starts with an empty change list. Until SaveDraftChange stores a change,
        // GetControllerFromDraft treats this draft as empty and discards it.
        return new(draft, draftChangesDatabase);
    }

    /// <summary>
    ///     Deletes a draft from the system.
    /// </summary>
    public static void DiscardDraft(DraftInfo draft, IParkDB draftChangesDatabase)
    {
        // The same context goes with both error logs, so a failure in either deletion step can be
        // traced to one draft.
        var loggingData = new Dictionary<string, string>
        {
            { "draft.CompanyId", draft.CompanyId },
            { "draft.FormModelId", draft.FormModelId },
            { "draft.FormModelDate", draft.FormModelDate.ToString() },
            { "draft.DraftRecoveryDates", draft.DraftRecoveryDates.ToString() }
        };

        // Folder and info-record deletion share one try block, so an exception while deleting the
        // folder also skips DraftsInfosDatabase.Delete. The separate block below still runs, so
        // the changes database is deleted either way.
        try
        {
            DeleteDraftAttachmentsFolderAndContent(draft.AttachmentFolderName);
            DraftsInfosDatabase.Delete(draft);
        }
        catch (Exception ex)
        {
            Logger.Log("An error occurred while deleting a draft from the local database", ex, loggingData);
        }

        try
        {
            // Deletes the entire per-form changes database, including the FormModel snapshot, not
            // just its change documents.
            Park.Databases.Delete(draftChangesDatabase);
        }
        catch (Exception ex)
        {
            Logger.Log("An error occurred while deleting a draft database", ex, loggingData);
        }
    }

    /// <inheritdoc cref="AddActionDetail(ActionType,string?)" />
    public void AddActionDetail(ActionType type)
    {
        // Passes no additional data; the full overload stamps the current user, device and time.
        AddActionDetail(type, null);
    }

    /// <summary>
    ///     Registers a new action detail.
    /// </summary>
    public void AddActionDetail(ActionType type, string? additionalData)
    {
        // The current workspace user supplies both the link id and the full name recorded on the
        // action detail.
        var user = ApplicationProvider.Instance.CurrentWorkspaceManager.User;
        AddActionDetail(new ActionDetail
        {
            UserLinkId = user.LinkId,
            FullName = user.FullName,
            DeviceId = Licensing.DeviceId,
            DeviceName = DeviceHardware.DeviceName,
            Date = DateTimeOffset.Now,
            Type = type,
            AdditionalData = additionalData
        });
    }

    /// <summary>
    ///     Registers a new action detail.
    /// </summary>
    /// <param name="actionDetail"></param>
    public void AddActionDetail(ActionDetail actionDetail)
    {
        // The whole DraftInfo is saved again after each added detail, so every detail is persisted
        // at once.
        Draft.AddActionDetail(actionDetail);
        DraftsInfosDatabase.Save(Draft);
    }

    /// <summary>
    ///     Transfers all action details to the provided FormModel.
    /// </summary>
    /// <param name="formModel"></param>
    public void TransferActionDetailsTo(FormModel formModel)
    {
        // Duplicates already on the form model are skipped. The draft's list is then cleared in
        // memory only, since no save happens here.
        formModel.ActionDetails.AddRangeIgnoringDuplicates(Draft.ActionDetails);
        Draft.ClearActionDetails();
    }

    /// <inheritdoc cref="DraftInfo.AddRowToRowsModifiedSinceFormWasOpened" />
    public void AddRowToRowsModifiedSinceFormWasOpened(Guid modifiedRowId)
    {
        // The row id is added only once, but the DraftInfo is saved on every call, even when
        // nothing changed.
        if (!Draft.RowsModifiedSinceFormWasOpened.Contains(modifiedRowId)) Draft.RowsModifiedSinceFormWasOpened.Add(modifiedRowId);
        DraftsInfosDatabase.Save(Draft);
    }

    /// <inheritdoc cref="DraftInfo.AddErasedRow" />
    public void AddErasedRow(Target target, Models.Data.Row row, string reason)
    {
        // The erased row is stamped with the current time and keyed by target.RowId in
        // FormModelErasedRows.
        var erasedRow = new ErasedRow
        {
            Target = target,
            Row = row,
            Reason = reason,
            DeletedDate = DateTimeOffset.Now
        };

        // FormModelId is set again on each call so the erased-rows record always names this
        // draft's form model.
        Draft.FormModelErasedRows.FormModelId = Draft.FormModelId;
        Draft.FormModelErasedRows.ErasedRows.Add(target.RowId, erasedRow);
        DraftsInfosDatabase.Save(Draft);
    }

    /// <summary>
    ///     Cancels a change in the draft.
    /// </summary>
    /// <param name="type">The change type.</param>
    /// <returns><c>true</c> if the change was removed/canceled, <c>false</c> otherwise.</returns>
    public bool CancelDraftChange(ChangeType type)
    {
        // With neither target nor value, only FormDateChanged finds anything to cancel (see
        // GetDraftChangesToCancel), so any other type returns false.
        return CancelDraftChange(null, null, type);
    }

    /// <summary>
    ///     Cancels a change in the draft.
    /// </summary>
    /// <param name="value">The value of the change</param>
    /// <param name="type">The change type.</param>
    /// <returns><c>true</c> if the change was removed/canceled, <c>false</c> otherwise.</returns>
    public bool CancelDraftChange(string? value, ChangeType type)
    {
        // With only a value, at most one change is cancelled: the first of this type whose
        // serialized value equals it.
        return CancelDraftChange(null, value, type);
    }

    /// <summary>
    ///     Cancels a change in the draft.
    /// </summary>
    /// <param name="target">The target of the change.</param>
    /// <param name="type">The change type.</param>
    /// <returns><c>true</c> if the change was removed/canceled, <c>false</c> otherwise.</returns>
    public bool CancelDraftChange(Target? target, ChangeType type)
    {
        // With a target, every change of this type on that target is cancelled, and when the
        // target is a row, its cells' changes are cancelled too.
        return CancelDraftChange(target, null, type);
    }

    /// <summary>
    ///     Cancels a change in the draft.
    /// </summary>
    /// <param name="target">The target of the change.</param>
    /// <param name="value">The value of the change.</param>
    /// <param name="type">The change type.</param>
    /// <returns><c>true</c> if the change was removed/canceled, <c>false</c> otherwise.</returns>
    private static bool CancelDraftChange(Target? target, string? value, ChangeType type, DraftInfo draft, ILocalParkDB draftChangesDatabase)
    {
        // The lazy query is materialized first because the loop below removes items from
        // draft.DraftChanges, the list the query reads from.
        var changesToRemove = GetDraftChangesToCancel(target, value, type, draft).ToArray();

        if (!changesToRemove.Any()) return false;

        foreach (var draftChange in changesToRemove)
        {
            // Each match is removed from both the in-memory list and the changes database, so it
            // is neither replayed now nor reloaded later.
            draft.DraftChanges.Remove(draftChange);
            draftChangesDatabase.Delete(draftChange);
        }

        return true;
    }

    /// <inheritdoc cref="CancelDraftChange(Target?, string?, ChangeType, DraftInfo, ILocalParkDB)"/>
    public bool CancelDraftChange(Target? target, string? value, ChangeType type)
    {
        // Works on this controller's own draft and database.
        return CancelDraftChange(target, value, type, Draft, DraftChangesDatabase);
    }

    /// <summary>
    ///     Loads the associated FormModel.
    /// </summary>
    public FormModel? LoadFormModelFromDraft()
    {
        // Reads the snapshot saved by PrepareDraftInfo, keyed by the form model id. Draft changes
        // are not applied; ApplyDraftChanges does that.
        return DraftChangesDatabase.Get<FormModel>(Draft.FormModelId);
    }

    /// <summary>
    ///     Gets the draft attachment path matching the provided attachment id
    /// </summary>
    /// <param name="attachmentId"></param>
    public string GetDraftAttachmentPath(string attachmentId)
    {
        // The attachment id is used as the file name itself inside the draft's attachments folder.
        return Path.Combine(FolderConstants.GetDraftAttachmentsFor(Draft.AttachmentFolderName), attachmentId);
    }

    /// <summary>
    ///     Loads the attachments of the Draft.
    /// </summary>
    public void LoadAttachments(Dictionary<string, AttachmentInfo> attachmentWithTargetInfos,
        Dictionary<string, AttachmentInfo> attachmentAsExternalLinkInfos)
    {
        // Splits the folder's files into two dictionaries, keyed by full file name, using the
        // naming scheme written by SaveDraftAttachment.
        var directoryPath = FolderConstants.GetDraftAttachmentsFor(Draft.AttachmentFolderName);
        var directoryInfo = new DirectoryInfo(directoryPath);

        foreach (var file in directoryInfo.GetFiles())
        {
            // Video files get an empty info entry and are never read into memory.
            if (Media.IsVideo(file.Name))
            {
                attachmentWithTargetInfos.Add(file.Name, new());
                continue;
            }

            var data = File.ReadAllBytes(Path.Combine(directoryPath, file.Name));

            // Empty files are skipped and end up in neither dictionary.
            if (data.Length == 0) continue;

            // A '!' marks a target-bound attachment, and the target text follows the first '!'.
            // Example: "img1!T" gives target text "T".
            var pathChar = file.Name.IndexOf('!');

            if (pathChar != -1)
            {
                var target = file.Name.Substring(pathChar + 1);
                attachmentWithTargetInfos.Add(file.Name, new() { Data = data, Target = Target.Convert(target) });
            }
            else
            {
                // Otherwise the text before the last '&' is the path. Example: "docs&img1" gives
                // path "docs"; a name with no '&' gets a null path.
                pathChar = file.Name.LastIndexOf(Constants.PathNameSeparationChar);

                var path = pathChar == -1 ? null : file.Name.Substring(0, pathChar);
                attachmentAsExternalLinkInfos.Add(file.Name, new() { Data = data, Path = path });
            }
        }

        // Every key in both dictionaries is appended, including any entries the caller put there
        // before this call; Union removes duplicate names first.
        Draft.DraftAttachments.AddRange(
            attachmentWithTargetInfos.Keys.Union(attachmentAsExternalLinkInfos.Keys));
    }

    /// <summary>
    ///     Removes the attachment from the system.
    /// </summary>
    /// <param name="attachmentId"></param>
    public void RemoveDraftAttachment(string attachmentId)
    {
        // The id is removed from the list first. The file deleted is the first one whose name
        // contains the id, which also matches the stored names that carry a target or path.
        Draft.DraftAttachments.Remove(attachmentId);
        var filePath = Directory.GetFiles(FolderConstants.GetDraftAttachmentsFor(Draft.AttachmentFolderName))
            .FirstOrDefault(f => Path.GetFileName(f).Contains(attachmentId));

        if (!filePath.IsNullOrEmpty()) File.Delete(filePath);
    }

    /// <summary>
    /// The change is kept in memory and in the changes database. If another user now edits the
    /// draft, ownership then moves to that user and the DraftInfo is saved.
    /// </summary>
    public void SaveDraftChange(DraftChange draftChange)
    {
        Draft.DraftChanges.Add(draftChange);
        DraftChangesDatabase.Save(draftChange);
        UpdateCurrentDraftInfoUser();
    }

    /// <summary>
    ///     Saves the given draft attachment.
    /// </summary>
    /// <param name="attachmentInfo"></param>
    public string SaveDraftAttachment(KeyValuePair<string, AttachmentInfo> attachmentInfo)
    {
        // Builds the stored file name. A target takes precedence over a path. Example: key "img1"
        // with Path "docs" becomes "docs&img1"; with a target, it becomes "img1!" followed by the
        // converted target.
        var attachmentId = attachmentInfo.Key;

        if (attachmentInfo.Value.Target != null)
            attachmentId += $"!{Target.Convert(attachmentInfo.Value.Target)}";
        else
            if (attachmentInfo.Value.Path != null)
                attachmentId = $"{attachmentInfo.Value.Path}{Constants.PathNameSeparationChar}{attachmentId}";

        Draft.DraftAttachments.Add(attachmentId);

        // Without data, the file named by the bare key is expected in the folder already and is
        // renamed to the encoded name; otherwise the bytes are written under the encoded name.
        if (attachmentInfo.Value.Data == null)
            FileHelper.RenameFile(Path.Combine(
                FolderConstants.GetDraftAttachmentsFor(Draft.AttachmentFolderName), attachmentInfo.Key), attachmentId);
        else
            FileHelper.WriteAllBytes(Path.Combine(
                FolderConstants.GetDraftAttachmentsFor(Draft.AttachmentFolderName), attachmentId),
                attachmentInfo.Value.Data!);

        // Runs after the new name has been added to DraftAttachments, so the file just written is
        // kept.
        RemoveExtraAttachments();

        // Callers get the encoded name, the same string that LoadAttachments and
        // RemoveDraftAttachment match on.
        return attachmentId;
    }

    /// <summary>
    ///     Updates the current draft information.
    /// </summary>
    public void UpdateCurrentDraftInfo(DateTimeOffset formModelDate, List<string> tags, bool canDiscard)
    {
        // Tags are replaced as a whole rather than merged.
        Draft.FormModelTags.Clear();
        Draft.FormModelTags.AddRange(tags);
        Draft.FormModelDate = formModelDate;
        Draft.CanDiscard = canDiscard;
        // false defers saving, so the single save below writes both the owner change and the field
        // updates.
        UpdateCurrentDraftInfoUser(false);

        DraftsInfosDatabase.Save(Draft);
    }

    private void UpdateCurrentDraftInfoUser(bool saveIfChanged = true)
    {
        // Nothing changes when the current user already owns the draft.
        if (Draft.UserLinkId == ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId) return;

        Draft.UserLinkId = ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId;
        Draft.UserFullName = ApplicationProvider.Instance.CurrentWorkspaceManager.User.FullName;

        // Saves only when the owner actually changed and the caller asked for a save.
        if (saveIfChanged) DraftsInfosDatabase.Save(Draft);
    }

    /// <summary>
    ///     Adds a recovery date to the associated draft.
    /// </summary>
    public void AddDraftRecoveryDate()
    {
        // Each call appends the current time, so the list counts recovery attempts.
        Draft.DraftRecoveryDates.Add(DateTimeOffset.Now);
        DraftsInfosDatabase.Save(Draft);
    }

    private static void DeleteDraftAttachmentsFolderAndContent(string attachmentFolderName)
    {
        // The delete is recursive, so all attachment files go with the folder.
        new DirectoryInfo(FolderConstants.GetDraftAttachmentsFor(attachmentFolderName)).Delete(true);
    }

    /// <summary>
    ///     Updates the given <see cref="FormModel" /> with changes from the specified <see cref="DraftInfo" />.
    /// </summary>
    public static void ApplyDraftChanges(FormModel draftFormModel, DraftInfo draft, ILocalParkDB draftChangesDatabase)
    {
        // Replays the changes in stored order onto the snapshot. AddedRowGroup and the AddedRow
        // changes that follow it share caption state through tableCaptionRow and captionTableId.
        draftFormModel.LastImportedDate = draft.LastImportedDate;

        RowGroup? tableCaptionRow = null;
        var captionTableId = string.Empty;

        // Iterates over a copy, because CancelDraftChange removes entries from draft.DraftChanges
        // during the loop.
        foreach (var change in draft.DraftChanges.ToList())
        {
            if (change.ChangeType is ChangeType.ValueChanged or ChangeType.TableFilled)
            {
                // A cell or field target carries a value. A table target only records when the
                // table's filled status changed.
                if (!change.Target!.IsTable)
                {
                    if (change.Target.IsInTable)
                    {
                        // Finds the most recent table-level TableFilled change for the same table.
                        var lastDeletedTableChange = draft.DraftChanges.OrderBy(c => c.Date).LastOrDefault(c =>
                            c.ChangeType == ChangeType.TableFilled && c.Target.IsTable &&
                            c.Target.TableId == change.Target.TableId);

                        if (change.ChangeType == ChangeType.TableFilled)
                        {
                            // A cell-level TableFilled change is cancelled and deleted when there
                            // is no table-level change, or when it is newer than the latest one.
                            // Example: table-level at 10:00 and cell-level at 10:05 is cancelled;
                            // cell-level at 9:55 is applied.
                            if (lastDeletedTableChange == null ||
                                (change.Target.TableId == lastDeletedTableChange.Target.TableId &&
                                 change.Date > lastDeletedTableChange.Date))
                            {
                                CancelDraftChange(change.Target, change.SerializedValue, change.ChangeType, draft, draftChangesDatabase);
                                continue;
                            }
                        }
                    }

                    // The change date goes into Changes and the serialized value into Data, both
                    // keyed by the target.
                    draftFormModel.Changes[change.Target!] = change.Date;
                    draftFormModel.Data[change.Target!] = change.SerializedValue;
                }
                // Table filled status change
                else
                {
                    // Only the date is recorded, keyed by table id.
                    draftFormModel.TableFilledChanges[change.Target.TableId] = change.Date;
                }
            }
            else if (change.ChangeType == ChangeType.UserSignatureChanged)
            {
                draftFormModel.Changes[change.Target!] = change.Date;
                // Signature values are written to the model through the cached signature linker
                // rather than directly into Data.
                CachedSignatureLinker<object>.SetSerializedValueToModel(draftFormModel, change.Target!, change.SerializedValue);
            }
            else if (change.ChangeType is ChangeType.AddedRow or ChangeType.AddedRowGroup)
            {
                // All TableFilled changes on this row's table, at table level or cell level.
                var changesOnTable = draft.DraftChanges.Where(c =>
                    c.ChangeType == ChangeType.TableFilled &&
                    c.Target.TableId == change.Target.TableId);

                // An added row or group is cancelled when its table has cell-level TableFilled
                // changes but no table-level one.
                if (changesOnTable.LastOrDefault(c => c.Target.IsTable) == null &&
                    changesOnTable.Any(c => !c.Target.IsTable))
                {
                    CancelDraftChange(change.Target, change.SerializedValue, change.ChangeType, draft, draftChangesDatabase);
                    continue;
                }

                // A table missing from the snapshot is created empty so the new row has somewhere
                // to go.
                if (!draftFormModel.Data.Tables.TryGetValue(change.Target.TableId, out var table))
                {
                    table = [];
                    draftFormModel.Data.Tables.Add(change.Target.TableId, table);
                }

                // When the change group has a caption
                if (change.ChangeType == ChangeType.AddedRowGroup)
                {
                    // The group gets a new id, takes its caption from the serialized value, and
                    // becomes the current group for later rows of this table.
                    tableCaptionRow = new RowGroup
                    {
                        Id = Guid.NewGuid(),
                        Caption = change.SerializedValue
                    };

                    captionTableId = change.Target.TableId;
                    table.Add(tableCaptionRow);
                }
                else
                {
                    draftFormModel.Changes[change.Target!] = change.Date;

                    var tableRow = new Models.Data.Row { Id = change.Target.RowId };

                    // Rows of the same table go under the current group. Example:
                    // AddedRowGroup(T1,"A"), AddedRow(T1,r1), AddedRow(T2,r2), AddedRow(T1,r3)
                    // puts r1 under A, adds r2 to T2 and ends the group, so r3 goes to the top
                    // level of T1.
                    if (change.Target.TableId == captionTableId && tableCaptionRow is not null)
                        tableCaptionRow.Childs.Add(tableRow);
                    else
                    {
                        table.Add(tableRow);
                        tableCaptionRow = null;
                    }
                }
            }
            else if (change.ChangeType == ChangeType.RemovedRow)
            {
                // The removal date is recorded even when the table is not in the snapshot.
                draftFormModel.Changes[change.Target] = change.Date;

                if (draftFormModel.Data.Tables.TryGetValue(change.Target.TableId, out var table))
                    table.Remove(change.Target.RowId);
            }
            else if (change.ChangeType == ChangeType.AddedTag)
            {
                // Removing before inserting moves an existing tag to the front instead of
                // duplicating it.
                draftFormModel.Tags.Remove(change.SerializedValue);
                draftFormModel.Tags.Insert(0, change.SerializedValue);
                draftFormModel.TagsChanges[change.SerializedValue] = change.Date;
            }
            else if (change.ChangeType == ChangeType.RemovedTag)
            {
                draftFormModel.Tags.Remove(change.SerializedValue);
                draftFormModel.TagsChanges[change.SerializedValue] = change.Date;
            }
            else if (change.ChangeType == ChangeType.FormDateChanged)
            {
                // The date comes from the DraftInfo's current FormModelDate; only the change's
                // Date is read from the change itself.
                draftFormModel.FormDate = draft.FormModelDate;
                draftFormModel.FormDateLastChanged = change.Date;
            }
            else if (change.ChangeType == ChangeType.FormModelVersionUpgraded)
            {
                // The serialized value must parse as an int. Math.Max keeps the version from going
                // down: current 5 with a change of "3" stays 5.
                draftFormModel.FormModelVersion = Math.Max(draftFormModel.FormModelVersion, int.Parse(change.SerializedValue));
            }
            else if (change.ChangeType == ChangeType.AiDiscussionsChanged)
            {
                draftFormModel.Changes[change.Target] = change.Date;
                // The serialized value holds a list of AI discussions, which replaces the
                // discussions stored for that target.
                draftFormModel.Data.SetAiDiscussionsByTarget(
                    change.Target,
                    Park.Deserialize<List<AiDiscussion>>(change.SerializedValue));
            }
            else if (change.ChangeType == ChangeType.VisualElementWasShownOrHidden)
            {
                // The serialized value holds the hidden flag as a bool.
                var isHidden = Park.Deserialize<bool>(change.SerializedValue);
                var visualElement = draftFormModel.VisualElements.VisualElementOf(change.Target);
                // A target with no visual element is logged as a warning and skipped, and the rest
                // of the changes are still applied.
                if (visualElement is null)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("targetId", change.Target.Id);
                    parameters.Add("formId", draftFormModel.Id);
                    Logger.Log("VisualElement not found for target while applying draft changes", LogLevel.Warning, parameters);
                    continue;
                }

                visualElement.IsHidden = isHidden;
                draftFormModel.AddVisualElementChange(change.Target, change.Date);
            }
        }
    }

    /// <inheritdoc cref="ApplyDraftChanges(Obberio.Models.FormModel,Obberio.Models.Document.DraftInfo,ParkFramework.ILocalParkDB)" />
    public void ApplyDraftChanges(FormModel draftFormModel)
    {
        // Replays this controller's own draft, using its own database for any cancellations.
        ApplyDraftChanges(draftFormModel, Draft, DraftChangesDatabase);
    }

    /// <summary>
    ///     Gets all draft changes that matches the provided information.
    /// </summary>
    private static IEnumerable<DraftChange> GetDraftChangesToCancel(Target? target, string? value, ChangeType type, DraftInfo draft)
    {
        // With a target, every change of the type is matched when its target equals it, or, for a
        // row target, lies inside that row; a given value must also match. With only a value, the
        // first match alone is returned. With neither, only FormDateChanged matches, and then
        // every change of that type does.
        if (target != null)
            foreach (var draftChange in draft.DraftChanges.Where(d =>
                         d.ChangeType == type && (d.Target!.Is(target) || target.IsRow && target.ContainsCell(d.Target)) &&
                         (value == null || d.SerializedValue == value)))
                yield return draftChange;
        else
            if (value != null)
        {
            var draftChange =
                draft.DraftChanges.FirstOrDefault(d => d.ChangeType == type && d.SerializedValue == value);

            if (draftChange != null) yield return draftChange;
        }
        else

            if (type == ChangeType.FormDateChanged)
                foreach (var draftChange in draft.DraftChanges.Where(d => d.ChangeType == type))
                    yield return draftChange;
    }

    /// <inheritdoc cref="GetDraftChangesToCancel(Target?,string?,ChangeType,DraftInfo)"/>
    private IEnumerable<DraftChange> GetDraftChangesToCancel(Target? target, string? value, ChangeType type)
    {
        // Binds the static rules to this controller's draft.
        return GetDraftChangesToCancel(target, value, type, Draft);
    }

    /// <summary>
    ///     Removes all extra attachments from the draft directory.
    /// </summary>
    private void RemoveExtraAttachments()
    {
        // The file list is copied into a set first, so deleting files does not affect the
        // enumeration.
        foreach (var filePath in Directory
                     .GetFiles(FolderConstants.GetDraftAttachmentsFor(Draft.AttachmentFolderName)).ToHashSetPeak())
        {
            var fileName = Path.GetFileName(filePath);

            // A file is kept when its name contains any listed attachment id as a substring; every
            // other file in the folder is deleted.
            if (!Draft.DraftAttachments.Any(f => fileName.Contains(f)))
                File.Delete(filePath);
        }
    }

    /// <summary>
    ///     Gets the name of the attachment to save for each attachment reference during recovery.
    /// </summary>
    /// <param name="recoveryId"></param>
    /// <param name="attachmentKey"></param>
    public string GetRecoveryAttachmentName(string recoveryId, string attachmentKey)
    {
        // Example: recoveryId "r1" and key "a" give "Recovery-r1-a".
        return $"Recovery-{recoveryId}-{attachmentKey}";
    }
}
