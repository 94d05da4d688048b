/*
 * Registers conflict resolvers on a ParkFramework database and merges diverging revisions of one
 * stored document into a single resolved document. SetupConflictManager must run on the database
 * before any conflict occurs, so that tags, templates, forms, link revisions, users and device
 * licenses reach the handlers below. Most handlers take the revision with the latest saved date as
 * a base and copy in each field whose own change timestamp is newer. Forms take the longest path:
 * HandleConflictForm wraps each revision, ResolveFormConflict chooses between a plain merge and a
 * fork into duplicates, and MergeForms combines values, rows, links, tags, reminders and archive
 * state through the private helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models;
using Obberio.Models.Link;
using ParkFramework;
using ParkFramework.Models;
using Obberio.Models.Document;
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Newtonsoft.Json.Linq;
using static Obberio.Models.Data;
using Peak.Tools.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FeatureFlags;
using Obberio.Models.Planification;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio;

namespace Obberio
{
	/// <summary>
    /// Defines methods for resolving conflicts
    /// </summary>
	public static class ConflictManager
	{
		/// <summary>
		/// Wires each handled entity type to its resolver on the given database. It changes only
		/// the database's resolver registry and keeps no state of its own, so calling it once per
		/// database is enough.
		/// </summary>
		public static void SetupConflictManager(IParkDB database)
		{
			// Custom merge handlers. Each one receives every conflicting revision of a document
			// and returns one ResolvedDocument.
			database.Conflicts.Resolvers.Setup<ExistingTags>(ConflictManager.HandleConflictExistingTags);
			database.Conflicts.Resolvers.Setup<TemplateModel>(ConflictManager.HandleConflictTemplates);
			database.Conflicts.Resolvers.Setup<FormModel>(ConflictManager.HandleConflictForm);
			database.Conflicts.Resolvers.Setup<LinkRevision>(ConflictManager.HandleConflictLinkRevisions);
			database.Conflicts.Resolvers.Setup<User>(ConflictManager.HandleConflictUser);
			database.Conflicts.Resolvers.Setup<DeviceLicense>(ConflictManager.HandleConflictDeviceLicense);

			// These types are merged by the framework's default resolver rather than by code in
			// this class.
			database.Conflicts.Resolvers.UseDefaultFor<DeviceProperties>();
			database.Conflicts.Resolvers.UseDefaultFor<CloudFileStorageMD5>();
			database.Conflicts.Resolvers.UseDefaultFor<SignatureResponseNotification>();
			database.Conflicts.Resolvers.UseDefaultFor<ExistingTag>();
			database.Conflicts.Resolvers.UseDefaultFor<EqualizedList>();
			database.Conflicts.Resolvers.UseDefaultFor<NotifiedFormModel>();
		}
		
		/// <summary>
		/// Folds the revisions into a new ExistingTags in ascending SavedDate order, so
		/// AddOrUpdateTags applies later saves after earlier ones. The model version becomes the
		/// largest one seen, for example 3, 5 and 4 give 5. With no revisions, the result is an
		/// empty ExistingTags with version -1.
		/// </summary>
		public static ResolvedDocument<ExistingTags> HandleConflictExistingTags(IEnumerable<ConflictedDocument<ExistingTags>> conflictedDocuments)
		{
			Park.Log("Conflict detected on ExistingTag");
			int maxModelVersion = -1;
			var lastTag = new ExistingTags();
			// The fold order matters because AddOrUpdateTags is applied cumulatively to the same
			// lastTag.
			foreach (ConflictedDocument<ExistingTags> conflict in conflictedDocuments.OrderBy(c => c.SavedDate))
			{
				lastTag.AddOrUpdateTags(conflict.Entity.Names);

				if (conflict.Entity.ExistingTagsModelVersion > maxModelVersion)
				{
					maxModelVersion = conflict.Entity.ExistingTagsModelVersion;
				}
			}
			lastTag.ExistingTagsModelVersion = maxModelVersion;

			return new ResolvedDocument<ExistingTags>(lastTag);
		}

		/// <summary>
		/// Chooses one winning template revision, copies it, then merges tag and reference-link
		/// changes from the other revisions that share its LastImportedDate. Revisions imported at
		/// a different date are discarded. The result is soft deleted if the winner or any merged
		/// revision is soft deleted.
		/// </summary>
		public static ResolvedDocument<TemplateModel> HandleConflictTemplates(IEnumerable<ConflictedDocument<TemplateModel>> conflictedDocuments)
		{
			Park.Log("Conflict detected on TemplateModel");
			// The input is materialized into a list because the winner is found by index and later
			// removed with RemoveAt. An empty input makes the indexer below throw
			// ArgumentOutOfRangeException.
			var conflictedDocumentsList = new List<ConflictedDocument<TemplateModel>>(conflictedDocuments);

			int lastFormIndex = 0;
			bool isSoftDeleted = false;
			var softDeleteDate = DateTimeOffset.MaxValue;
			// The winner is the revision with the latest LastImportedDate, with ties broken by the
			// later SavedDate. For example, (D1, s5), (D2, s1) and (D2, s3) select the third
			// revision.
			for (int i = 1; i < conflictedDocumentsList.Count; i++)
			{
				if (conflictedDocumentsList[i].Entity.LastImportedDate > conflictedDocumentsList[lastFormIndex].Entity.LastImportedDate ||
					(conflictedDocumentsList[i].Entity.LastImportedDate == conflictedDocumentsList[lastFormIndex].Entity.LastImportedDate &&
					conflictedDocumentsList[i].SavedDate > conflictedDocumentsList[lastFormIndex].SavedDate))
				{
					lastFormIndex = i;
				}
			}

			ConflictedDocument<TemplateModel> conflictedLastForm = conflictedDocumentsList[lastFormIndex];

			// The soft-delete state starts from the winner. Other revisions can only turn it on or
			// move its date earlier.
			if (conflictedLastForm.IsSoftDeleted)
			{
				isSoftDeleted = true;
				softDeleteDate = conflictedLastForm.SoftDeleteDate;
			}

			var lastTemplate = PeakSerializer.Copy<TemplateModel>(conflictedLastForm.Entity);
			// Removing the winner keeps it from being merged into its own copy in the loop below.
			conflictedDocumentsList.RemoveAt(lastFormIndex);

			// Only revisions with the same import date as the winner contribute, so a template
			// re-imported later is not mixed with content from an older import.
			foreach (ConflictedDocument<TemplateModel> conflictedDocument in conflictedDocumentsList.Where(c => c.Entity.LastImportedDate == lastTemplate.LastImportedDate))
			{
				TemplateModel currentTemplate = conflictedDocument.Entity;

				if (conflictedDocument.IsSoftDeleted)
				{
					isSoftDeleted = true;
					// The earliest soft-delete date among the soft-deleted revisions is kept, for
					// example T7 and T4 give T4.
					if (conflictedDocument.SoftDeleteDate < softDeleteDate)
					{
						softDeleteDate = conflictedDocument.SoftDeleteDate;
					}
				}

				// Tags present in Tags but missing from TagsChanges are given
				// DateTimeOffset.MinValue. They are then applied only when lastTemplate has no
				// change recorded for them. Except has already removed keys that TagsChanges
				// holds, so the Union never sees the same key twice.
				var tagWithoutLastChange = currentTemplate.Tags.Except(currentTemplate.TagsChanges.Keys).ToDictionary(t => t, t => DateTimeOffset.MinValue);
				foreach (KeyValuePair<string, DateTimeOffset> tagChange in currentTemplate.TagsChanges.Union(tagWithoutLastChange))
				{
					// Tag added or edited, if it's the same tag, take the latest change
					if (!lastTemplate.TagsChanges.ContainsKey(tagChange.Key) || lastTemplate.TagsChanges[tagChange.Key] < tagChange.Value)
					{
						// The tag is moved before the first existing tag whose recorded change is
						// later, which keeps Tags in ascending change order. For example, a(T1),
						// b(T5) plus c at T3 gives a, c, b.
						if (currentTemplate.Tags.Contains(tagChange.Key))
						{
							lastTemplate.Tags.Remove(tagChange.Key);
							int index = 0;
							for (; index < lastTemplate.Tags.Count; index++)
							{
								if (lastTemplate.TagsChanges.GetChange(lastTemplate.Tags[index]) > tagChange.Value)
								{
									break;
								}
							}
							lastTemplate.Tags.Insert(index, tagChange.Key);
						}
						else
						{
							// A newer change for a tag that the revision no longer lists means the
							// tag was removed.
							lastTemplate.Tags.Remove(tagChange.Key);
						}
						lastTemplate.TagsChanges[tagChange.Key] = tagChange.Value;
					}
				}

				// Reference-link paths are merged only when both the winner and this revision have
				// a folder with reference links.
				if (lastTemplate.ExternalLinkFolder != null && lastTemplate.ExternalLinkFolder.HasRefLink && currentTemplate.ExternalLinkFolder != null && currentTemplate.ExternalLinkFolder.HasRefLink)
				{
					foreach (KeyValuePair<Guid, DateTimeOffset> refLinkChange in currentTemplate.RefExternalLinkChanges)
					{
						// A strictly newer change copies the path onto every matching link in the
						// winner. First requires the link id to exist in this revision's
						// AllRefLinks.
						if (lastTemplate.RefExternalLinkChanges.GetChange(refLinkChange.Key) < refLinkChange.Value)
						{
							var newPath = currentTemplate.ExternalLinkFolder.AllRefLinks.First(l => l.Id == refLinkChange.Key).Path;
							lastTemplate.ExternalLinkFolder.AllRefLinks.Where(l => l.Id == refLinkChange.Key).ForEach(l => l.Path = newPath);
							lastTemplate.RefExternalLinkChanges[refLinkChange.Key] = refLinkChange.Value;
						}
					}
				}
			}

			ResolvedDocument<TemplateModel> result;
			if (isSoftDeleted)
			{
				// A soft-deleted template has its model version raised to at least 28. A higher
				// existing version is kept.
				lastTemplate.TemplateModelVersion = Math.Max(lastTemplate.TemplateModelVersion, 28);
				result = new ResolvedDocument<TemplateModel>(lastTemplate, softDeleteDate, true);
			}
			else
			{
				result = new ResolvedDocument<TemplateModel>(lastTemplate);
			}

			return result;
		}

		/// <summary>
		/// Wraps each conflicting revision with its saved date and soft-delete state so that
		/// ResolveFormConflict and MergeForms can work on one type. Resolution is delegated
		/// unchanged.
		/// </summary>
		public static ResolvedDocument<FormModel> HandleConflictForm(IEnumerable<ConflictedDocument<FormModel>> conflictedDocuments)
		{
			Logger.Log("Conflict detected on FormModel");
			var list = new List<FormModelWithSavedDate>();
			foreach (ConflictedDocument<FormModel> conflictedDocument in conflictedDocuments)
			{
				list.Add(new FormModelWithSavedDate(conflictedDocument.Entity, conflictedDocument.SavedDate, conflictedDocument.IsSoftDeleted, conflictedDocument.SoftDeleteDate));
			}

			var result = ConflictManager.ResolveFormConflict(list);

			return result;
		}

		/// <summary>
		/// Resolve conflict directly with loaded forms
		/// </summary>
		/// <param name="originalForm">Current form</param>
		/// <param name="comparedForm">Form to compare</param>
		/// <returns>Merged forms to be review by user</returns>
		public static FormModel ResolveFormModelConflict(FormModel originalForm, FormModel comparedForm) 
			=> ResolveFormConflict(new FormModelWithSavedDate[]
				{
					new FormModelWithSavedDate(originalForm, DateTimeOffset.Now, false, DateTimeOffset.MinValue),
					new FormModelWithSavedDate(comparedForm, DateTimeOffset.Now.AddSeconds(-1), false, DateTimeOffset.MinValue)
				}).Entity;
		
		/// <summary>
		/// Throws ArgumentException on an empty collection. Otherwise it decides between forking
		/// and a plain merge by counting distinct LastImportedDate values, ignoring MinValue. For
		/// example, {MinValue, D1, D1} counts one date and merges, while {D1, D2} counts two and
		/// forks into a winner plus duplicates.
		/// </summary>
		private static ResolvedDocument<FormModel> ResolveFormConflict(IReadOnlyCollection<FormModelWithSavedDate> formModelsWithSavedDate)
		{
			if (formModelsWithSavedDate.Count == 0)
			{
				throw new ArgumentException("Cannot resolve conflict on an empty collection", nameof(formModelsWithSavedDate));
			}

			bool forceForksConflictResolution = (formModelsWithSavedDate.Where(c => c.Entity.LastImportedDate != DateTimeOffset.MinValue).Select(c => c.Entity.LastImportedDate).Distinct().Count() > 1);
			FormModelWithSavedDate lastForm;
			// Stays null on the plain merge path, so the resolved document then carries no
			// duplicated forms.
			FormModel[] duplicatedForms = null;

			if (forceForksConflictResolution)
			{
				(lastForm, duplicatedForms) = ResolveMultipleImportDatesConflict(formModelsWithSavedDate);
			}
			else
			{
				lastForm = MergeForms(formModelsWithSavedDate);
			}

			// The soft-delete state comes from the merged wrapper, which MergeForms sets from the
			// latest soft-delete date it found.
			var result = new ResolvedDocument<FormModel>(lastForm.Entity, lastForm.SoftDeleteDate, lastForm.IsSoftDeleted, duplicatedForms);

			return result;
		}

		/// <summary>
		/// This conflict resolution strategy is to handle the situation where the same form is saved to the server with different LastImportedDate.
		/// One of the form will remain as the main copy, and the others are duplicated.
		/// </summary>
		/// <param name="formModelsWithSavedDate"></param>
		/// <returns></returns>
		private static (FormModelWithSavedDate LastForm, FormModel[] DuplicatedFroms) ResolveMultipleImportDatesConflict(IReadOnlyCollection<FormModelWithSavedDate> formModelsWithSavedDate)
		{
			// Only revisions holding at least one Changes entry can win or be duplicated.
			FormModelWithSavedDate[] formsWithChanges = formModelsWithSavedDate.Where(c => c.Entity.Changes.Count > 0).ToArray();

			// With no edited revision, the one with the latest LastImportedDate becomes the base.
			// The merge runs with mergeContent false, so values, tags and rows come from that base
			// alone.
			if (formsWithChanges.Length == 0)
			{
				var lastSaved = formModelsWithSavedDate.MaxBy(d => d.Entity.LastImportedDate);
				FormModelWithSavedDate winner = MergeForms(formModelsWithSavedDate, lastSaved, false);
				return (winner, null);
			}

			// A single edited revision wins outright. The others contribute only non-content data
			// such as links, dates and archive state.
			if (formsWithChanges.Length == 1)
			{
				FormModelWithSavedDate winner = MergeForms(formModelsWithSavedDate, formsWithChanges[0], false);
				return (winner, null);
			}

			// Two or more edited revisions need grouping and duplication.
			return ResolveConflictForMultipleFormsWithChanges(formModelsWithSavedDate);
		}

		private static (FormModelWithSavedDate LastForm, FormModel[] DuplicatedFroms) ResolveConflictForMultipleFormsWithChanges(IReadOnlyCollection<FormModelWithSavedDate> formModelsWithSavedDate)
		{
			// Revisions are grouped by LastImportedDate and each group is fully merged around its
			// latest save. For example, A(D1, s1), B(D1, s2) and C(D2, s3) give {A, B} with base B
			// and {C} with base C.
			var uniqueFormsFromMergedGroups = formModelsWithSavedDate
				.GroupBy(c => c.Entity.LastImportedDate)
				.Select(group => MergeForms(group, group.MaxBy(d => d.SavedDate), true))
				.ToList();

			// Only merged groups that still hold changes are candidates. If merging left none,
			// resolution stops with InvalidOperationException.
			FormModelWithSavedDate[] formsWithChangesToDuplicate = uniqueFormsFromMergedGroups.Where(c => c.Entity.Changes.Count > 0).ToArray();
			if (formsWithChangesToDuplicate.Length == 0)
			{
				throw new InvalidOperationException("Expected merged groups to retain at least one Changes entry");
			}

			// The candidate with the latest import date becomes the winner.
			var winnerCandidate = formsWithChangesToDuplicate.MaxBy(d => d.Entity.LastImportedDate);

			// All group results are merged into the winner with mergeContent false. Content stays
			// the winner's, while links, dates and archive flags are combined across groups.
			FormModelWithSavedDate lastForm = MergeForms(uniqueFormsFromMergedGroups,winnerCandidate, false);

			// The losing edited groups become separate forms that take the merged archive flag.
			// Groups without changes are not duplicated.
			FormModel[] duplicatedForms = CreateLosingFormDuplicates(formsWithChangesToDuplicate, winnerCandidate, lastForm.Entity.IsArchived);
			// Must run after the merge above, because the merge overwrites the winner's FormLinks
			// and FormLinkChanges.
			LinkWinnerAndDuplicates(lastForm.Entity, duplicatedForms);

			return (lastForm, duplicatedForms);
		}

		private static FormModel[] CreateLosingFormDuplicates(IEnumerable<FormModelWithSavedDate> formsWithChanges, FormModelWithSavedDate winner, bool isArchived)
		{
			// The winner is excluded by reference. Sorting by the new Id gives the same output
			// order for the same inputs.
			return formsWithChanges
				.Where(c => c != winner)
				.Select(c => CreateLosingFormDuplicate(c.Entity, isArchived)).OrderBy(c => c.Id)
				.ToArray();
		}

		private static FormModel CreateLosingFormDuplicate(FormModel original, bool isArchived)
		{
			// The new id is derived from the original id and the round-trip ("o") text of
			// LastImportedDate. Duplicates of the same form coming from different import dates
			// therefore get different hash inputs.
			int hashcode = (original.Id + original.LastImportedDate.ToString("o")).GetHashCodePeak();
			var newForm = PeakSerializer.Copy<FormModel>(original);
			newForm.Id = Math.Abs(hashcode).ToString();
			newForm.IsArchived = isArchived;
			// A duplicate drops links, saved result headers, due date, repeat and reminder, so
			// these remain only on the winner. Links between the winner and its duplicates are
			// added afterwards by LinkWinnerAndDuplicates.
			newForm.FormLinks.Clear();
			newForm.FormLinkChanges.Clear();

			newForm.SavedResultsHeaders.Clear();
			newForm.SavedResultsHeadersChanges.Clear();

			newForm.DueDate = null;
			newForm.Repeat = null;
			// MinValue modification dates make the cleared fields look never modified to a later
			// merge.
			newForm.DueDateAndRepeatLastModified = DateTimeOffset.MinValue;

			newForm.Reminder = null;
			newForm.ReminderLastModified = DateTimeOffset.MinValue;

			return newForm;
		}

		/// <summary>
		/// Cross-links the winner and its duplicates. The winner links to every duplicate, and each
		/// duplicate links to the winner and to every other duplicate. For example, W with D1 and
		/// D2 gives W→D1, D2; D1→D2, W; D2→D1, W.
		/// </summary>
		private static void LinkWinnerAndDuplicates(FormModel winnerForm, IReadOnlyCollection<FormModel> duplicatedForms)
		{
			// Nothing is linked when there are no duplicates.
			if (duplicatedForms.Count == 0)
			{
				return;
			}

			var forms = duplicatedForms
				.Select(f => f.ToConflictLink())
				.ToList();

			foreach ((FormLink Link, FormLinkChange Change) in forms)
			{
				// The Contains checks keep a rerun from adding the same link or change twice to
				// the winner.
				if (!winnerForm.FormLinks.Contains(Link))
				{
					winnerForm.FormLinks.Add(Link);
				}

				if (!winnerForm.FormLinkChanges.Contains(Change))
				{
					winnerForm.FormLinkChanges.Add(Change);
				}
			}

			// The winner's own link is added only after the winner loop, so the winner never links
			// to itself. The Id filter below keeps each duplicate from linking to itself.
			forms.Add(winnerForm.ToConflictLink());

			foreach (FormModel duplicate in duplicatedForms)
			{
				foreach ((FormLink Link, FormLinkChange Change) in forms.Where(l => l.Link.Id != duplicate.Id))
				{
					duplicate.FormLinks.Add(Link);

					FormLinkChange copiedChange = PeakSerializer.Copy<FormLinkChange>(Change);
					// On duplicates the link change date is set to MinValue, the oldest possible
					// time, so any dated change to that link in another revision counts as newer.
					copiedChange.FormLinkLastChanged = DateTimeOffset.MinValue;
					duplicate.FormLinkChanges.Add(copiedChange);
				}
			}
		}
		
		/// <summary>
		/// Chooses as base the revision with the strictly latest SavedDate, so the first one wins a
		/// tie, then runs the full content merge.
		/// </summary>
		private static FormModelWithSavedDate MergeForms(IReadOnlyCollection<FormModelWithSavedDate> conflictedDocuments)
		{
			FormModel latestForm = null;
			var latestSavedDate = DateTimeOffset.MinValue;
			foreach (FormModelWithSavedDate document in conflictedDocuments)
			{
				if (document.SavedDate > latestSavedDate)
				{
					latestSavedDate = document.SavedDate;
					latestForm = document.Entity;
				}
			}

			// The base wrapper omits soft-delete fields because MergeForms recomputes them from
			// all revisions.
			return MergeForms(conflictedDocuments, new FormModelWithSavedDate(latestForm, latestSavedDate), true);
		}
		
		/// <summary>
		/// Merges all revisions into a copy of lastForm's entity. A first pass over the revisions
		/// settles model version, archive and soft-delete state and the archived information and
		/// action detail lists. A second pass gathers per-target changes, form links, dates,
		/// reminders and erased rows, and merges tags, tables and external links into the copy.
		/// Afterwards rows are added, deleted and reordered, values and visibility applied, and the
		/// collected scalars written back. With mergeContent false, the values, rows, tags, table
		/// fills and visibility of lastForm are kept as they are.
		/// </summary>
		private static FormModelWithSavedDate MergeForms(IEnumerable<FormModelWithSavedDate> conflictedDocuments, FormModelWithSavedDate lastForm, bool mergeContent = true)
		{
			// All results are written to this object. The input revisions are read, although a few
			// of their version numbers are raised along the way.
			FormModel mergedFormModel = PeakSerializer.Copy<FormModel>(lastForm.Entity);

			var lastFormDateChangedDate = DateTimeOffset.MinValue; // Date of the latest change on the Date
			var lastFormDate = DateTimeOffset.MinValue;// Value of the Date property
			int lastFormModelVersion = 0;
			var lastDueDateAndRepeatChangedDate = DateTimeOffset.MinValue;
			DateTimeOffset? lastDueDate = null;
			Repeat lastRepeat = null;
			var lastReminderChangedDateOnRepeat = DateTimeOffset.MinValue;
			var lastReminderChangedDate = DateTimeOffset.MinValue;
			Reminder lastReminder = null;
			var allFormLinks = new List<FormLink>();
			// The aggregated link changes, kept in a SortedListBy keyed by link Id.
			var allFormLinkChanges = new SortedListBy<FormLinkChange, string>(c => c.Id);
			// Latest value per cell or field target, keyed with TargetEqualityComparer so that
			// equal targets from different revisions collide.
			var valuesChanged = new Dictionary<Target, DatedValue>(TargetEqualityComparer.Instance);
			var visiblityChanged = new Dictionary<Target, DatedVisibility>(TargetEqualityComparer.Instance);
			var rowUpdates = new Dictionary<Target, DatedRow>(TargetEqualityComparer.Instance);
			var tableFilled = new Dictionary<string, DateTimeOffset>();
			// Holds the IsArchived flag chosen in the first pass and is written to
			// mergedFormModel.IsArchived.
			var lastArchivedDate = false;
			bool formIsArchived = false;
			var lastSoftDeleteDate = DateTimeOffset.MinValue;
			// Starts at MaxValue to mean that no archived revision has been seen. It ends up
			// holding the ArchivedDate written to the merged form.
			var deletedRowsAncestorDate = DateTimeOffset.MaxValue;
			// The earliest ArchivedDate among archived revisions, or MaxValue when none is
			// archived. MergeRefExternalLinks uses it as a cut-off.
			var newLastSignedDate = DateTimeOffset.MaxValue;
			var draftRecoveryDates = new HashSet<DateTimeOffset>();
			SortedListBy<ArchivedInformation, Guid> newArchivedInformations = new SortedListBy<ArchivedInformation, Guid>(a => a.Id);
			SortedListBy<ActionDetail, Guid> newActionDetails = new SortedListBy<ActionDetail, Guid>(a => a.Id);

			var erasedRows = new SortedListBy<ErasedRow, Guid>(t => t.Target.RowId);
			var erasedRowsToDiscard = new SortedListBy<ErasedRow, Guid>(t => t.Target.RowId);

			foreach (FormModelWithSavedDate document in conflictedDocuments)
			{
				// The maximum version grows as revisions are visited, so the 42 threshold below
				// applies to the revisions seen so far and depends on their order.
				if (document.Entity.FormModelVersion > lastFormModelVersion)
				{
					lastFormModelVersion = document.Entity.FormModelVersion;
				}

				if (document.Entity.ArchivedDate.HasValue)
				{
					// The first archived revision seen at version 42 or above resets the MaxValue
					// marker to MinValue, so the latest ArchivedDate is searched from then on.
					if (deletedRowsAncestorDate == DateTimeOffset.MaxValue && lastFormModelVersion >= 42)
					{
						deletedRowsAncestorDate = DateTimeOffset.MinValue;
					}

					// At version 42 or above the latest archive date wins, together with that
					// revision's IsArchived. Below 42 the earliest date wins and the archived
					// flags are OR'ed. For example, archived at T1 and T3 gives T3 above the
					// threshold and T1 below it.
					if (lastFormModelVersion >= 42 && document.Entity.ArchivedDate.Value > deletedRowsAncestorDate)
					{
						deletedRowsAncestorDate = document.Entity.ArchivedDate.Value;
						lastArchivedDate = document.Entity.IsArchived;
					}
					else if (lastFormModelVersion < 42 && document.Entity.ArchivedDate.Value < deletedRowsAncestorDate)
					{
						deletedRowsAncestorDate = document.Entity.ArchivedDate.Value;
						lastArchivedDate = lastArchivedDate || document.Entity.IsArchived;
					}

					// Only revisions that are actually archived move the earliest archived date.
					if (document.Entity.IsArchived && document.Entity.ArchivedDate.Value < newLastSignedDate)
					{
						newLastSignedDate = document.Entity.ArchivedDate.Value;
					}
				}

				// The latest real soft-delete date wins, and that revision's IsSoftDeleted becomes
				// the result's state. The revision's own version is raised to at least 21, and the
				// second pass picks this up through its copy.
				if (document.SoftDeleteDate != DateTimeOffset.MinValue && document.SoftDeleteDate > lastSoftDeleteDate)
				{
					document.Entity.FormModelVersion = Math.Max(document.Entity.FormModelVersion, 21);
					lastSoftDeleteDate = document.SoftDeleteDate;
					formIsArchived = document.IsSoftDeleted;
				}

				// Archived information and action details are combined across revisions, with
				// duplicates by Id skipped.
				newArchivedInformations.AddRangeIgnoringDuplicates(document.Entity.ArchivedInformationsObsolete);
				newActionDetails.AddRangeIgnoringDuplicates(document.Entity.ActionDetails);
			}
			
			foreach (FormModelWithSavedDate document in conflictedDocuments)
			{
				// Extraction works on the object returned by PeakSerializer.Copy, because
				// ExtractChanges and ExtractFormLink raise FormModelVersion and ExtractFormLink
				// adds entries to the entity's FormLinkChanges.
				var currentDocument = PeakSerializer.Copy<FormModel>(document.Entity);

				if (mergeContent)
				{
					// Extract the last change for each target
					ExtractChanges(currentDocument, valuesChanged, visiblityChanged, rowUpdates, tableFilled);
				}
				// SavedDate is passed along so that links without a change entry can be dated by
				// the revision's save time.
				ExtractFormLink(new FormModelWithSavedDate(currentDocument, document.SavedDate), allFormLinks, allFormLinkChanges);

				// Date
				if (lastFormDateChangedDate < currentDocument.FormDateLastChanged)
				{
					lastFormDateChangedDate = currentDocument.FormDateLastChanged;
					lastFormDate = currentDocument.FormDate;
				}

				// DueDate and Repeat
				if (lastDueDateAndRepeatChangedDate < currentDocument.DueDateAndRepeatLastModified)
				{
					lastDueDateAndRepeatChangedDate = currentDocument.DueDateAndRepeatLastModified;
					lastDueDate = currentDocument.DueDate;
					lastRepeat = currentDocument.Repeat;
				}


				// Reminder
				if (lastReminderChangedDate <= currentDocument.ReminderLastModified)
				{
					lastReminderChangedDateOnRepeat = currentDocument.DueDateAndRepeatLastModified;
					lastReminderChangedDate = currentDocument.ReminderLastModified;
					lastReminder = currentDocument.Reminder;
				}

				// If the winning due date or repeat is newer than the one the reminder's revision
				// knew, its notified users are cleared. For example, a reminder from a revision
				// with T2 against a winning due date at T5 is cleared.
				if (lastReminder != null && lastDueDateAndRepeatChangedDate > lastReminderChangedDateOnRepeat)
				{
					lastReminder.NotifiedUsers.Clear();
				}

				// Erased rows are accumulated without repeats. Entries listed in
				// ErasedRowsToDiscard are removed after the loop.
				if (currentDocument.ErasedRowsObsolete.Any())
				{
					//Add Erased Rows
					IEnumerable<ErasedRow> notContainedErasedRows = currentDocument.ErasedRowsObsolete.Where(e => !erasedRows.Contains(e));
					erasedRows.AddRange(notContainedErasedRows);
				}

				if (document.Entity.ErasedRowsToDiscard != null)
				{
					IEnumerable<ErasedRow> notContainedErasedRowsToDiscard = document.Entity.ErasedRowsToDiscard.Where(e => !erasedRowsToDiscard.Contains(e));
					erasedRowsToDiscard.AddRange(notContainedErasedRowsToDiscard);
				}

				// Picks up versions raised on the copy by ExtractChanges and ExtractFormLink.
				if (currentDocument.FormModelVersion > lastFormModelVersion)
				{
					lastFormModelVersion = currentDocument.FormModelVersion;
				}

				// Combine the draft recovery dates from the document into the
				// set of dates where a conflict was resolved automatically.
				draftRecoveryDates.AddRange(document.Entity.DraftRecoveryDates);
				
				FormModel lastDocumentData = currentDocument;

				// The merge steps run when the two objects are different references.
				if (mergedFormModel != lastDocumentData)
				{
					if (mergeContent)
					{
						// Tags and table fills are content and are skipped when only metadata is
						// merged.
						MergeTags(mergedFormModel, lastDocumentData);
						MergeTableFillerData(mergedFormModel, lastDocumentData);
					}
					// Passes the first-pass archive flag and earliest archived date so that
					// reference-link changes made after archiving can be held back.
					MergeRefExternalLinks(mergedFormModel, lastDocumentData, lastArchivedDate, newLastSignedDate);
					// Saved result headers and no-production entries are merged per Guid, with the
					// newer change date winning.
					MergeChangeTrackedItems(mergedFormModel.SavedResultsHeaders, mergedFormModel.SavedResultsHeadersChanges, lastDocumentData.SavedResultsHeaders, lastDocumentData.SavedResultsHeadersChanges, s => s.SavedResultsId);
					MergeChangeTrackedItems(mergedFormModel.NoProductions, mergedFormModel.NoProductionsChanges, lastDocumentData.NoProductions, lastDocumentData.NoProductionsChanges, n => n.Id);
					MergeExternalLinkFolders(mergedFormModel.ExternalLinkFolder, mergedFormModel.FormLinkChanges, lastDocumentData.ExternalLinkFolder, lastDocumentData.FormLinkChanges);

					// Signatures are copied key by key without dates, so the last revision in
					// iteration order wins a shared key.
					lastDocumentData.Data.Signatures.ForEach(s => mergedFormModel.Data.Signatures[s.Key] = s.Value);
				}
			}

			var hasChanged = false;
			// Discarded rows are removed from the erased set. hasChanged still forces the version
			// raise below even if the set ends up empty.
			foreach (ErasedRow discardedRow in erasedRowsToDiscard)
			{
				if (erasedRows.Contains(discardedRow))
				{
					erasedRows.Remove(discardedRow);
					hasChanged = true;
				}
			}

			// Notified users are gathered from every revision whose due-date change is at least as
			// recent as the winner's and whose reminder matches according to
			// ConflictReminderEqualityComparer.
			if (lastReminder != null)
			{
				foreach (FormModelWithSavedDate document in conflictedDocuments)
				{
					if (lastDueDateAndRepeatChangedDate <= document.Entity.DueDateAndRepeatLastModified && ConflictReminderEqualityComparer.Instance.Equals(lastReminder, document.Entity.Reminder))
					{
						lastReminder.NotifiedUsers.AddRange(document.Entity.Reminder.NotifiedUsers);
					}
				}
			}

			if (mergeContent)
			{
				// Added rows go in first, so that deleted-row handling can see them and restore
				// rows whose cells changed after deletion.
				ApplyAddedRows(mergedFormModel, conflictedDocuments, rowUpdates);
				ApplyDeletedRows(mergedFormModel, conflictedDocuments, rowUpdates, valuesChanged);
				
				// Values are written after the rows exist, because the Data indexer can fail for a
				// missing row or table.
				foreach ((Target target, DatedValue value) in valuesChanged)
				{
					try
					{
						mergedFormModel.Data[target] = value.Value;
						mergedFormModel.Data.SetAiDiscussionsByTarget(target, value.AiDiscussions);
					}
					catch (InvalidOperationException e) when ((e.Message.Contains("The rowId") || e.Message.Contains("The tableId")) && e.Message.Contains("doesn't exists"))
					{
						//This is a workaround to bypass a bug that was present for more than a year
						//When adding a new transcribed signature on a visible table in a form, the ID of the new signatures was instead the ID if the visible table
						
						Signature signature = mergedFormModel.VisualElements.EditorOf(target) as Signature;
						
						// The change is dropped only for a text-field signature or a table that
						// was filled in some revision. Any other missing row or table error is
						// rethrown.
						if ((signature is not null && signature.Type == SignatureType.TextField) || tableFilled.ContainsKey(target.TableId))
						{
							mergedFormModel.Changes.Remove(target);
							continue;
						}
						
						throw;
					}
					
					
					// The Changes entry records the winning date so that later merges compare
					// against it.
					mergedFormModel.Changes[target] = value.Date;
				}

				// Row order is compacted only after all insertions and restorations are done.
				OrderRows(mergedFormModel);

				// Apply visibility changes (includes those carried by Changes entries)
				if (FeatureFlagsManager.Instance.IsFeatureEnabled("ConflictResolutionForShowHide"))
				{
					// A target with no visual element in the merged form is logged and skipped
					// rather than stopping the merge.
					foreach (var (target, change) in visiblityChanged)
					{
						var visualElement = mergedFormModel.VisualElements.VisualElementOf(target);
						if (visualElement is null)
						{
							var properties = new Dictionary<string, string>();
							properties.Add("targetId", target.Id);
							properties.Add("formId", mergedFormModel.Id);
							Logger.Log("VisualElement not found for target during conflict resolution", LogLevel.Error, properties);
						}
						else
						{
							visualElement.IsHidden = change.IsHidden;
							mergedFormModel.AddVisualElementChange(target, change.Date);
						}
					}
				}
			}

			// Targets claimed by more than one active link are resolved before the lists are
			// installed on the result.
			RemoveDuplicateFormLinkTargets(allFormLinks, allFormLinkChanges);

			// The aggregated collections replace the base's own lists instead of being appended to
			// them.
			mergedFormModel.CleanNotUsedSignatureHash();
			mergedFormModel.FormLinks.Clear();
			mergedFormModel.FormLinks.AddRange(allFormLinks);
			mergedFormModel.FormLinkChanges.Clear();
			mergedFormModel.FormLinkChanges.AddRange(allFormLinkChanges);
			mergedFormModel.ArchivedInformationsObsolete.Clear();
			mergedFormModel.ArchivedInformationsObsolete.AddRange(newArchivedInformations);
			mergedFormModel.ActionDetails.Clear();
			mergedFormModel.ActionDetails.AddRange(newActionDetails);

			mergedFormModel.FormDate = lastFormDate;
			mergedFormModel.FormDateLastChanged = lastFormDateChangedDate;

			mergedFormModel.DueDate = lastDueDate;
			mergedFormModel.Repeat = lastRepeat;
			mergedFormModel.DueDateAndRepeatLastModified = lastDueDateAndRepeatChangedDate;

			mergedFormModel.Reminder = lastReminder;
			mergedFormModel.ReminderLastModified = lastReminderChangedDate;

			// Writes the first-pass archive flag, the highest model version seen and the
			// erased-row state onto the result.
			mergedFormModel.IsArchived = lastArchivedDate;
			mergedFormModel.FormModelVersion = lastFormModelVersion;
			// Any erased-row content raises the version to at least 37.
			if (erasedRows.Count > 0 || hasChanged)
			{
				mergedFormModel.FormModelVersion = Math.Max(mergedFormModel.FormModelVersion, 37);
				mergedFormModel.ErasedRowsObsolete = erasedRows;
			}
			if (erasedRowsToDiscard.Count > 0)
			{
				mergedFormModel.ErasedRowsToDiscard = erasedRowsToDiscard;
			}
			// ArchivedDate is written only when a real date was found. MaxValue means that no
			// revision was archived, and MinValue that the reset happened without a later date.
			if (deletedRowsAncestorDate != DateTimeOffset.MinValue && deletedRowsAncestorDate != DateTimeOffset.MaxValue)
			{
				mergedFormModel.ArchivedDate = deletedRowsAncestorDate;
			}

			// The recovery dates are the union from all revisions and replace the base's list only
			// when not empty.
			if (draftRecoveryDates.Count > 0)
			{
				mergedFormModel.DraftRecoveryDates.Clear();
				mergedFormModel.DraftRecoveryDates.AddRange(draftRecoveryDates);
			}

			// Keeps the base revision's SavedDate and reports the soft-delete state found in the
			// first pass.
			return new FormModelWithSavedDate(mergedFormModel, lastForm.SavedDate, formIsArchived, lastSoftDeleteDate);
		}

		/// <summary>
		/// Pairs a form link with a date.
		/// </summary>
		private class DatedFormLink
		{
			public DatedFormLink(DateTimeOffset date, FormLink formLink)
			{
				Date = date;
				FormLink = formLink;
			}
			public DateTimeOffset Date { get; private set; }
			public FormLink FormLink { get; private set; }
		}

		/// <summary>
		/// Latest value, change date and AI discussions of one target, as gathered by
		/// ExtractChanges.
		/// </summary>
		private class DatedValue
		{
			public DatedValue()
			{
			}

			public DatedValue(DateTimeOffset date)
			{
				Date = date;
			}

			public DatedValue(string value, DateTimeOffset date)
			{
				Value = value;
				Date = date;
			}

			public string Value { get; set; }
			public DateTimeOffset Date { get; set; }
			public List<AiDiscussion> AiDiscussions { get; set; }
		}

		/// <summary>
		/// A form revision with its save time and soft-delete state. The two-argument constructor
		/// leaves IsSoftDeleted false and SoftDeleteDate at default, which equals
		/// DateTimeOffset.MinValue.
		/// </summary>
		private class FormModelWithSavedDate
		{
			public FormModelWithSavedDate(FormModel entity, DateTimeOffset savedDate)
			{
				this.Entity = entity;
				this.SavedDate = savedDate;
			}

			public FormModelWithSavedDate(FormModel entity, DateTimeOffset savedDate, bool isSoftDeleted, DateTimeOffset softDeleteDate) : this(entity, savedDate)
			{
				this.IsSoftDeleted = isSoftDeleted;
				this.SoftDeleteDate = softDeleteDate;
			}

			public FormModel Entity { get; private set; }
			public DateTimeOffset SavedDate { get; private set; }
			public bool IsSoftDeleted { get; private set; }
			public DateTimeOffset SoftDeleteDate { get; private set; }
		}

		/// <summary>
		/// Latest hidden state of one visual element and the date of that change.
		/// </summary>
		private class DatedVisibility
		{
			public DatedVisibility(DateTimeOffset date, bool isHidden)
			{
				Date = date;
				IsHidden = isHidden;
			}

			public DateTimeOffset Date { get; set; }
			public bool IsHidden { get; set; }
		}
		/// <summary>
		/// Latest known state of a row across revisions and when it was reached.
		/// </summary>
		private class DatedRow
		{
			public enum State
			{
				New,
				Deleted
			}
			public DatedRow()
			{
			}

			public DatedRow(State state, DateTimeOffset date)
			{
				CurrentState = state;
				Date = date;
			}

			public State CurrentState { get; set; }
			public DateTimeOffset Date { get; set; }

			/// <summary>
			/// A row counts as New when the revision's table holds it, and as Deleted when the
			/// table or the row is absent.
			/// </summary>
			public static State GetState(FormModel model, Target target)
			{
				if (!model.Data.Tables.TryGetValue(target.TableId, out Table table) || !table.Contains(target.RowId))
				{
					return State.Deleted;
				}

				return State.New;
			}
		}

		/// <summary>
		/// Keeps the revision with the latest SavedDate as base and merges signatures per
		/// UserLinkId across the others, keeping the earliest signature for each user. For example,
		/// a base signature at T5 and another revision's at T3 for the same user leave T3.
		/// </summary>
		public static ResolvedDocument<LinkRevision> HandleConflictLinkRevisions(IEnumerable<ConflictedDocument<LinkRevision>> conflictedDocuments)
		{
			Park.Log("Conflict detected on LinkRevision");
			ConflictedDocument<LinkRevision> lastConflictedLinkRevision = conflictedDocuments.PeakMaxBy(c => c.SavedDate);
			var lastLinkRevision = PeakSerializer.Copy<LinkRevision>(lastConflictedLinkRevision.Entity);

			// The base is excluded by reference so that it is not merged into its own copy.
			foreach (ConflictedDocument<LinkRevision> conflictedLinkRevision in conflictedDocuments.Where(c => c != lastConflictedLinkRevision))
			{
				foreach(LinkRevision.LinkSignature lastSignature in conflictedLinkRevision.Entity.Signatures)
				{
					LinkRevision.LinkSignature signature = lastLinkRevision.Signatures.FirstOrDefault(s => s.UserLinkId == lastSignature.UserLinkId);

					if (signature == null)
					{
						// A signature from a user the base does not have is added as it is.
						lastLinkRevision.Signatures.Add(lastSignature);
					}
					else if (lastSignature.Date < signature.Date)
					{
						lastLinkRevision.Signatures.Remove(signature);
						lastLinkRevision.Signatures.Add(lastSignature);
					}
				}
			}

			return new ResolvedDocument<LinkRevision>(lastLinkRevision);
		}
		
		/// <summary>
		/// Keeps the revision with the latest SavedDate as base and lets each other revision
		/// overwrite a field when that field's own LastModified is strictly newer. Companies and
		/// missing properties are combined, and soft-delete state moves to the latest real
		/// soft-delete date.
		/// </summary>
		public static ResolvedDocument<User> HandleConflictUser(IEnumerable<ConflictedDocument<User>> conflictedDocuments)
		{
			Park.Log("Conflict detected on User");
			ConflictedDocument<User> lastConflictedDocument = conflictedDocuments.PeakMaxBy(c => c.SavedDate);
			var lastUser = PeakSerializer.Copy<User>(lastConflictedDocument.Entity);
			
			// Signature ties are measured against the base's save time. This value is never
			// updated, so each tying revision saved no earlier than the base replaces the
			// signature again.
			var lastSignatureDate = lastConflictedDocument.SavedDate;

			bool isSoftDeleted = lastConflictedDocument.IsSoftDeleted;
			var softDeleteDate = lastConflictedDocument.SoftDeleteDate;

			foreach (ConflictedDocument<User> conflictedDocument in conflictedDocuments.Where(c => c != lastConflictedDocument))
			{
				// A later real soft-delete date replaces the current one along with who deleted
				// the user. The soft-deleted flag can only become true, never false.
				if (conflictedDocument.SoftDeleteDate != DateTimeOffset.MinValue && conflictedDocument.SoftDeleteDate > softDeleteDate)
				{
					softDeleteDate = conflictedDocument.SoftDeleteDate;
					isSoftDeleted = isSoftDeleted || conflictedDocument.IsSoftDeleted;
					// This raise lands on the revision's entity before the version check at the
					// end of the same iteration, so lastUser ends at 13 or more.
					conflictedDocument.Entity.UserModelVersion = Math.Max(conflictedDocument.Entity.UserModelVersion, 13);

					lastUser.UserSoftDeletedByUserLinkId = conflictedDocument.Entity.UserSoftDeletedByUserLinkId;
					lastUser.UserSoftDeletedByUserCompanyId = conflictedDocument.Entity.UserSoftDeletedByUserCompanyId;
				}
				
				if (conflictedDocument.Entity.PasswordLastModified > lastUser.PasswordLastModified)
				{
					lastUser.Password = conflictedDocument.Entity.Password;
					lastUser.PasswordLastModified = conflictedDocument.Entity.PasswordLastModified;
				}
				
				if (conflictedDocument.Entity.IsNestUserLastModified > lastUser.IsNestUserLastModified)
				{
					lastUser.IsNestUser = conflictedDocument.Entity.IsNestUser;
					lastUser.IsNestUserLastModified = conflictedDocument.Entity.IsNestUserLastModified;
				}

				if (conflictedDocument.Entity.PermissionsLastModified > lastUser.PermissionsLastModified)
				{
					lastUser.Permissions = conflictedDocument.Entity.Permissions;
					lastUser.PermissionsLastModified = conflictedDocument.Entity.PermissionsLastModified;
				}

				if (conflictedDocument.Entity.SignatureLastModified > lastUser.SignatureLastModified ||
					(conflictedDocument.Entity.SignatureLastModified == lastUser.SignatureLastModified && conflictedDocument.SavedDate >= lastSignatureDate))
				{
					lastUser.Signature = conflictedDocument.Entity.Signature;
					lastUser.SignatureLastModified = conflictedDocument.Entity.SignatureLastModified;
					lastUser.SignatureChangedByAdditionalData = conflictedDocument.Entity.SignatureChangedByAdditionalData;
					lastUser.SignatureChangedByDeviceId = conflictedDocument.Entity.SignatureChangedByDeviceId;
					lastUser.SignatureChangedByDeviceName = conflictedDocument.Entity.SignatureChangedByDeviceName;
				}

				// While LinkId still equals Username it is taken from each next revision. Once it
				// differs, it is kept.
				if (lastUser.LinkId == lastUser.Username)
				{
					lastUser.LinkId = conflictedDocument.Entity.LinkId;
				}

				if (conflictedDocument.Entity.UsernameLastModified > lastUser.UsernameLastModified)
				{
					lastUser.UsernameLastModified = conflictedDocument.Entity.UsernameLastModified;
					lastUser.Username = conflictedDocument.Entity.Username;
				}
				
				if (conflictedDocument.Entity.FullNameLastModified > lastUser.FullNameLastModified)
				{
					lastUser.FullNameLastModified = conflictedDocument.Entity.FullNameLastModified;
					lastUser.FullName = conflictedDocument.Entity.FullName;
				}
				
				if (conflictedDocument.Entity.EmailNotificationLastModified > lastUser.EmailNotificationLastModified)
				{
					lastUser.EmailNotification = conflictedDocument.Entity.EmailNotification;
					lastUser.EmailNotificationLastModified = conflictedDocument.Entity.EmailNotificationLastModified;
				}

				if (conflictedDocument.Entity.SsoSubjectIdLastModified > lastUser.SsoSubjectIdLastModified)
				{
					lastUser.SsoSubjectId = conflictedDocument.Entity.SsoSubjectId;
					lastUser.SsoSubjectIdLastModified = conflictedDocument.Entity.SsoSubjectIdLastModified;
				}
				
				if (conflictedDocument.Entity.IsSsoExemptLastModified > lastUser.IsSsoExemptLastModified)
				{
					lastUser.IsSsoExempt = conflictedDocument.Entity.IsSsoExempt;
					lastUser.IsSsoExemptLastModified = conflictedDocument.Entity.IsSsoExemptLastModified;
				}
				
				// A missing Id is filled from the first revision that has one.
				if (lastUser.Id == null)
				{
					lastUser.Id = conflictedDocument.Entity.Id;
				}

				if (conflictedDocument.Entity.UserModelVersion > lastUser.UserModelVersion)
				{
					lastUser.UserModelVersion = conflictedDocument.Entity.UserModelVersion;
				}

				// Companies are added if not already present, so the result is their union.
				foreach (User.Company company in conflictedDocument.Entity.Companies.Where(company => !lastUser.Companies.Contains(company)))
				{
					lastUser.Companies.Add(company);
				}

				foreach (KeyValuePair<string, JToken> missingProperty in conflictedDocument.Entity.MissingProperties)
				{
					// TryAdd keeps the base's value when both revisions hold the same missing
					// property.
					lastUser.MissingProperties.TryAdd(missingProperty.Key, missingProperty.Value);
				}
			}

			return new ResolvedDocument<User>(lastUser, softDeleteDate, isSoftDeleted);
		}
		
		/// <summary>
		/// Keeps the revision with the latest SavedDate as base, takes the license limit with the
		/// newest change date and merges devices per device key by change date. Devices beyond the
		/// limit are trimmed at the end.
		/// </summary>
		public static ResolvedDocument<DeviceLicense> HandleConflictDeviceLicense(IEnumerable<ConflictedDocument<DeviceLicense>> conflictedDocuments)
		{
			Park.Log("Conflict detected on DeviceLicense");
			ConflictedDocument<DeviceLicense> lastConflictedDocument = conflictedDocuments.PeakMaxBy(c => c.SavedDate);
			var lastDeviceLicense = PeakSerializer.Copy<DeviceLicense>(lastConflictedDocument.Entity);

			foreach (ConflictedDocument<DeviceLicense> conflictedDocument in conflictedDocuments.Where(c => c != lastConflictedDocument))
			{
				if (conflictedDocument.Entity.MaximumLicensesNumberChangedDate > lastDeviceLicense.MaximumLicensesNumberChangedDate)
				{
					lastDeviceLicense.MaximumLicensesNumber = conflictedDocument.Entity.MaximumLicensesNumber;
					lastDeviceLicense.MaximumLicensesNumberChangedDate = conflictedDocument.Entity.MaximumLicensesNumberChangedDate;
				}

				foreach (KeyValuePair<string, DateTimeOffset> deviceChange in conflictedDocument.Entity.DevicesChanges)
				{
					// A device unknown to the base is added if this revision lists it. Its change
					// date is recorded in both cases, so a later removal in another revision can
					// be compared against it.
					if (!lastDeviceLicense.DevicesChanges.TryGetValue(deviceChange.Key, out DateTimeOffset lastChange))
					{
						if (conflictedDocument.Entity.Devices.Contains(deviceChange.Key))
						{
							lastDeviceLicense.Devices.Add(deviceChange.Key);
						}
						lastDeviceLicense.DevicesChanges[deviceChange.Key] = deviceChange.Value;
					}
					else if (deviceChange.Value > lastChange)
					{
						// Device added or removed with latest change
						if (conflictedDocument.Entity.Devices.Contains(deviceChange.Key))
						{
							lastDeviceLicense.Devices.Add(deviceChange.Key);
						}
						else
						{
							lastDeviceLicense.Devices.Remove(deviceChange.Key);
						}
						lastDeviceLicense.DevicesChanges[deviceChange.Key] = deviceChange.Value;
					}
				}
			}

			// Remove devices over the license limit
			if (lastDeviceLicense.Devices.Count > lastDeviceLicense.MaximumLicensesNumber)
			{
				// Trimming runs after every revision is merged, so devices added by several
				// revisions are counted together.
				lastDeviceLicense.RemoveLicensesOverLimit();
			}

			return new ResolvedDocument<DeviceLicense>(lastDeviceLicense);
		}

		/// <summary>
		/// Rebuilds in currentTable the chain of row groups that contains rowId in restoreTable,
		/// from the outermost group down, creating each missing group with the same Id and Caption.
		/// It returns the innermost group, which is the container the row should go into.
		/// </summary>
		private static RowGroup CreateMissingRowGroups(Table restoreTable, Table currentTable, Guid rowId)
		{
			RowGroup newRowGroup = null;

			// Ancestor ids come outermost first, so each group is created inside its parent.
			Guid[] rowGroupIds = GetRowGroupAncestorIds(restoreTable, rowId);
			IRowContainer currentRowGroupContainer = currentTable;
			IRowContainer restoreRowGroupContainer = restoreTable;
			foreach (Guid rowGroupId in rowGroupIds)
			{
				newRowGroup = currentTable.GetRowGroup(rowGroupId);
				if (newRowGroup == null)
				{
					// The insert position is the group's position among its parent's rows in the
					// restore table.
					int insertIndex = ((SortedList<int, IRow>)restoreRowGroupContainer.SequencedRows).Values.IndexOf(r => r.Id == rowGroupId);
					RowGroup rowGroup = restoreTable.GetRowGroup(rowGroupId);
					newRowGroup = new RowGroup { Id = rowGroupId, Caption = rowGroup.Caption };
					currentRowGroupContainer.Insert(insertIndex, newRowGroup);
					// The restore side steps into the same group so the next level's position is
					// looked up in the matching parent.
					restoreRowGroupContainer = rowGroup;
				}
				else
				{
					restoreRowGroupContainer = restoreTable.GetRowGroup(rowGroupId);
				}

				// The current side follows the created or existing group. With A outer and B
				// inner, B is created inside A.
				currentRowGroupContainer = newRowGroup;
			}

			return newRowGroup;
		}

		/// <summary>
		/// Returns the ids of the groups enclosing rowId, outermost first. For a table without row
		/// groups it returns null.
		/// </summary>
		private static Guid[] GetRowGroupAncestorIds(Table table, Guid rowId)
		{
			if (!table.HasRowGroup)
			{
				return null;
			}

			var ancestorIds = new List<Guid>();
			// The recursion appends ids from the innermost group outward, which the Reverse turns
			// around.
			CollectRowGroupAncestorIds(table, rowId, ancestorIds);
			ancestorIds.Reverse();
			return ancestorIds.ToArray();
		}

		/// <summary>
		/// Searches a container depth first and returns true once rowId is found. A container with
		/// row groups is treated as holding only RowGroup entries, while one without is treated as
		/// holding only Row entries; Cast throws InvalidCastException otherwise. Ids are added
		/// while unwinding, so a row in B inside A yields B, A.
		/// </summary>
		private static bool CollectRowGroupAncestorIds(IRowContainer container, Guid rowId, List<Guid> guids)
		{
			if (container.HasRowGroup)
			{
				foreach (RowGroup rowGroup in ((SortedList<int, IRow>)container.SequencedRows).Values.Cast<RowGroup>())
				{
					if (CollectRowGroupAncestorIds(rowGroup, rowId, guids))
					{
						guids.Add(rowGroup.Id);
						return true;
					}
				}
			}
			else
			{
				return ((SortedList<int, IRow>)container.SequencedRows).Values.Cast<Row>().Any(row => rowId == row.Id);
			}

			return false;
		}

		/// <summary>
		/// Adds one revision's changes to the running aggregates. Table fills are processed first,
		/// because a table filled later voids earlier row and cell changes in it. Then row changes
		/// are reduced to their latest state and other targets to their latest value, and
		/// visibility is read when the flag is on. The results depend on the order in which
		/// MergeForms passes the revisions, because the aggregates carry what earlier ones set.
		/// </summary>
		private static void ExtractChanges(FormModel conflictedFormModel, Dictionary<Target, DatedValue> changesWithValue, Dictionary<Target, DatedVisibility> aggregatedVisualElementChanges, Dictionary<Target, DatedRow> rowUpdates, Dictionary<string, DateTimeOffset> tableFilled)
		{
			var ignoreTableIds = new HashSet<string>();

			foreach ((string filledTableId, DateTimeOffset tableFilledDate) in conflictedFormModel.TableFilledChanges)
			{
				if (tableFilled.TryGetValue(filledTableId, out DateTimeOffset currentTableFilledDate))
				{
					// This revision filled the table later than any revision seen so far. Earlier
					// row updates in it become Deleted at the fill date, and earlier cell values
					// are dropped.
					if (currentTableFilledDate < tableFilledDate)
					{
						tableFilled[filledTableId] = tableFilledDate;

						// Invalidate any changes that were made before the table was filled
						foreach (Target target in rowUpdates.Keys.Where(t => t.TableId == filledTableId).ToList())
						{
							rowUpdates[target] = new DatedRow(DatedRow.State.Deleted, tableFilledDate);
						}

						foreach (var target in changesWithValue.Keys.Where(t => t.IsCell && t.TableId == filledTableId).ToList())
						{
							changesWithValue.Remove(target);
						}

						// A fill that overrides an earlier one raises the version to at least 30.
						conflictedFormModel.FormModelVersion = Math.Max(conflictedFormModel.FormModelVersion, 30);
					}
					else if (currentTableFilledDate == tableFilledDate)
					{
						// An equal fill date leaves the aggregates alone and only raises the
						// version to at least 33.
						conflictedFormModel.FormModelVersion = Math.Max(conflictedFormModel.FormModelVersion, 33);
					}
					else
					{
						// The table was filled later in another document, the changes of this one are outdated
						ignoreTableIds.Add(filledTableId);
					}
				}
				else
				{
					// The first fill seen for this table invalidates earlier row and cell changes
					// the same way. This revision's own changes come later and can still win by
					// date.
					tableFilled.Add(filledTableId, tableFilledDate);

					// Invalidate any changes that were made before the table was filled
					foreach (Target target in rowUpdates.Keys.Where(t => t.TableId == filledTableId).ToList())
					{
						rowUpdates[target] = new DatedRow(DatedRow.State.Deleted, tableFilledDate);
					}

					foreach (var target in changesWithValue.Keys.Where(t => t.IsCell && t.TableId == filledTableId).ToList())
					{
						changesWithValue.Remove(target);
					}
				}
			}

			// Tables filled in other revisions but not in this one are also ignored. Their changes
			// here are treated as older than the fill.
			ignoreTableIds.UnionWith(tableFilled.Keys.Except(conflictedFormModel.TableFilledChanges.Keys));

            foreach ((Target target, DateTimeOffset change) in conflictedFormModel.Changes)
			{
				if (target.IsRow)
				{
					if (ignoreTableIds.Contains(target.TableId))
					{
						// Ignore changes that were made before the table was filled
						rowUpdates[target] = new DatedRow(DatedRow.State.Deleted, tableFilled[target.TableId]);
					}
					else if (rowUpdates.TryGetValue(target, out DatedRow row))
					{
						// If there's already a change to this row, we take the latest one
						if (row.Date < change)
						{
							row.Date = change;
							row.CurrentState = DatedRow.GetState(conflictedFormModel, target);
						}
					}
					else
					{
						// No conflict yet for this row, so we add it
						rowUpdates.Add(target, new DatedRow(DatedRow.GetState(conflictedFormModel, target), change));
					}
				}

				// Ignore cells that were made before the table was filled
				else if (!target.IsCell || !ignoreTableIds.Contains(target.TableId))
				{
					// Otherwise we only considered Cell changes now
					if (changesWithValue.TryGetValue(target, out DatedValue datedValue))
					{
						// Cell was already changed before
						if (datedValue.Date < change)
						{
							datedValue.Date = change;
							datedValue.Value = conflictedFormModel.Data[target];
							datedValue.AiDiscussions = conflictedFormModel.Data.GetAiDiscussionsByTarget(target);
						}
					}
					else
					{
						// Cell appears to be changed for the first time in this conflict resolution
						changesWithValue.Add(target, new DatedValue(conflictedFormModel.Data[target], change){AiDiscussions = conflictedFormModel.Data.GetAiDiscussionsByTarget(target)});
					}
				}
			}

			// visibility changes (Not going to bump version for not used visibility changes on Tables/Rows/Cells)
			if (FeatureFlagsManager.Instance.IsFeatureEnabled("ConflictResolutionForShowHide"))
			{
				// Records the element's current IsHidden under the change date. Per target the
				// newest date wins, and an older one never replaces a newer one.
				foreach (var (target, date) in conflictedFormModel.VisualElementChanges)
				{
					var visualElement = conflictedFormModel.VisualElements.VisualElementOf(target);
					if (visualElement is null)
					{
						var properties = new Dictionary<string, string>();
						properties.Add("targetId", target.Id);
						properties.Add("formId", conflictedFormModel.Id);
						Logger.Log("VisualElement not found for target while extracting changes", LogLevel.Error, properties);
						continue;
					}
					
					var isHidden = visualElement.IsHidden;
					if (aggregatedVisualElementChanges.TryGetValue(target, out DatedVisibility visiblityTargetChange))
					{
						if (visiblityTargetChange.Date < date)
						{
							visiblityTargetChange.IsHidden = isHidden;
							visiblityTargetChange.Date = date;
						}
					}
					else
					{
						aggregatedVisualElementChanges.Add(target, new DatedVisibility(date, isHidden));
					}
				}
			}
		}

		/// <summary>
		/// Merges one revision's form links into the running link list and change list. Links
		/// without a change entry are first given one dated at the revision's save time. Then each
		/// link change that differs from the aggregate is merged by case: a link missing on one
		/// side, or present on both sides and merged per target. The revision's version is raised
		/// when its merged state affects the aggregate.
		/// </summary>
		private static void ExtractFormLink(FormModelWithSavedDate conflictedFormModel, List<FormLink> formLinks, SortedListBy<FormLinkChange, string> formLinkChanges)
		{
			// This is the entity's own list, so the normalized entries added below stay on the
			// revision copy.
			SortedListBy<FormLinkChange, string> conflictedChanges = conflictedFormModel.Entity.FormLinkChanges;
			// normalize form links that have no change entry yet
			foreach (FormLink existingLink in conflictedFormModel.Entity.FormLinks.Where(c => !conflictedFormModel.Entity.FormLinkChanges.ContainsKey(c.Id)))
			{
				var change = new FormLinkChange { Id = existingLink.Id, FormLinkLastChanged = conflictedFormModel.SavedDate };
				// Every target of such a link is dated at the save time, so it competes with other
				// revisions by SavedDate.
				existingLink.Targets.ForEach(t => change.Changes.Add(t, conflictedFormModel.SavedDate));

				conflictedChanges.Add(change);
			}

			FormLinkChange lastFormLinkChange = default;
			foreach (FormLinkChange conflictedFormLinkChange in conflictedChanges)
			{
				formLinkChanges.TryGetValue(conflictedFormLinkChange.Id, out lastFormLinkChange);

				// A change whose FormLinkLastChanged already matches the aggregate carries nothing
				// new and is skipped. When the aggregate has no entry, the null-conditional
				// comparison is always unequal.
				if (conflictedFormLinkChange.FormLinkLastChanged != lastFormLinkChange?.FormLinkLastChanged)
				{
					// Select the correct form link
					FormLink mergedFormFormLink = formLinks.FirstOrDefault(f => f.Id == conflictedFormLinkChange.Id);
					FormLink updatedFormLink = conflictedFormModel.Entity.FormLinks.FirstOrDefault(f => f.Id == conflictedFormLinkChange.Id);
					FormLink currentFormFormLink = mergedFormFormLink;
					FormLinkChange currentFormFormLinkChange = lastFormLinkChange;

					if (mergedFormFormLink == null || updatedFormLink == null)
					{
						// If the aggregate has neither the link nor its change, or this revision's
						// change is newer, its link wins. A null link here stands for a deletion.
						// Target changes only the aggregate knew are carried over.
						if (mergedFormFormLink == null && lastFormLinkChange == null || lastFormLinkChange.FormLinkLastChanged < conflictedFormLinkChange.FormLinkLastChanged)
						{
							// There was no form link in the last revision
							currentFormFormLink = updatedFormLink; // the form link is the one in the conflict or null if deleted (null will be removed)
							currentFormFormLinkChange = conflictedFormLinkChange; // the form link change is the one in the conflict

							// Changes that have happened in the last revision must be kept
							if (lastFormLinkChange != null && lastFormLinkChange.Changes.Any())
							{
								IEnumerable<KeyValuePair<Target, DateTimeOffset>> changes = lastFormLinkChange.Changes.Where(c => !currentFormFormLinkChange.Changes.Keys.Contains(c.Key, TargetEqualityComparer.Instance));
								currentFormFormLinkChange.Changes.AddRange(changes);
							}
						}
						else if (conflictedFormLinkChange.Changes.Any() || currentFormFormLinkChange.Changes.Any())
						{
							if (!currentFormFormLinkChange.Changes.Select(c => c.Key).ScrambledEquals(conflictedFormLinkChange.Changes.Select(c => c.Key), TargetEqualityComparer.Instance))
							{
								// Changes from the conflict must be added to the merged form link if not already there
								IEnumerable<KeyValuePair<Target, DateTimeOffset>> changes = conflictedFormLinkChange.Changes.Where(c => !currentFormFormLinkChange.Changes.Keys.Contains(c.Key, TargetEqualityComparer.Instance));
								currentFormFormLinkChange.Changes.AddRange(changes);
							}
						}
					}
					else if (mergedFormFormLink.Targets.Any() || updatedFormLink.Targets.Any() || conflictedFormLinkChange.Changes.Any()) // Select the most recent change for each target
					{
						foreach (KeyValuePair<Target, DateTimeOffset> change in conflictedFormLinkChange.Changes)
						{
							if (!lastFormLinkChange.Changes.TryGetValue(change.Key, out DateTimeOffset lastFormLinkTargetChangeDate) || lastFormLinkTargetChangeDate < change.Value)
							{
								currentFormFormLinkChange.Changes[change.Key] = change.Value;

								// Remove targets that are not in the last revision (not possible to add a new target to a form link to prevent deletion to be overwritten)
								if (!updatedFormLink.Targets.Contains(change.Key))
								{
									currentFormFormLink.Targets.Remove(change.Key);
								}
								// Add targets that are in the last revision
								else if (!currentFormFormLink.Targets.Contains(change.Key))
								{
									currentFormFormLink.Targets.Add(change.Key);
								}
							}
						}


						// Update the form link last changed date if the last revision is older than the conflict revision (last modification of the form link takes place on the server)
						if (lastFormLinkChange.FormLinkLastChanged < conflictedFormLinkChange.FormLinkLastChanged)
						{
							currentFormFormLinkChange.FormLinkLastChanged = conflictedFormLinkChange.FormLinkLastChanged;
							currentFormFormLink.IsSoftDeleted = updatedFormLink.IsSoftDeleted;
							currentFormFormLink.Name = updatedFormLink.Name;
							currentFormFormLink.FormDate = updatedFormLink.FormDate;
							currentFormFormLink.FormDateHasTime = updatedFormLink.FormDateHasTime;
							currentFormFormLink.CreatedByImportationConflict = updatedFormLink.CreatedByImportationConflict;
						}
					}

					// Raises the version to at least 48 unless the chosen link exists with
					// FormDate equal to MinValue.
					if (currentFormFormLink?.FormDate != DateTimeOffset.MinValue && 48 > conflictedFormModel.Entity.FormModelVersion)
					{
						conflictedFormModel.Entity.FormModelVersion = Math.Max(48, conflictedFormModel.Entity.FormModelVersion);
					}

					// Replacing the aggregate's link or change object raises the version to at
					// least 34.
					if (mergedFormFormLink != currentFormFormLink)
					{
						if (mergedFormFormLink != null)
						{
							formLinks.Remove(mergedFormFormLink);
						}

						if (currentFormFormLink != null)
						{
							formLinks.Add(currentFormFormLink);
						}

						conflictedFormModel.Entity.FormModelVersion = Math.Max(34, conflictedFormModel.Entity.FormModelVersion);
					}

					if (lastFormLinkChange != currentFormFormLinkChange)
					{
						if (lastFormLinkChange != null)
						{
							formLinkChanges.Remove(lastFormLinkChange);
						}

						if (currentFormFormLinkChange != null)
						{
							formLinkChanges.Add(currentFormFormLinkChange);
						}

						conflictedFormModel.Entity.FormModelVersion = Math.Max(34, conflictedFormModel.Entity.FormModelVersion);
					}
				}
			}
		}

		/// <summary>
		/// Creates every row whose latest state is New but which the merged form lacks, placing it
		/// in the right row group and at a position derived from change dates. The row is inserted
		/// with only its Id. Its cell values are written later by the value loop in MergeForms. The
		/// row's date is recorded in Changes in every case.
		/// </summary>
		private static void ApplyAddedRows(FormModel lastForm, IEnumerable<FormModelWithSavedDate> conflictedDocuments, Dictionary<Target, DatedRow> rowUpdates)
		{
			foreach (var newRowChange in rowUpdates.Where(p => p.Value.CurrentState == DatedRow.State.New))
			{
				var targetRow = newRowChange.Key;

				// A table missing in the merged form is created empty so the row has a container.
				if (!lastForm.Data.Tables.ContainsKey(targetRow.TableId))
				{
					lastForm.Data.Tables.Add(targetRow.TableId, new Table());
				}

				if (!lastForm.Data.Tables[targetRow.TableId].Contains(targetRow.RowId))
				{
					IRowContainer container = lastForm.Data.Tables[targetRow.TableId];

					// Find which document contains this row
					FormModelWithSavedDate document = conflictedDocuments.First(c =>
					{
						if (!c.Entity.Data.Tables.TryGetValue(targetRow.TableId, out Table table))
						{
							return false;
						}

						return table.Contains(targetRow.RowId);
					});

					if (document.Entity.Data.Tables[targetRow.TableId].HasRowGroup)
					{
						// Find the row group of the row, create it when missing
						Table documentTable = document.Entity.Data.Tables[targetRow.TableId];
						Table currentTable = lastForm.Data.Tables[targetRow.TableId];
						RowGroup documentRowGroup = documentTable.GetRowGroupOf(targetRow.RowId);
						RowGroup currentRowGroup = currentTable.GetRowGroup(documentRowGroup.Id);

						// Missing row groups are rebuilt from that revision before the row is
						// placed.
						if (currentRowGroup == null)
						{
							currentRowGroup = ConflictManager.CreateMissingRowGroups(document.Entity.Data.Tables[targetRow.TableId], lastForm.Data.Tables[targetRow.TableId], targetRow.RowId);
						}

						container = currentRowGroup;
					}

					// The row goes before the first existing row whose recorded change is later.
					// For example, with rows dated T1 and T5 and a new row at T3, it lands before
					// the T5 row. Without such a row it is appended.
					int? rowInsertIndex = container.SequencedRows
						.Where(p =>
						{
							var target = new Target { TableId = targetRow.TableId, RowId = p.Value.Id };
							return lastForm.Changes.ContainsKey(target) &&
								newRowChange.Value.Date < lastForm.Changes[target];
						})
						.Select(p => (int?)p.Key).FirstOrDefault();


					if (rowInsertIndex != null)
					{
						container.Insert(rowInsertIndex.Value, new Row { Id = targetRow.RowId });
					}
					else
					{
						container.Add(new Row { Id = targetRow.RowId });
					}
				}

				lastForm.Changes[targetRow] = newRowChange.Value.Date;
			}
		}

		/// <summary>
		/// Handles every row whose latest state is Deleted. A row with a cell value changed after
		/// the deletion is restored from a revision that still has it. Otherwise the row, its cell
		/// changes and an emptied table are removed. Changes is updated to match, and restored rows
		/// keep the position they had where possible.
		/// </summary>
		private static void ApplyDeletedRows(FormModel lastForm, IEnumerable<FormModelWithSavedDate> conflictedDocuments, Dictionary<Target, DatedRow> rowUdpdates, Dictionary<Target, DatedValue> changesWithValue)
		{
			foreach (var deletedRow in rowUdpdates.Where(p => p.Value.CurrentState == DatedRow.State.Deleted))
			{
				var target = deletedRow.Key;

				// Restoration happens only if a cell inside the row has a value change strictly
				// newer than the deletion.
				if (changesWithValue.Any(p => target.ContainsCell(p.Key) &&
					p.Value.Date > deletedRow.Value.Date))
				{
					// Recover row from lastForm
					var recoveryDate = conflictedDocuments
						.Where(d => d.Entity.Changes.ContainsKey(target) &&
							d.Entity.Data.Tables.ContainsKey(target.TableId) &&
							d.Entity.Data.Tables[target.TableId].Contains(target.RowId))
						.Select(d => d.Entity.Changes[target])
						.FirstOrDefault();


					// FirstOrDefault on DateTimeOffset gives MinValue when no revision holding the
					// row dates it. The stale row change is then removed instead of recorded.
					if (recoveryDate == DateTimeOffset.MinValue)
					{
						if (lastForm.Changes.ContainsKey(target))
						{
							lastForm.Changes.Remove(target);
						}
					}
					else
					{
						lastForm.Changes[target] = recoveryDate;
					}

					// A missing table is created empty so that the row can be restored into it.
					if (!lastForm.Data.Tables.ContainsKey(target.TableId))
					{
						lastForm.Data.Tables.Add(target.TableId, new Table());
					}

					if (!lastForm.Data.Tables[target.TableId].Contains(target.RowId))
					{
						// Find the row that has changes on cells, but didn't have any change on the row itself!
						var conflictedFormWithChanges = conflictedDocuments.FirstOrDefault(c =>
						{
							if (!c.Entity.Data.Tables.TryGetValue(target.TableId, out Table table))
							{
								return false;
							}

							return table.Contains(target.RowId);
						});

						// No revision holds the row, so it cannot be rebuilt and its cell changes
						// are dropped from both the aggregate and the merged form.
						if (conflictedFormWithChanges == null)
						{
							// remove the cell changes associated with this row that doesn't exists
							foreach (Target t in changesWithValue.Keys.Where(t => target.ContainsCell(t)).ToArray())
							{
								changesWithValue.Remove(t);
							}

							foreach (Target t in lastForm.Changes.Keys.Where(t => target.ContainsCell(t)).ToArray())
							{
								lastForm.Changes.Remove(t);
							}
						}
						else
						{
							Row rowToRestore = default;
							if (!conflictedFormWithChanges.Entity.Data.Tables[target.TableId].TryGetRow(target.RowId, out rowToRestore))
							{
								return;
							}

							IRowContainer container = lastForm.Data.Tables[target.TableId];
							IRowContainer documentContainer = conflictedFormWithChanges.Entity.Data.Tables[target.TableId];
							//Where was the row located on the container ?
							if (lastForm.Data.Tables[target.TableId].HasRowGroup)
							{
								Table documentTable = conflictedFormWithChanges.Entity.Data.Tables[target.TableId];
								Table currentTable = lastForm.Data.Tables[target.TableId];
								documentContainer = documentTable.GetRowGroupOf(target.RowId);
								RowGroup currentRowGroup = currentTable.GetRowGroupOf(target.RowId);
								if (currentRowGroup == null)
								{
									currentRowGroup = ConflictManager.CreateMissingRowGroups(conflictedFormWithChanges.Entity.Data.Tables[target.TableId], lastForm.Data.Tables[target.TableId], target.RowId);
								}
								container = currentRowGroup;
							}

							int? rowInsertIndex = null;

							// A row with a recorded creation date goes before the first row whose
							// change is later, or is appended if there is none.
							if (conflictedFormWithChanges.Entity.Changes.ContainsKey(target))
							{
								var createDate = conflictedFormWithChanges.Entity.Changes[target];
								KeyValuePair<int, IRow> keyValuePair = container.SequencedRows
									.FirstOrDefault(p =>
									{
										var insertTarget = new Target { TableId = target.TableId, RowId = p.Value.Id };
										return lastForm.Changes.ContainsKey(insertTarget) &&
											createDate < lastForm.Changes[insertTarget];
									});

								if (!keyValuePair.Equals(default(KeyValuePair<int, IRow>)))
								{
									rowInsertIndex = keyValuePair.Key;
								}
							}
							else
							{
								// Otherwise the row keeps its key from the source revision. If an
								// earlier key in the target container belongs to a changed row,
								// the rows from that key onward are shifted up by the source key
								// first.
								KeyValuePair<int, IRow> keyValuePair = documentContainer.SequencedRows.First(p => p.Value.Id == target.RowId);
								int index = keyValuePair.Key;
								rowInsertIndex = index;

								// Find a previous row that we already had in the container
								var prevInsertIndex = -1;
								for (int i = 0; i < index; i++)
								{
									if (container.SequencedRows.ContainsKey(i))
									{
										var prevTarget = new Target { TableId = target.TableId, RowId = container.SequencedRows[i].Id };

										if (lastForm.Changes.ContainsKey(prevTarget))
										{
											prevInsertIndex = i;
											break;
										}
									}
								}

								//there is a previous row in our set version that wasn't in the restored version, it need to be inserted before this key
								if (prevInsertIndex >= 0)
								{
									SequencedList<IRow> newSequencedList = new SequencedList<IRow>();

									//from 0 to the row before our insert, copy the row and decale the index to infit
									for (int i = 0; i < container.SequencedRows.Count; i++)
									{
										KeyValuePair<int, IRow> rowLastRevision = container.SequencedRows.ElementAt(i);
										if (rowLastRevision.Key >= prevInsertIndex)
										{
											// For example, with source key 3, target keys 0, 1, 2
											// and a changed row at 1, the keys become 0, 4, 5 and
											// the restored row is inserted at 3.
											newSequencedList.Insert(rowLastRevision.Key + index, rowLastRevision.Value);
										}
										else
										{
											newSequencedList.Insert(rowLastRevision.Key, rowLastRevision.Value);
										}
									}

									(container.SequencedRows).Clear();
									newSequencedList.ForEach(r => container.SequencedRows.Insert(r.Key, r.Value));
								}
							}

							if (rowInsertIndex != null)
							{
								container.Insert(rowInsertIndex.Value, rowToRestore);
							}
							else
							{
								container.Add(rowToRestore);
							}
						}
					}
				}
				else
				{
					// remove the cell changes associated with this row
					foreach (Target t in changesWithValue.Keys.Where(t => target.ContainsCell(t)).ToArray())
					{
						changesWithValue.Remove(t);
					}

					foreach (Target t in lastForm.Changes.Keys.Where(t => target.ContainsCell(t)).ToArray())
					{
						lastForm.Changes.Remove(t);
					}

					// if all rows of the table are deleted, delete the table too
					if (lastForm.Data.Tables.ContainsKey(target.TableId))
					{
						Table table = lastForm.Data.Tables[target.TableId];
						if (table.Contains(target.RowId))
						{
							table.Remove(target.RowId);
						}

						// Removing the last row deletes the whole table and raises the version to
						// at least 17.
						if (!table.Rows.Any())
						{
							lastForm.Data.Tables.Remove(target.TableId);
							lastForm.FormModelVersion = Math.Max(lastForm.FormModelVersion, 17);
						}
					}

					// The deletion date is recorded so later merges see the row as deleted at that
					// time.
					lastForm.Changes[target] = deletedRow.Value.Date;
				}
			}
		}
		
		/// <summary>
		/// Walks every table and compacts row keys inside each leaf container.
		/// </summary>
		private static void OrderRows(FormModel lastForm)
		{
			// Ensure that the order of the rows is correct
			foreach (KeyValuePair<string, Table> table in lastForm.Data.Tables)
			{
				OrderRowsRecursive(lastForm, table.Key, table.Value);
			}
		}

		/// <summary>
		/// Recurses through row groups down to the containers that hold plain rows. A container
		/// whose last key equals Count - 1 is treated as already compact. Otherwise gaps are closed
		/// from the first changed row onward, while gaps before unchanged rows are kept by
		/// absorbing them into the offset.
		/// </summary>
		private static void OrderRowsRecursive(FormModel lastForm, string tableId, IRowContainer rowContainer)
		{
			if (rowContainer.HasRowGroup)
			{
				foreach (IRowContainer subRowContainer in rowContainer.SequencedRows.Select(r => r.Value).Cast<IRowContainer>())
				{
					OrderRowsRecursive(lastForm, tableId, subRowContainer);
				}
				return;
			}

			if (rowContainer.SequencedRows.Count == 0)
			{
				return;
			}

			if (rowContainer.SequencedRows.Count - 1 == rowContainer.SequencedRows.Last().Key)
			{
				return;
			}

			var offset = 0;
			var inShift = false;
			var needReordering = false;
			SequencedList<IRow> newSequencedRows = new SequencedList<IRow>();

			//Only deal with ordering
			for (int i = 0; i < rowContainer.SequencedRows.Count; i++)
			{
				KeyValuePair<int, IRow> row = rowContainer.SequencedRows.ElementAt(i);
				var newKey = row.Key;

				// For example, keys 0, 1, 5, 6 with a change on the row at 5 become 0, 1, 2, 3. If
				// that row is unchanged, the offset becomes 3, the row at 6 then matches 3 + 3,
				// and nothing is reordered.
				if (row.Key != i + offset)
				{
					if (inShift || lastForm.Changes.ContainsKey(new Target(tableId, row.Value.Id)))
					{
						newKey = i + offset;
						inShift = true;
						needReordering = true;
					}
					else
					{
						offset = row.Key - i;
					}
				}

				newSequencedRows.Insert(newKey, row.Value);
			}

			// The container is rebuilt only when some key actually moved.
			if (needReordering)
			{
				rowContainer.SequencedRows.Clear();
				newSequencedRows.ForEach(r => rowContainer.SequencedRows.Insert(r.Key, r.Value));
			}
		}
		
		/// <summary>
		/// Makes sure a target shared by every active, non-empty link stays only on the link whose
		/// change to it is newest. The others lose the target and take on the newest link's change
		/// date.
		/// </summary>
		private static void RemoveDuplicateFormLinkTargets(List<FormLink> formLinks, SortedListBy<FormLinkChange, string> formLinkChanges)
		{
			if (!formLinks.Any())
			{
				return;
			}

			IEnumerable<SortedListBy<Target, string>> tokensTargets = formLinks
				.Where(f => !f.IsSoftDeleted && f.Targets?.Count > 0)
				.Select(c => c.Targets)
				.Where(c => c.Any());

			// With fewer than two such links no target can be shared.
			if (tokensTargets.Count() <= 1)
			{
				return;
			}

			// Aggregate with Intersect keeps targets common to all of these links, not targets
			// shared by just two of them.
			var duplicatedTargets = tokensTargets.Aggregate((IEnumerable<Target> previousList, IEnumerable<Target> nextList) => previousList.Intersect(nextList, TargetEqualityComparer.Instance)).ToList();

			if (duplicatedTargets.Count > 0)
			{
				foreach (Target target in duplicatedTargets)
				{
					// Changes are ordered by the target's date, newest first. The first one keeps
					// the target.
					List<FormLinkChange> allChanges = formLinkChanges.Where(c => c.Changes.ContainsKey(target)).OrderByDescending(c => c.Changes[target]).ToList();

					FormLinkChange lastChanged = null;
					foreach (FormLinkChange change in allChanges)
					{
						if (lastChanged == null)
						{
							lastChanged = change;
							continue;
						}

						FormLink formLink = formLinks.FirstOrDefault(c => c.Id == change.Id);
						if (formLink != null)
						{
							formLink.Targets.Remove(target);
							// The change is taken out of the sorted list while its dates are
							// edited and then added back.
							formLinkChanges.Remove(change);
							change.FormLinkLastChanged = lastChanged.FormLinkLastChanged;
							change.Changes[target] = lastChanged.FormLinkLastChanged;
							formLinkChanges.Add(change);
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces a whole table when currentForm filled it more recently than lastForm. If
		/// currentForm no longer has the table, it is removed. The fill date is recorded either
		/// way.
		/// </summary>
		private static void MergeTableFillerData(FormModel lastForm, FormModel currentForm)
		{
			foreach (var formTableFilled in currentForm.TableFilledChanges)
			{
				var key = formTableFilled.Key;
				var changeDate = currentForm.TableFilledChanges.GetChange(key);

				if (changeDate > lastForm.TableFilledChanges.GetChange(key))
				{
					if (currentForm.Data.Tables.TryGetValue(key, out Table filledTable))
					{
						lastForm.Data.Tables[key] = filledTable;
					}
					else
					{
						lastForm.Data.Tables.Remove(key);
					}
					lastForm.TableFilledChanges[key] = changeDate;
				}
			}
		}

		/// <summary>
		/// Applies each tag change of currentForm that is strictly newer than lastForm's. A listed
		/// tag is reinserted ahead of the first tag whose change is older or unrecorded, which
		/// keeps the order newest first; a tag no longer listed is removed. For example, a(T5),
		/// b(T2) plus c at T3 gives a, c, b.
		/// </summary>
		private static void MergeTags(FormModel lastForm, FormModel currentForm)
		{
			foreach (KeyValuePair<string, DateTimeOffset> tagChange in currentForm.TagsChanges)
			{
				var key = tagChange.Key;
				var changeDate = tagChange.Value;

				// Tag added or edited, if it's the same tag, take the latest change
				if (changeDate > lastForm.TagsChanges.GetChange(key))
				{
					if (currentForm.Tags.Contains(tagChange.Key))
					{
						lastForm.Tags.Remove(tagChange.Key);
						int index = 0;
						for (; index < lastForm.Tags.Count; index++)
						{
							if (!lastForm.TagsChanges.TryGetValue(lastForm.Tags[index], out DateTimeOffset tagEditedDate) || changeDate > tagEditedDate)
							{
								break;
							}
						}
						lastForm.Tags.Insert(index, tagChange.Key);
					}
					else
					{
						lastForm.Tags.Remove(tagChange.Key);
					}
					lastForm.TagsChanges[tagChange.Key] = changeDate;
				}
			}
		}

		/// <summary>
		/// Merges copied external links keyed by form link change, first at the root folder and
		/// then in each direct subfolder matched by Name, and finally prunes empty subfolders.
		/// Nothing happens if either side has no folder.
		/// </summary>
		private static void MergeExternalLinkFolders(ExternalLinkFolder mergedFormExternalLinkFolder, SortedListBy<FormLinkChange, string> mergedFormFormLinkChanges,
			ExternalLinkFolder currentFormExternalLinkFolder, SortedListBy<FormLinkChange, string> currentFormFormLinkChanges)
		{
			void mergeCopyExternalLinks(ExternalLinkFolder mergedFormFolder, ExternalLinkFolder currentFormFolder)
			{
				foreach (FormLinkChange currentFormFormLinkChange in currentFormFormLinkChanges)
				{
					// A link change that the merged form lacks or holds with an older date decides
					// the copied link: the copy whose SourcePath contains the link id is added, or
					// removed when currentForm has none.
					if (!mergedFormFormLinkChanges.ContainsKey(currentFormFormLinkChange.Id) || currentFormFormLinkChanges[currentFormFormLinkChange.Id].FormLinkLastChanged > mergedFormFormLinkChanges[currentFormFormLinkChange.Id].FormLinkLastChanged)
					{
						CopyExternalLink resultPdf = currentFormFolder.CopyExternalLinks.FirstOrDefault(pdf => pdf.SourcePath.Contains(currentFormFormLinkChange.Id));
						if (resultPdf == null)
						{
							CopyExternalLink formLinkExternalLinkToDelete = mergedFormFolder.CopyExternalLinks.FirstOrDefault(pdf => pdf.SourcePath.Contains(currentFormFormLinkChange.Id));
							if (formLinkExternalLinkToDelete != null)
							{
								mergedFormFolder.CopyExternalLinks.Remove(formLinkExternalLinkToDelete);
							}
						}
						else
						{
							mergedFormFolder.CopyExternalLinks.AddIgnoringDuplicates(resultPdf);
						}
					}
				}
			}
			
			// Subfolders are emptied bottom-up before their parent is tested. They are removed
			// after the loop, so the collection is not changed while it is enumerated. The root
			// itself is never removed.
			void cleanUpEmptyExternalLinkFoldersRecursive(ExternalLinkFolder root)
			{
				var foldersToDelete = new List<ExternalLinkFolder>();
				foreach (var externalLinkFolder in root.ExternalFolders)
				{
					cleanUpEmptyExternalLinkFoldersRecursive(externalLinkFolder);

					if (externalLinkFolder.IsEmpty)
					{
						foldersToDelete.Add(externalLinkFolder);
					}
				}
				
				foreach (ExternalLinkFolder externalLinkFolder in foldersToDelete)
				{
					root.ExternalFolders.Remove(externalLinkFolder);
				}
			}

			if (mergedFormExternalLinkFolder == null || currentFormExternalLinkFolder == null)
			{
				return;
			}

			mergeCopyExternalLinks(mergedFormExternalLinkFolder, currentFormExternalLinkFolder);
			// all sub external link folder should be added to the form even if it's empty now as maybe it's empty now but version has add a link and so the folder contains the link
			foreach (ExternalLinkFolder currentFormExternalLinkRefFolder in currentFormExternalLinkFolder.ExternalFolders)
			{
				if (!mergedFormExternalLinkFolder.ExternalFolders.ContainsKey(currentFormExternalLinkRefFolder.Name))
				{
					mergedFormExternalLinkFolder.ExternalFolders.Add(new ExternalLinkFolder { Name = currentFormExternalLinkRefFolder.Name });
				}
				mergeCopyExternalLinks(mergedFormExternalLinkFolder.ExternalFolders[currentFormExternalLinkRefFolder.Name], currentFormExternalLinkRefFolder);
			}

			cleanUpEmptyExternalLinkFoldersRecursive(mergedFormExternalLinkFolder);
		}

		/// <summary>
		/// Copies reference-link paths from currentForm when its change is newer. If the result is
		/// archived, changes made at or after the earliest archive date are held back, and
		/// merged-form changes made after currentForm's ArchivedDate are rolled back to
		/// currentForm's value.
		/// </summary>
		private static void MergeRefExternalLinks(FormModel mergedForm, FormModel currentForm, bool isArchive, DateTimeOffset oldestArchivedDate)
		{
			if (mergedForm.ExternalLinkFolder == null || !mergedForm.ExternalLinkFolder.HasRefLink || 
				currentForm.ExternalLinkFolder == null || !currentForm.ExternalLinkFolder.HasRefLink)
			{
				return;
			}

			foreach (var refLinkChange in currentForm.RefExternalLinkChanges)
			{
				// When archived, a change from currentForm dated at or after the earliest archive
				// date is not applied.
				if (isArchive && refLinkChange.Value >= oldestArchivedDate)
				{
					continue;
				}

				DateTimeOffset lastRefLinkDateChanged = mergedForm.RefExternalLinkChanges.GetChange(refLinkChange.Key); // Get the most recent change
				// The merged form's change wins only if it is both older than the archive cut-off
				// and at least as new. When not archived the cut-off is MaxValue, so this reduces
				// to a plain newest-wins rule.
				if (lastRefLinkDateChanged < oldestArchivedDate && lastRefLinkDateChanged >= refLinkChange.Value)
				{
					continue;
				}
				
				// First requires the link id to exist among currentForm's reference links.
				var newPath = currentForm.ExternalLinkFolder.AllRefLinks.First(l => l.Id == refLinkChange.Key).Path;
				mergedForm.ExternalLinkFolder.AllRefLinks.Where(l => l.Id == refLinkChange.Key).ForEach(l => l.Path = newPath);
				mergedForm.RefExternalLinkChanges[refLinkChange.Key] = refLinkChange.Value;
			}
			
			if(!isArchive)
			{
				return;
			}
			
			// For example, archived at T10 with the merged form changing link L at T12 while
			// currentForm has T8: L's path and date revert to currentForm's T8.
			var archivedChanges = mergedForm.RefExternalLinkChanges
				.Where(c =>
				{
					var value = c.Value;
					var archivedDate = currentForm.ArchivedDate;

					if (!archivedDate.HasValue)
					{
						return false;
					}

					return value > archivedDate.Value;
				})
				.ToArray();

			for (var i = 0; i < archivedChanges.Length; i++)
			{
				var refLinkChange = archivedChanges[i];
				if (currentForm.RefExternalLinkChanges.GetChange(refLinkChange.Key) >= refLinkChange.Value)
				{
					continue;
				}
				
				var newPath = currentForm.ExternalLinkFolder.AllRefLinks.First(l => l.Id == refLinkChange.Key).Path;
				mergedForm.ExternalLinkFolder.AllRefLinks.Where(l => l.Id == refLinkChange.Key).ForEach(l => l.Path = newPath);
				if (currentForm.RefExternalLinkChanges.TryGetValue(refLinkChange.Key, out var value))
				{
					mergedForm.RefExternalLinkChanges[refLinkChange.Key] = value;
				}
				else
				{
					// A rolled-back link that currentForm never changed loses its change entry.
					mergedForm.RefExternalLinkChanges.Remove(refLinkChange.Key);
				}
			}
		}

		/// <summary>
		/// Generic per-Guid merge for lists that carry a parallel change dictionary. An item
		/// missing from currentFormListItem while it holds a newer change is treated as deleted.
		/// </summary>
		private static void MergeChangeTrackedItems<T>(SortedListBy<T, Guid> lastFormListItem, SortedDictionary<Guid, DateTimeOffset> lastFormItemChanges, SortedListBy<T, Guid> currentFormListItem, SortedDictionary<Guid, DateTimeOffset> currentFormChanges, Func<T, Guid> keySelector)
		{
			foreach (KeyValuePair<Guid, DateTimeOffset> change in currentFormChanges)
			{
				// If most recent revision has a newer change - the last on the server always win
				if (change.Value > lastFormItemChanges.GetChange(change.Key))
				{
					// The old item is removed by key before the newer one is added, so the list
					// keeps a single entry per Guid.
					lastFormListItem.RemoveKey(change.Key);

					T chemicalFormula = currentFormListItem.FirstOrDefault(h => keySelector(h) == change.Key);
					if (chemicalFormula != null)
					{
						lastFormListItem.Add(chemicalFormula);
					}
					lastFormItemChanges[change.Key] = change.Value;
				}
			}
		}
	}

}
