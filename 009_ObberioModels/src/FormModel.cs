/*
 * Holds one form as a Newtonsoft-serialized document: identity, dates, tags, links, saved results,
 * cell data and visual layout, written in a fixed property order. Most collections are created in
 * the constructor and exposed without setters, so Newtonsoft fills those instances in place when
 * reading, and each ShouldSerialize method leaves an empty one out of the JSON. Many content
 * collections have a companion map from a key to the DateTimeOffset of its last change.
 * GetAllTargetsOf turns editor elements of one type in the visual tables and fields into Data
 * targets, which the signature and autoincrement checks then look up in Data.
 */
using Newtonsoft.Json;
using Obberio.Models.Document;
using Obberio.Models.EditorElements;
using Obberio.Models.Link;
using Obberio.Models.Planification;
using Obberio.Models.VisualElements;
using Peak.Tools;
using Peak.Tools.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models
{
	public class FormModel
	{
        /// <summary>
        /// Backing fields let the Id, TemplateId and FormModelVersion setters normalize or clamp
        /// every incoming value, including values set while deserializing.
        /// </summary>
        private string _id;
        private string _templateId;
        private int _modelVersion;
		/// <summary>
		/// Creates every container up front so neither callers nor the serializer meet a null
		/// collection; keyed lists sort by the key each selector returns, and Target-keyed maps
		/// order keys with TargetEqualityComparer.Instance.
		/// </summary>
		public FormModel()
		{
			Data = new Data();
			VisualElements = new SequencedList<IVisualElement>();
			Tags = new List<string>();
			TagsChanges = new SortedDictionary<string, DateTimeOffset>();
			FormLinks = new SortedListBy<FormLink, string>(f => f.Id);
			FormLinkChanges = new SortedListBy<FormLinkChange, string>(f => f.Id);
			Changes = new SortedDictionary<Target, DateTimeOffset>(TargetEqualityComparer.Instance);
			TableFilledChanges = new SortedDictionary<string, DateTimeOffset>();
			SuggestedTagsByEditor = new Dictionary<string, List<string>>();
			SuggestedTagsForDocument = new List<string>();
			ExternalLinkFolder = new ExternalLinkFolder();
			RefExternalLinkChanges = new SortedDictionary<Guid, DateTimeOffset>();
			SavedResultsHeaders = new SortedListBy<SavedResultsHeader, Guid>(h => h.SavedResultsId);
			SavedResultsHeadersChanges = new SortedDictionary<Guid, DateTimeOffset>();
			NoProductions = new SortedListBy<NoProduction, Guid>(n => n.Id);
			NoProductionsChanges = new SortedDictionary<Guid, DateTimeOffset>();
			ArchivedInformationsObsolete = new SortedListBy<ArchivedInformation, Guid>(a => a.Id);
			ActionDetails = new SortedListBy<ActionDetail, Guid>(a => a.Id);
			DraftRecoveryDates = new SortedSet<DateTimeOffset>();
			// ErasedRowsObsolete is keyed by the row id inside each entry's Target, not by an id
			// of its own.
			ErasedRowsObsolete = new SortedListBy<ErasedRow, Guid>(t => t.Target.RowId);
			VisualElementChanges = new SortedDictionary<Target, DateTimeOffset>(TargetEqualityComparer.Instance);

			// A new model starts at 51, the same floor AddVisualElementChange lifts older models
			// to.
			FormModelVersion = 51;
		}

		#region Serialized Properties

		[JsonProperty(Order = 1)]
		public int FormModelVersion
		{
			get => _modelVersion;
			// Values below 15 are raised to 15: setting 3 stores 15, setting 60 stores 60; JSON
			// without this property leaves the constructor's 51.
			set => _modelVersion = Math.Max(value, 15); 
		}

		[JsonProperty(Order = 2)]
		public string Id
		{
			get => _id;
			// Text that parses as a GUID is stored in the form Normalize gives that Guid, so two
			// spellings of one GUID store the same string; any other text, null included, is
			// stored unchanged.
			set { if (Guid.TryParse(value, out var guid)) _id = guid.Normalize(); else { _id = value; } }
		}

		[JsonProperty(Order = 3)]
		public string TemplateId
		{
			get => _templateId;
			// Same normalization rule as Id.
			set { if (Guid.TryParse(value, out var guid)) _templateId = guid.Normalize(); else { _templateId = value; } }
		}

		[JsonProperty(Order = 4)]
		public bool IsArchived { get; set; }

		[JsonProperty(Order = 5)]
		public DateTimeOffset? ArchivedDate { get; set; }

		[JsonProperty(Order = 6)]
		public string Name { get; set; }

		[JsonProperty(Order = 7)]
		public bool FormDateHasTime { get; set; }

		[JsonProperty(Order = 8)]
		public DateTimeOffset FormDate { get; set; }

		[JsonProperty(Order = 9)]
		public DateTimeOffset FormDateLastChanged { get; set; }

		[JsonProperty(Order = 10)]
		public DateTimeOffset? DueDate { get; set; }

		[JsonProperty(Order = 11)]
		public Repeat Repeat { get; set; }

		[JsonProperty(Order = 12)]
		public DateTimeOffset DueDateAndRepeatLastModified { get; set; }

		[JsonProperty(Order = 13)]
		public FooterInformations FooterInformations { get; set; }

		[JsonProperty(Order = 14)]
		public DateTimeOffset LastImportedDate { get; set; }

		[JsonProperty(Order = 15)]
		public List<string> Tags { get; }

		[JsonProperty(Order = 16)]
		public SortedDictionary<string, DateTimeOffset> TagsChanges { get; }

		[JsonProperty(Order = 17)]
		public Dictionary<string, List<string>> SuggestedTagsByEditor { get; }

		[JsonProperty(Order = 18)]
		public List<string> SuggestedTagsForDocument { get; }

		[JsonProperty(Order = 19)]
		public SortedListBy<SavedResultsHeader, Guid> SavedResultsHeaders { get; }

		[JsonProperty(Order = 20)]
		public SortedDictionary<Guid, DateTimeOffset> SavedResultsHeadersChanges { get; }

		[JsonProperty(Order = 21)]
		public SortedListBy<NoProduction, Guid> NoProductions { get; }

		[JsonProperty(Order = 22)]
		public SortedDictionary<Guid, DateTimeOffset> NoProductionsChanges { get; }

		/// <summary>
		/// Read and written under the JSON name ArchivedInformations despite the C# name.
		/// </summary>
		[JsonProperty("ArchivedInformations", Order = 23)]
		public SortedListBy<ArchivedInformation, Guid> ArchivedInformationsObsolete { get; }

		[JsonProperty(Order = 24)]
		public SortedListBy<FormLink, string> FormLinks { get; }

		[JsonProperty(Order = 25)]
		public SortedListBy<FormLinkChange, string> FormLinkChanges { get; }

		[JsonProperty(Order = 26)]
		public ExternalLinkFolder ExternalLinkFolder { get; }

		[JsonProperty(Order = 27)]
		public SortedDictionary<Guid, DateTimeOffset> RefExternalLinkChanges { get; }

		[JsonProperty(Order = 28)]
		public Reminder Reminder { get; set; }

		[JsonProperty(Order = 29)]
		public DateTimeOffset ReminderLastModified { get; set; }

		[JsonProperty(Order = 30)]
		public SortedSet<DateTimeOffset> DraftRecoveryDates { get; }

		[JsonProperty(Order = 31)]
		public Data Data { get; }

		/// <summary>
		/// The converter handles the Target keys when this map is read and written; the same
		/// converter serves VisualElementChanges.
		/// </summary>
		[JsonProperty(Order = 32)]
		[JsonConverter(typeof(TargetKeySortedDictionaryJsonConverter<DateTimeOffset>))]
		public SortedDictionary<Target, DateTimeOffset> Changes { get; }

		[JsonProperty(Order = 33)]
		public SortedListBy<ActionDetail, Guid> ActionDetails { get; }

		[JsonProperty(Order = 34)]
		public SequencedList<IVisualElement> VisualElements { get; }

		[JsonProperty(Order = 35)]
		public SortedDictionary<string, DateTimeOffset> TableFilledChanges { get; }

		/// <summary>
		/// Written as ErasedRows; unlike the other collections it has a setter, so it can be
		/// replaced or set to null.
		/// </summary>
		[JsonProperty("ErasedRows", Order = 36)]
		public SortedListBy<ErasedRow, Guid> ErasedRowsObsolete { get; set; }

		/// <summary> Kept for backward compatibility, should not be used, use FooterInformations instead </summary>
		[JsonProperty("FooterDate", Order = 37)]
		public DateTime FooterDateObsolete { get; set; }

		/// <summary> Kept for backward compatibility, should not be used </summary>
		[JsonProperty("TemplateVersion", Order = 38)]
		public int TemplateVersionObsolete { get; set; }

		[JsonProperty(Order = 39)]
		public string[] SupportedLanguages { get; set; }

		[JsonProperty(Order = 40)]
		public Dictionary<string, string> FormNameTranslations { get; set; }

        [JsonProperty(Order = 41)]
        public bool IncludeAiWarning { get; set; }

		[JsonProperty(Order = 42)]
        public DateTimeOffset? StartDueDate { get; set; }

		[JsonProperty(Order = 43)]
        public DateTimeOffset? ReadOnlyUntilDate { get; set; }

		[JsonProperty(Order = 44)]
		[JsonConverter(typeof(TargetKeySortedDictionaryJsonConverter<DateTimeOffset>))]
        public SortedDictionary<Target, DateTimeOffset> VisualElementChanges { get; }

        #endregion

        #region Not Serialized Properties
        [JsonIgnore]
		public bool IsLate => DueDate < FormDate;

		[JsonIgnore]
		public bool IsVerified => SavedResultsHeaders.Count > 0;

		/// <summary>
		/// Only the newest header by Date decides; the IsVerified check avoids calling First on an
		/// empty list.
		/// </summary>
		[JsonIgnore]
		public bool IsVerifiedSatisfactory => IsVerified ? SavedResultsHeaders.OrderByDescending(h => h.Date).First().IsSatisfactory : false;

		/// <summary>
		/// Any non-null FooterInformations counts, whatever its contents.
		/// </summary>
		[JsonIgnore]
		public bool UseNewFooter => FooterInformations != null;

		[JsonIgnore]
		public bool IsInNoProduction => NoProductions.Any();

		/// <summary>
		/// Soft-deleted links are ignored, so a list holding only soft-deleted links gives false.
		/// </summary>
		[JsonIgnore]
		public bool ContainsFormLinks => FormLinks.Count > 0 ? FormLinks.Any(c => !c.IsSoftDeleted) : false;

		/// <summary>
		/// Not written to JSON and not created in the constructor, so it stays null until a caller
		/// assigns it.
		/// </summary>
		[JsonIgnore]
		public SortedListBy<ErasedRow, Guid> ErasedRowsToDiscard { get; set; }

        #endregion

        public static string GenerateNewId() => Guid.NewGuid().Normalize();

        public void CleanNotUsedSignatureHash()
        {
            // Collects the Data values of every target whose editor element is a current-user
            // Signature; nulls are dropped, and the set removes duplicates.
            var stillUsedSignatures = GetAllTargetsOf<Signature>(s => s.Type == SignatureType.CurrentUser).Select(t => Data[t]).Where(v => v != null).ToHashSetPeak();
            // Keys are copied with ToArray first, so entries are removed only after the key
            // sequence has been fully read.
            foreach (var k in Data.Signatures.Keys.Where(k => !stillUsedSignatures.Contains(k)).ToArray())
                Data.Signatures.Remove(k);
        }

        public bool HasEmptyAutoincrementKeys()
        {
            // True when any autoincrement target still has a null value in Data; every null
            // collapses into one set entry, which is enough for Any.
            var autoKeys = GetAllTargetsOf<Autoincrement>(s => s != null).Select(t => Data[t]).Where(v => v == null).ToHashSetPeak();
            return autoKeys.Any();
        }

        public bool HasUnsavedAutoincrementKeys()
        {
            // Counterpart of the check above: true when any autoincrement target already holds a
            // non-null value.
            var autoKeys = GetAllTargetsOf<Autoincrement>(s => s != null).Select(t => Data[t]).Where(v => v != null).ToHashSetPeak();
            return autoKeys.Any();
        }

        public FormModel CreateStandalone()
		{
			// Copies this model with PeakSerializer.Copy, then gives the copy a fresh normalized
			// GUID; TemplateId and all other content are kept.
			var standaloneFormModel = PeakSerializer.Copy(this);
			standaloneFormModel.Id = Guid.NewGuid().Normalize();
			return standaloneFormModel;
		}

		/// <summary>
		/// A matching table column yields one target per row, but only when Data.Tables has an
		/// entry under the table's id; each matching field yields one target. Example: 3 rows and 2
		/// matching columns give 6 targets, plus one per matching field.
		/// </summary>
		public IEnumerable<Target> GetAllTargetsOf<T>(Func<T, bool> selector)
           where T : IEditorElement
        {
            var targets = new List<Target>();
            foreach (var vTable in VisualElements.GetAllOf<VisualTable>())
            {
                if (Data.Tables.TryGetValue(vTable.Id, out var dataTable))
                {
                    Data.Row[] allRows = null;
                    foreach (var columnId in vTable.Columns.Values.Where(c => c.EditorElement is T e && selector(e)).Select(c => c.Id))
                    {
                        // Rows are copied once per table, on the first matching column, and reused
                        // for the later columns.
                        allRows ??= dataTable.Rows.ToArray();
                        targets.AddRange(allRows.Select(r => new Target(vTable.Id, r.Id, columnId)));
                    }
                }
            }

            foreach (var fieldId in VisualElements.GetAllOf<VisualField>().Where(f => f.EditorElement is T e && selector(e)).Select(f => f.Id))
                targets.Add(new Target(fieldId));

            return targets;
        }

        public FormLinkChange AddOrUpdateFormLinkChange(string linkId, DateTimeOffset dateTimeOffset)
        {
            // An existing entry keyed by linkId is updated in place; otherwise a new entry is
            // added. Either way the stored instance is returned, so callers can change it further.
            if (FormLinkChanges.TryGetValue(linkId, out FormLinkChange result))
            {
                result.FormLinkLastChanged = dateTimeOffset;
            }
            else
            {
                result = new FormLinkChange { FormLinkLastChanged = dateTimeOffset, Id = linkId };
                FormLinkChanges.Add(result);
            }

            return result;
        }

        public void AddVisualElementChange(Target target, DateTimeOffset dateTimeOffset)
        {
			// Overwrites any earlier time recorded for the same target.
			VisualElementChanges[target] = dateTimeOffset;
			// Raises the version to at least 51: a model at 40 becomes 51, one at 52 stays 52.
			FormModelVersion = Math.Max(FormModelVersion, 51);
		}


        #region Serialization Conditions

        /// <summary>
        /// Newtonsoft calls ShouldSerializeX, matched by C# member name, before writing X; these
        /// skip null or empty collections, and the constructor recreates them on load.
        /// </summary>
        public bool ShouldSerializeTags() => Tags != null && Tags.Count > 0;
		public bool ShouldSerializeFormLinks() => FormLinks != null && FormLinks.Count > 0;
		public bool ShouldSerializeFormLinkChanges() => FormLinkChanges != null && FormLinkChanges.Count > 0;
		public bool ShouldSerializeChanges() => Changes != null && Changes.Count > 0;
		public bool ShouldSerializeTableFilledChanges() => TableFilledChanges != null && TableFilledChanges.Count > 0;
		public bool ShouldSerializeSuggestedTagsByEditor() => SuggestedTagsByEditor != null && SuggestedTagsByEditor.Count > 0;
		public bool ShouldSerializeSuggestedTagsForDocument() => SuggestedTagsForDocument != null && SuggestedTagsForDocument.Count > 0;
		/// <summary>
		/// The link folder is written only when it has a link or at least one external folder.
		/// </summary>
		public bool ShouldSerializeExternalLinkFolder() => ExternalLinkFolder != null && (ExternalLinkFolder.HasLink || ExternalLinkFolder.ExternalFolders.Count > 0);
		public bool ShouldSerializeRefExternalLinkChanges() => RefExternalLinkChanges != null && RefExternalLinkChanges.Count > 0;
		public bool ShouldSerializeTagsChanges() => TagsChanges != null && TagsChanges.Count > 0;
		public bool ShouldSerializeSavedResultsHeaders() => SavedResultsHeaders != null && SavedResultsHeaders.Count > 0;
		public bool ShouldSerializeSavedResultsHeadersChanges() => SavedResultsHeadersChanges != null && SavedResultsHeadersChanges.Count > 0;
		public bool ShouldSerializeNoProductions() => NoProductions != null && NoProductions.Count > 0;
		public bool ShouldSerializeNoProductionsChanges() => NoProductionsChanges != null && NoProductionsChanges.Count > 0;
		public bool ShouldSerializeDraftRecoveryDates() => DraftRecoveryDates != null && DraftRecoveryDates.Count > 0;
		/// <summary>
		/// Named after the C# property, not its JSON name ArchivedInformations, since Newtonsoft
		/// matches by member name.
		/// </summary>
		public bool ShouldSerializeArchivedInformationsObsolete() => ArchivedInformationsObsolete != null && ArchivedInformationsObsolete.Count > 0;
		public bool ShouldSerializeActionDetails() => ActionDetails != null && ActionDetails.Count > 0;
		public bool ShouldSerializeErasedRowsObsolete() => ErasedRowsObsolete != null && ErasedRowsObsolete.Count > 0;
		public bool ShouldSerializeSupportedLanguages() => SupportedLanguages != null && SupportedLanguages.Length > 0;
        public bool ShouldSerializeVisualElementChanges() => VisualElementChanges != null && VisualElementChanges.Count > 0;

        #endregion
    }
}
