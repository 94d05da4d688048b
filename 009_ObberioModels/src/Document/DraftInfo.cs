/*
 * Collects the state of one user's draft of a form model: who is editing, which form model and
 * company it belongs to, and the rows, changes, attachments and recovery dates gathered while
 * editing. The constructor creates every collection, so none starts null. Most collection
 * properties have no setter, so callers fill them in place. Action details can be added or cleared
 * only through the internal methods, and outside code reads them through a read-only view. Draft
 * changes, attachments, the folder name and the last change date are all kept out of the JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models.Document
{
    public class DraftInfo
    {
        public DraftInfo()
        {
            DraftRecoveryDates = new SortedSet<DateTimeOffset>();
            DraftChanges = new List<DraftChange>();
            DraftAttachments = new HashSet<string>();
            FormModelTags = new List<string>();
            ActionDetailsInternal = new List<ActionDetail>();
            RowsModifiedSinceFormWasOpened = new List<Guid>();
            // The key selector keys each erased row by its target's RowId.
            ErasedRows = new SortedListBy<ErasedRow, Guid>(t => t.Target.RowId);
            FormModelErasedRows = new FormModelErasedRows();
        }

        public string UserLinkId { get; set; }
        public string UserFullName { get; set; }
        public string CompanyId { get; set; }
        public string FormModelName { get; set; }
        public string FormModelId { get; set; }
        public string FormModelTemplateId { get; set; }
        public DateTimeOffset LastImportedDate { get; set; }
        public DateTimeOffset FormModelDate { get; set; }
        public bool CanDiscard { get; set; }
        public bool IsArchived { get; set; }
        [JsonIgnore]
        public IReadOnlyCollection<ActionDetail> ActionDetails => ActionDetailsInternal.AsReadOnly();
        [JsonProperty("ActionDetails")]
        private List<ActionDetail> ActionDetailsInternal { get; set; }

        public List<Guid> RowsModifiedSinceFormWasOpened { get; }
        public SortedListBy<ErasedRow, Guid> ErasedRows { get; }
        public FormModelErasedRows FormModelErasedRows { get; set; }
        public string ParentFormModelId { get; set; }
        public List<string> FormModelTags { get; }
        public SortedSet<DateTimeOffset> DraftRecoveryDates { get; }
        
        [JsonIgnore]
        public string AttachmentFolderName => GetAttachmentFolderName(FormModelId);

        [JsonIgnore]
        public List<DraftChange> DraftChanges { get; }

        [JsonIgnore] 
        public HashSet<string> DraftAttachments { get; }

        /// <summary>
        /// Last() throws InvalidOperationException while DraftChanges is empty, so read this only
        /// after at least one change has been added.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset LastChangeDate => DraftChanges.Last().Date;

        internal void AddActionDetail(ActionDetail actionDetail)
        {
            ActionDetailsInternal.Add(actionDetail);
        }

        internal void ClearActionDetails()
        {
            ActionDetailsInternal.Clear();
        }

        public static string GetAttachmentFolderName(string formModelId)
        {
            // For example, a form model id of abc gives draftImages_abc.
            return $"draftImages_{formModelId}";
        }
    }
}
