/*
 * Keeps one set of database views per local database, keyed by database name, and points every
 * public view property at the set for the database last passed to ChangeCurrentDatabaseTo. A
 * DatabaseViews instance registers each view with the database's view registry. Each registration
 * passes a static emit method that turns one FormModel, TemplateModel, ExistingTag, LinkRevision
 * or TaskSchedule into zero or more key/value entries. ChangeCurrentDatabaseTo has to run before
 * any view property is read, because the properties index the cache by the current name. The two
 * Peek helpers query the image views with key ranges and date thresholds. Those ranges and
 * thresholds are built to match the key formats the image emitters write.
 */
using System.Collections.Generic;
using Obberio.Models;
using ParkFramework;
using ParkFramework.Models;
using System.Linq;
using Peak.Tools;
using System;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using static Obberio.Models.Data;
using System.Collections;
using Table = Obberio.Models.Data.Table;
using Peak.Tools.Attachments;
using Obberio.Models.Link;
using Obberio.Models.Planification;

namespace Obberio
{
    public static class ViewContainer
    {
        static ViewContainer()
        {
            Views = new Dictionary<string, DatabaseViews>();
        }

        /// <summary>
        /// Holds the key that LinksEmitRecursive uses for every external-link entry, so both
        /// link-path views store all their entries under this one key.
        /// </summary>
        public class AttachmentType
        {
            public const string ExternalLink = "externallink";
        }

        /// <summary>
        /// Maps a database name to its views. EnsureViewCreated adds an entry or replaces a stale
        /// one, and nothing here removes entries.
        /// </summary>
        private static Dictionary<string, DatabaseViews> Views { get; set; }
        /// <summary>
        /// Stays null until ChangeCurrentDatabaseTo first runs. Every view property indexes Views
        /// with it, so reading a property earlier throws ArgumentNullException.
        /// </summary>
        private static string CurrentDatabaseName { get; set; }

        public static IView<FormModelLite> FormsLite
        {
            get { return Views[CurrentDatabaseName].FormsLite; }
        }
        public static ICompoundView<FormModelLite> FormsLiteByIsArchivedAndTemplateId
        {
            get { return Views[CurrentDatabaseName].FormsLiteByIsArchivedAndTemplateId; }
        }
        public static ICompoundView<FormModelLite> FormsLiteByIsArchivedAndUserTags
        {
            get { return Views[CurrentDatabaseName].FormsLiteByIsArchivedAndUserTags; }
        }
        public static IView<FormModelLite> ArchivedFormsLiteByFormDate
        {
            get { return Views[CurrentDatabaseName].ArchivedFormsLiteByFormDate; }
        }
        public static IView<TemplateModelLite> TemplatesLite
        {
            get { return Views[CurrentDatabaseName].TemplatesLite; }
        }
        public static ICompoundView<TemplateModelLite> TemplatesLiteByTags
        {
            get { return Views[CurrentDatabaseName].TemplatesLiteByTags; }
        }
        public static IView<string> ExistingTags
        {
            get { return Views[CurrentDatabaseName].ExistingTag; }
        }
        public static IView<string> TemplatesExternalLinkPathByType
        {
            get { return Views[CurrentDatabaseName].TemplatesExternalLinkPathByType; }
        }
        public static IView<string> FormsExternalLinkPathByType
        {
            get { return Views[CurrentDatabaseName].FormsExternalLinkPathByType; }
        }
        public static IView<string> FormsImagesPathByIsArchivedAndArchivedDate
        {
            get { return Views[CurrentDatabaseName].FormsImagesPathByIsArchivedAndArchivedDate; }
        }
        public static IView<KeyValuePair<string, DateTime>> FormImagesToDeleteCandidates
        {
            get { return Views[CurrentDatabaseName].FormsImagesToDeleteCandidates; }
        }
        public static IView<KeyValuePair<string, IEnumerable<string>>> TemplateTagsByRefLinkWithSignatureRequestedHistoryId
        {
            get { return Views[CurrentDatabaseName].TemplateTagsByRefLinkWithSignatureRequestedHistoryId; }
        }
        public static IView<KeyValuePair<string, IEnumerable<string>>> FormTagsByRefLinkWithSignatureRequestedHistoryId
        {
            get { return Views[CurrentDatabaseName].FormTagsByRefLinkWithSignatureRequestedHistoryId; }
        }

        public static IView<LinkRevision> OnlyHeadLinkRevisionsByHistoryId
        {
            get { return Views[CurrentDatabaseName].OnlyHeadLinkRevisionsByLinkHistoryId; }
        }

        public static IView<TaskSchedule> TaskSchedules
        {
            get { return Views[CurrentDatabaseName].TaskSchedules; }
        }

        /// <summary>
        /// Builds or refreshes the view set before switching the name, so the properties never
        /// index a name that has no entry. Calling this again for the same live database reuses the
        /// existing views.
        /// </summary>
        public static void ChangeCurrentDatabaseTo(ILocalParkDB newDatabase)
        {
            EnsureViewCreated(newDatabase);
            CurrentDatabaseName = newDatabase.Name;
        }

        /// <summary>
        /// Builds a new DatabaseViews when the name is unknown, or when the cached set's database
        /// is unloaded or deleted. A database reopened under the same name therefore gets views
        /// bound to the new instance, while a live cached set is kept as is.
        /// </summary>
        private static void EnsureViewCreated(ILocalParkDB database)
        {
            if (!Views.ContainsKey(database.Name) || Views[database.Name].Database.IsUnloaded || Views[database.Name].Database.IsDeleted)
            {
                var databaseView = new DatabaseViews(database);
                Views[database.Name] = databaseView;
            }
        }

        /// <summary>
        /// Selects image names by range over keys written by GetArchivedWithDateViewKey. Those keys
        /// are "notArchived", or "archived" followed by the round-trip date. Both sides format
        /// DateTimeOffset.DateTime, which has Kind Unspecified, with the same "o"/"O" specifier, so
        /// no offset suffix is added. Because the digits are fixed-width, string order follows time
        /// order.
        /// </summary>
        public static IReadOnlyCollection<string> PeekFormImageIds(DateTimeOffset thresholdDate, bool activeFiles)
        {
            if (activeFiles)
            {
                // For active files, the range starts at the threshold's own dated key. The upper
                // bound is the exact key every non-archived form's images use.
                var archivedDate = "archived" + thresholdDate.DateTime.ToString("o");
                return FormsImagesPathByIsArchivedAndArchivedDate.Peek(new ViewOptions
                                                                           {
                                                                               Ascending = false,
                                                                               MinKey = archivedDate,
                                                                               MaxKey = "notArchived" //"notarchived" because "archived" < "notarchived"
                                                                           });
            }
            else
            {
                // A threshold equal to DateTime.MinValue makes AddTicks throw.
                var archivedDate = thresholdDate.DateTime.AddTicks(-1).ToString("o"); //a grater key must be larger => a date greater > -1 tick (O for string with all digits)
                // The bare key "archived" sorts before every dated archived key, so this range
                // starts with the oldest archive date. That includes forms archived without a
                // date, which are keyed at DateTime.MinValue. The range ends one tick below the
                // active branch's MinKey, so a form archived exactly at the threshold lands only
                // in the active range.
                return FormsImagesPathByIsArchivedAndArchivedDate.Peek(new ViewOptions
                                                                           {
                                                                               Ascending = false,
                                                                               MinKey = "archived",
                                                                               MaxKey = "archived" + archivedDate
                                                                           });
            }
        }

        /// <summary>
        /// Looks up the given names in the candidates view, whose keys are image names without
        /// target suffix. Only archived forms emit into that view, so names used solely by
        /// non-archived forms, or absent altogether, produce no entry. A name used by several
        /// archived forms yields one entry per use. It is returned once for each entry that passes
        /// the date check.
        /// </summary>
        public static IEnumerable<string> PeekFormsImagesIdsToDeleteCandidate(IEnumerable<string> formImagesIdsToCheck, DateTimeOffset thresholdDate)
        {
            var formImagesToCheck = FormImagesToDeleteCandidates.Peek(new ViewOptions
            {
                Keys = formImagesIdsToCheck
            });
            // Compares against the threshold's date part, which is midnight. For example, a
            // threshold at 15:30 keeps images archived at 09:00 the same day, because 09:00 is not
            // earlier than 00:00.
            var formImagesToDelete = formImagesToCheck.Where(formImages => formImages.Value < thresholdDate.Date);
            return formImagesToDelete.Select(formImages => formImages.Key);
        }

        /// <summary>
        /// Emits one entry per form, keyed by its id.
        /// </summary>
        private static void FormsLiteViewEmit(FormModel model, EmitViewEntry<FormModelLite> emit)
        {
            emit(model.Id, FormModelLite.FromFormModel(model));
        }

        /// <summary>
        /// Builds a two-part key from bool.ToString ("True" or "False") and the template id. For
        /// example, an archived form of template T gets the key ["True", "T"].
        /// </summary>
        private static void FormLiteByIsArchivedAndTemplateIdViewEmit(FormModel model, CompoundEmitViewEntry<FormModelLite> emit)
        {
            emit(new[]
                     {
                         model.IsArchived.ToString(),
                         model.TemplateId
                     }, 
                 FormModelLite.FromFormModel(model));
        }

        /// <summary>
        /// Builds the key as the archived flag, every tag in order, then an empty string. For
        /// example, an archived form tagged A and B gets ["True", "A", "B", ""]. Tags is
        /// concatenated directly here, unlike the tag emitters further down, which default null
        /// tags to empty.
        /// </summary>
        private static void FormsLiteByIsArchivedAndUserTagsViewEmit(FormModel model, CompoundEmitViewEntry<FormModelLite> emit)
        {
            emit(new[]
                     {
                         model.IsArchived.ToString()
                     }
                     .Concat(model.Tags)
                     .Concat(new[] { "" })
                     .ToArray(),
                 FormModelLite.FromFormModel(model));
        }

        /// <summary>
        /// Skips non-archived forms. The round-trip date key makes string order follow form-date
        /// order.
        /// </summary>
        private static void ArchivedFormsLiteByFormDateViewEmit(FormModel model, EmitViewEntry<FormModelLite> emit)
        {
            if (model.IsArchived)
            {
                emit(model.FormDate.DateTime.ToString("o"), FormModelLite.FromFormModel(model));
            }
        }

        /// <summary>
        /// Wraps the tags in empty strings at both ends. For example, tags X and Y give ["", "X",
        /// "Y", ""], and a template with no tags gives ["", ""].
        /// </summary>
        private static void TemplatesLiteByTagsViewEmit(TemplateModel model, CompoundEmitViewEntry<TemplateModelLite> emit)
        {
            emit(new[]
                    {
                        ""
                    }
                    .Concat(model.Tags)
                    .Concat(new[] { "" })
                    .ToArray(),
                 new TemplateModelLite(model));
        }

        /// <summary>
        /// Emits one entry per template, keyed by TemplateId.
        /// </summary>
        private static void TemplatesLiteViewEmit(TemplateModel model, EmitViewEntry<TemplateModelLite> emit)
        {
            emit(model.TemplateId, new TemplateModelLite(model));
        }

        /// <summary>
        /// Upper-cases the name with the current culture and applies RemoveAccents to form the key,
        /// while the value keeps the original spelling. Tags that differ only in case therefore
        /// share a key but return their own names.
        /// </summary>
        private static void ExistingTagViewEmit(ExistingTag model, EmitViewEntry<string> emit)
        {
            emit(model.Name.ToUpper().RemoveAccents(), model.Name);
        }

        /// <summary>
        /// Skips templates with no link folder.
        /// </summary>
        private static void TemplatesExternalLinkPathByTypeEmit(TemplateModel model, EmitViewEntry<string> emit)
        {
            if (model.ExternalLinkFolder != null)
            {
                LinksEmitRecursive(model.ExternalLinkFolder, emit);
            }
        }

        /// <summary>
        /// Dereferences the form's folder without a null check, so it must be set. HasLink false
        /// skips the walk.
        /// </summary>
        private static void FormsExternalLinkPathByTypeEmit(FormModel model, EmitViewEntry<string> emit)
        {
            if (model.ExternalLinkFolder.HasLink)
            {
                LinksEmitRecursive(model.ExternalLinkFolder, emit);
            }
        }

        /// <summary>
        /// Emits each non-empty, non-video image value from image columns of tables and from image
        /// fields, under the form's archived/date key. The cell value is emitted whole here.
        /// FormsImagesToDeleteCandidatesEmit instead splits the same values and strips target
        /// suffixes.
        /// </summary>
        private static void FormsImagesPathByIsArchivedAndArchivedDateEmit(FormModel model, EmitViewEntry<string> emit)
        {
            foreach (var visualTable in model.VisualElements.GetAllOf<VisualTable>())
            {
                // Skips visual tables that have no data table with the same id.
                if (model.Data.Tables.TryGetValue(visualTable.Id, out var table))
                {
                    // Materializes rows only once a table turns out to have an image column. The
                    // single array is then reused for every image column of that table.
                    Row[] rows = null;
                    // Columns must really be a SortedList<int, VisualColumn>, or the cast throws
                    // InvalidCastException. Values come back in ascending key order.
                    foreach (var imageColumnId in ((SortedList<int, VisualColumn>)visualTable.Columns).Values
                                                  .Where(c => c.EditorElement is Image)
                                                  .Select(c => c.Id))
                    {
                        if (rows == null)
                        {
                            rows = table.Rows.ToArray();
                        }
                        foreach (var row in rows)
                        {
                            if (row.Cells.TryGetValue(imageColumnId, out var name) && !string.IsNullOrEmpty(name))
                            {
                                if (!Media.IsVideo(name))
                                {  //because the viewer cannot see the video(so we dont have to back it up in the cloud).
                                    emit(GetArchivedWithDateViewKey(model), name);
                                }
                            }
                        }
                    }
                }
            }
            // Image fields get the same key and video filter as table cells.
            foreach (var imageFieldId in model.VisualElements.GetAllOf<VisualField>()
                                              .Where(f => f.EditorElement is Image)
                                              .Select(f => f.Id))
            {
                if (model.Data.Fields.TryGetValue(imageFieldId, out var name) && !string.IsNullOrEmpty(name))
                {
                    if (!Media.IsVideo(name))
                    {  //because the viewer cannot see the video(so we dont have to back it up in the cloud).
                        emit(GetArchivedWithDateViewKey(model), name);
                    }
                }
            }
        }

        /// <summary>
        /// Feeds PeekFormsImagesIdsToDeleteCandidate. Each image name, split and stripped of its
        /// target suffix, is both the key and the pair's key, paired with the form's archive date.
        /// Unlike the path view, videos are not filtered out here.
        /// </summary>
        private static void FormsImagesToDeleteCandidatesEmit(FormModel model, EmitViewEntry<KeyValuePair<string, DateTime>> emit)
        {
            if (!model.IsArchived)
            {
                return;
            }

            // DateTime.MinValue is earlier than any later threshold date, so images from forms
            // archived without a date always pass the deletion date check.
            var archivedDate = model.ArchivedDate?.DateTime ?? DateTime.MinValue; //ArchivedDate null => 01/01/0001

            // Splits one cell or field value into its image names and emits each one. Its
            // archivedDate parameter shadows the outer variable, and callers pass that same value.
            void emitAllImagesWithoutTargetSuffix(string value, DateTime archivedDate)
            {
                foreach (var imageName in AttachmentValueHelper.SplitValues(value))
                {
                    var nameWithoutTargetSuffix = AttachmentValueHelper.RemoveTargetSuffix(imageName);
                    emit(nameWithoutTargetSuffix, new KeyValuePair<string, DateTime>(nameWithoutTargetSuffix, archivedDate));
                }
            }

            foreach (var visualTable in model.VisualElements.GetAllOf<VisualTable>())
            {
                if (model.Data.Tables.TryGetValue(visualTable.Id, out Table table))
                {
                    // Rows are materialized lazily and reused across image columns, as in the path
                    // emitter.
                    Row[] rows = null;
                    foreach (var imageColumnId in ((SortedList<int, VisualColumn>)visualTable.Columns).Values
                                                   .Where(c => c.EditorElement is Image)
                                                   .Select(c => c.Id))
                    {
                        if (rows == null)
                        {
                            rows = table.Rows.ToArray();
                        }
                        foreach (var row in rows)
                        {
                            if (row.Cells.TryGetValue(imageColumnId, out var value) && !string.IsNullOrEmpty(value))
                            {
                                emitAllImagesWithoutTargetSuffix(value, archivedDate);
                            }
                        }
                    }
                }
            }
            // Image fields are handled the same way as table cells, through the shared local
            // function.
            foreach (var imageFieldId in model.VisualElements.GetAllOf<VisualField>()
                                              .Where(f => f.EditorElement is Image)
                                              .Select(f => f.Id))
            {
                if (model.Data.Fields.TryGetValue(imageFieldId, out var name) && !string.IsNullOrEmpty(name))
                {
                    emitAllImagesWithoutTargetSuffix(name, archivedDate);
                }
            }
        }

        /// <summary>
        /// Walks the folder tree depth-first and emits subfolder links before those of the current
        /// folder. Every entry has the same key, and its value is the link path.
        /// </summary>
        private static void LinksEmitRecursive(ExternalLinkFolder externalLinkFolder, EmitViewEntry<string> emit)
        {
            foreach (var subFolder in externalLinkFolder.ExternalFolders)
            {
                LinksEmitRecursive(subFolder, emit);
            }
            foreach (var link in externalLinkFolder.AllLinksOfCurrentFolder.Where(l => !Media.IsVideo(l.Path)))//because the viewer cannot see the video(so we dont have to back it up in the cloud)
            {
                emit(AttachmentType.ExternalLink, link.Path);
            }
        }

        /// <summary>
        /// Produces "notArchived", or "archived" followed by the archive date in round-trip form.
        /// The round-trip format matches the "o" keys PeekFormImageIds builds. An archived form
        /// with no date gets DateTime.MinValue, the lowest dated key.
        /// </summary>
        private static string GetArchivedWithDateViewKey(FormModel model)
        {
            string archivedKey;
            if (model.IsArchived)
            {
                archivedKey = "archived";
                DateTimeOffset dateValue = model.ArchivedDate ?? DateTimeOffset.MinValue;
                archivedKey += dateValue.DateTime.ToString("O"); //ToString isne't really culture dependant
            }
            else
            {
                archivedKey = "notArchived";
            }
            return archivedKey;
        }

        /// <summary>
        /// Templates without a link folder emit nothing. Null tags become an empty sequence, so
        /// every emitted value has a non-null tag list.
        /// </summary>
        private static void TemplateTagsByRefLinkWithSignatureRequestedHistoryIdEmit(TemplateModel templateModel
                                                                  , EmitViewEntry<KeyValuePair<string, IEnumerable<string>>> emit)
        {
            if (templateModel.ExternalLinkFolder != null)
            {
                var tags = templateModel.Tags ?? Enumerable.Empty<string>();
                TagsByRefLinkWithSignatureRequestedHistoryIdEmitRecursive(tags, templateModel.ExternalLinkFolder, emit);
            }
        }
        /// <summary>
        /// Requires a non-null folder, like FormsExternalLinkPathByTypeEmit, and null tags become
        /// an empty sequence.
        /// </summary>
        private static void FormTagsByRefLinkWithSignatureRequestedHistoryIdEmit(FormModel formModel
                                                               , EmitViewEntry<KeyValuePair<string, IEnumerable<string>>> emit)
        {
            if (formModel.ExternalLinkFolder.HasLink)
            {
                var tags = formModel.Tags ?? Enumerable.Empty<string>();
                TagsByRefLinkWithSignatureRequestedHistoryIdEmitRecursive(tags, formModel.ExternalLinkFolder, emit);
            }
        }

        /// <summary>
        /// Emits one entry per reference link that requests a signature, in this folder and then in
        /// its subfolders. Each entry is keyed by the link history id as a string and carries the
        /// same tags object. A history id referenced several times in the tree yields several
        /// entries.
        /// </summary>
        private static void TagsByRefLinkWithSignatureRequestedHistoryIdEmitRecursive(IEnumerable<string> tags
                                                                    , ExternalLinkFolder folder
                                                                    , EmitViewEntry<KeyValuePair<string, IEnumerable<string>>> emit)
        {
            foreach (var refLink in folder.RefExternalLinks)
            {
                if (!refLink.NoSignatureRequested)
                {
                    emit(refLink.LinkHistoryId.ToString(), new KeyValuePair<string, IEnumerable<string>>(refLink.LinkHistoryId.ToString(), tags));
                }
            }

            foreach (var subFolder in folder.ExternalFolders)
            {
                TagsByRefLinkWithSignatureRequestedHistoryIdEmitRecursive(tags, subFolder, emit);
            }
        }

        /// <summary>
        /// Only head revisions are emitted, so a lookup by history id returns the current head and
        /// not older revisions. Several heads sharing an id would each appear.
        /// </summary>
        private static void OnlyHeadLinkRevisionsByLinkHistoryIdEmit(LinkRevision linkRevision
                                                       , EmitViewEntry<LinkRevision> emit)
        {
            if (linkRevision.IsHead)
            {
                emit(linkRevision.HistoryId.ToString(), linkRevision);
            }
        }
        /// <summary>
        /// Emits one entry per schedule, keyed by its id.
        /// </summary>
        private static void TaskSchedulesViewEmit(TaskSchedule schedule, EmitViewEntry<TaskSchedule> emit)
        {
            emit(schedule.Id, schedule);
        }

        /// <summary>
        /// Binds one database to all of its views. Only EnsureViewCreated constructs it.
        /// </summary>
        private class DatabaseViews
        {
            /// <summary>
            /// The first string in each call is the name the database registers. Several differ
            /// from the property names (FormsImagesToDelete, TemplatesAttachmentPathByType,
            /// FormsAttachmentPathByType, OnlyHeadLinkRevisionsByCopyLinkHistoryId), so trace a
            /// stored view by that string.
            /// </summary>
            public DatabaseViews(ILocalParkDB database)
            {
                Database = database;

                FormsLite = Database.Views.Create<FormModel, FormModelLite>("FormsLite", "2", FormsLiteViewEmit);
                FormsLiteByIsArchivedAndTemplateId = Database.Views.CreateCompound<FormModel, FormModelLite>("FormsLiteByIsArchivedAndTemplateId", "2", FormLiteByIsArchivedAndTemplateIdViewEmit);
                FormsLiteByIsArchivedAndUserTags = Database.Views.CreateCompound<FormModel, FormModelLite>("FormsLiteByIsArchivedAndUserTags", "1", FormsLiteByIsArchivedAndUserTagsViewEmit);
                ArchivedFormsLiteByFormDate = Database.Views.Create<FormModel, FormModelLite>("ArchivedFormsLiteByFormDate", "2", ArchivedFormsLiteByFormDateViewEmit);
                TemplatesLite = Database.Views.Create<TemplateModel, TemplateModelLite>("TemplatesLite", "2", TemplatesLiteViewEmit);
                TemplatesLiteByTags = Database.Views.CreateCompound<TemplateModel, TemplateModelLite>("TemplatesLiteByTags", "1", TemplatesLiteByTagsViewEmit);
                ExistingTag = Database.Views.Create<ExistingTag, string>("ExistingTag", "1", ExistingTagViewEmit);
                TemplatesExternalLinkPathByType = Database.Views.Create<TemplateModel, string>("TemplatesAttachmentPathByType", "2", TemplatesExternalLinkPathByTypeEmit);
                FormsExternalLinkPathByType = Database.Views.Create<FormModel, string>("FormsAttachmentPathByType", "2", FormsExternalLinkPathByTypeEmit);
                FormsImagesPathByIsArchivedAndArchivedDate = Database.Views.Create<FormModel, string>("FormsImagesPathByIsArchivedAndArchivedDate", "2", FormsImagesPathByIsArchivedAndArchivedDateEmit);
                FormsImagesToDeleteCandidates = Database.Views.Create<FormModel, KeyValuePair<string, DateTime>>("FormsImagesToDelete", "2", FormsImagesToDeleteCandidatesEmit);
                TemplateTagsByRefLinkWithSignatureRequestedHistoryId = Database.Views.Create<TemplateModel, KeyValuePair<string, IEnumerable<string>>>("TemplateTagsByRefLinkWithSignatureRequestedHistoryId", TemplateTagsByRefLinkWithSignatureRequestedHistoryIdEmit);
                FormTagsByRefLinkWithSignatureRequestedHistoryId = Database.Views.Create<FormModel, KeyValuePair<string, IEnumerable<string>>>("FormTagsByRefLinkWithSignatureRequestedHistoryId", FormTagsByRefLinkWithSignatureRequestedHistoryIdEmit);
                OnlyHeadLinkRevisionsByLinkHistoryId = Database.Views.Create<LinkRevision>("OnlyHeadLinkRevisionsByCopyLinkHistoryId", OnlyHeadLinkRevisionsByLinkHistoryIdEmit);
                TaskSchedules = Database.Views.Create<TaskSchedule>("TaskSchedules", "1", TaskSchedulesViewEmit);
            }

            /// <summary>
            /// Kept so EnsureViewCreated can check IsUnloaded and IsDeleted on the database the
            /// views were built for.
            /// </summary>
            public ILocalParkDB Database { get; }
            public IView<FormModelLite> FormsLite { get; private set; }
            public ICompoundView<FormModelLite> FormsLiteByIsArchivedAndTemplateId { get; private set; }
            public ICompoundView<FormModelLite> FormsLiteByIsArchivedAndUserTags { get; private set; }
            public IView<FormModelLite> ArchivedFormsLiteByFormDate { get; private set; }
            public IView<TemplateModelLite> TemplatesLite { get; private set; }
            public ICompoundView<TemplateModelLite> TemplatesLiteByTags { get; private set; }
            public IView<string> ExistingTag { get; private set; }
            public IView<string> TemplatesExternalLinkPathByType { get; private set; }
            public IView<string> FormsExternalLinkPathByType { get; private set; }
            public IView<string> FormsImagesPathByIsArchivedAndArchivedDate { get; private set; }
            public IView<KeyValuePair<string, DateTime>> FormsImagesToDeleteCandidates { get; private set; }
            public IView<KeyValuePair<string, IEnumerable<string>>> TemplateTagsByRefLinkWithSignatureRequestedHistoryId { get; private set; }
            public IView<KeyValuePair<string, IEnumerable<string>>> FormTagsByRefLinkWithSignatureRequestedHistoryId { get; private set; }
            public IView<LinkRevision> OnlyHeadLinkRevisionsByLinkHistoryId { get; private set; }
            public IView<TaskSchedule> TaskSchedules { get; private set; }
        }
    }
}
