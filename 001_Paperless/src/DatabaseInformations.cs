/*
 * Keeps one settings record per company in a local database and exposes its fields as static
 * properties and methods. The static constructor opens the database and builds a view that indexes
 * records by company id. ChangeCompanyId must run before any other member, because every accessor
 * reads CurrentInformation, which stays null until then. Writers take SaveLock, change the
 * in-memory record and then write the whole record back with Database.Save, so a change and its
 * save are never split by another writer.
 */
using Newtonsoft.Json;
using ParkFramework;
using ParkFramework.Models;
using Obberio.Models.Planification;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using static System.Net.Mime.MediaTypeNames;

namespace Obberio
{
    public static class DatabaseInformations
    {
        static DatabaseInformations()
        {
            // Every record of every company lives in this one database; the current company is
            // chosen only through CurrentInformation.
            Database = ParkHelper.Instance.GetDatabaseInformations();
            // The "bycompanyid" view emits each record under its CompanyId, which is what lets
            // ChangeCompanyId look a record up by company.
            View = Database.Views.Create<Informations>("bycompanyid", (info, emit) =>
            {
                emit(info.CompanyId, info);
            });
        }

        public static ILocalParkDB Database { get; private set; }
        private static IView<Informations> View { get; set; }

        /// <summary>
        /// One lock shared by all writers, so two setters cannot interleave their change and their
        /// Database.Save on the shared record.
        /// </summary>
        private static object SaveLock { get; set; } = new object();

        /// <summary>
        /// Null until ChangeCompanyId runs; any getter or setter used before that throws a
        /// NullReferenceException.
        /// </summary>
        private static Informations CurrentInformation { get; set; }

        public static KeyValuePair<string, string> LogoRevision
        {
            get => CurrentInformation.LogoRevision;
            set
            {
                lock (SaveLock)
                {
                    // KeyValuePair.Equals compares both key and value, so the save is skipped only
                    // when both are unchanged.
                    if (CurrentInformation.LogoRevision.Equals(value))
                        return;

                    CurrentInformation.LogoRevision = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static string LastUsedUserLinkIdNotification
        {
            get => CurrentInformation.LastUsedUserLinkIdNotification;
            set
            {
                lock (SaveLock)
                {
                    // String == compares contents, so assigning an equal string does not trigger a
                    // save.
                    if (CurrentInformation.LastUsedUserLinkIdNotification == value)
                        return;

                    CurrentInformation.LastUsedUserLinkIdNotification = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static DateTime? LastConnectedDate
        {
            get => CurrentInformation.LastConnectedDate;
            set
            {
                lock (SaveLock)
                {
                    if (CurrentInformation.LastConnectedDate == value)
                        return;

                    CurrentInformation.LastConnectedDate = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        /// <summary>
        /// Stored in the record for the workspace sync check and the local view sync check.
        /// </summary>
        public enum SavedSynchronizationCheckStatus
        {
            OK,
            Failing,
            Restarted,
            FailingAfterRestart,
        }
        /// <summary>
        /// Same pattern as the other setters: return early on an unchanged value, otherwise update
        /// and save under the lock.
        /// </summary>
        public static SavedSynchronizationCheckStatus LastWorkspaceSyncCheckStatus
        {
            get => CurrentInformation.LastWorkspaceSyncCheckStatus;
            set
            {
                lock (SaveLock)
                {
                    if (CurrentInformation.LastWorkspaceSyncCheckStatus == value)
                        return;

                    CurrentInformation.LastWorkspaceSyncCheckStatus = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static SavedSynchronizationCheckStatus LastLocalViewSyncCheckStatus
        {
            get => CurrentInformation.LastLocalViewSyncCheckStatus;
            set
            {
                lock (SaveLock)
                {
                    if (CurrentInformation.LastLocalViewSyncCheckStatus == value)
                        return;

                    CurrentInformation.LastLocalViewSyncCheckStatus = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static bool IsLicenseFree
        {
            get => CurrentInformation.IsLicenseFree;
            set
            {
                lock (SaveLock)
                {
                    if (CurrentInformation.IsLicenseFree == value)
                        return;

                    CurrentInformation.IsLicenseFree = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static bool IsFormAttachmentsToPushListConstructed
        {
            get => CurrentInformation.IsFormAttachmentsToPushListConstructed;
            set
            {
                lock (SaveLock)
                {
                    if (CurrentInformation.IsFormAttachmentsToPushListConstructed == value)
                        return;

                    CurrentInformation.IsFormAttachmentsToPushListConstructed = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static bool IsExternalLinkFileNameMigrated
        {
            get => CurrentInformation.IsExternalLinkFileNameMigrated;
            set
            {
                lock (SaveLock)
                {
                    if (CurrentInformation.IsExternalLinkFileNameMigrated == value)
                        return;

                    CurrentInformation.IsExternalLinkFileNameMigrated = value;
                    Database.Save(CurrentInformation);
                }
            }
        }

        public static int PreviousFormModelAndTemplateModelVersionForWorkspacePull
        {
            get => CurrentInformation.PreviousFormModelAndTemplateModelVersionForWorkspacePull;
            set
            {
                lock (SaveLock)
                {
                    // This setter and the checkpoint setters below have no equality check, so
                    // every assignment saves the record even when the value is the same.
                    CurrentInformation.PreviousFormModelAndTemplateModelVersionForWorkspacePull = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static int PreviousFormModelAndTemplateModelVersionForHistoryPull
        {
            get => CurrentInformation.PreviousFormModelAndTemplateModelVersionForHistoryPull;
            set
            {
                lock (SaveLock)
                {
                    CurrentInformation.PreviousFormModelAndTemplateModelVersionForHistoryPull = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static string PreviousCheckpointIdForWorkspacePull
        {
            get => CurrentInformation.PreviousCheckpointIdForWorkspacePull;
            set
            {
                lock (SaveLock)
                {
                    CurrentInformation.PreviousCheckpointIdForWorkspacePull = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static string PreviousCheckpointIdForNormalModelPull
        {
            get => CurrentInformation.PreviousCheckpointIdForNormalModelPull;
            set
            {
                lock (SaveLock)
                {
                    CurrentInformation.PreviousCheckpointIdForNormalModelPull = value;
                    Database.Save(CurrentInformation);
                }
            }
        }
        public static string PreviousCheckpointIdForHistoryPull
        {
            get => CurrentInformation.PreviousCheckpointIdForHistoryPull;
            set
            {
                lock (SaveLock)
                {
                    CurrentInformation.PreviousCheckpointIdForHistoryPull = value;
                    Database.Save(CurrentInformation);
                }
            }
        }

        public static string PreviousCheckpointIdForDeletedPull
        {
            get => CurrentInformation.PreviousCheckpointIdForDeletedPull;
            set
            {
                lock (SaveLock)
                {
                    CurrentInformation.PreviousCheckpointIdForDeletedPull = value;
                    Database.Save(CurrentInformation);
                }
            }
        }

        /// <summary>
        /// The record it finds or creates becomes the target of every later read and write.
        /// </summary>
        public static void ChangeCompanyId(string companyId)
        {
            // If the view returns several records for the id, the first one is used; with none, a
            // new record is created only in memory and reaches the database on the first save.
            var info = View.Get(companyId).FirstOrDefault();
            if (info == null)
            {
                info = new Informations
                {
                    CompanyId = companyId
                };
            }

            CurrentInformation = info;
        }

        /// <summary>
        /// The persisted per-company record. The constructor creates every collection, so a new
        /// record never has a null dictionary, list or set.
        /// </summary>
        public class Informations
        {
            public Informations()
            {
                LoginImagesRevisions = new Dictionary<string, string>();
                CommonLoginImagesRevisions = new Dictionary<string, string>();
                ScheduledReminders = new List<ScheduledReminder>();
                FormAttachementsToPush = new HashSet<string>();
                CopyExternalLinksToPush = new HashSet<string>();
                LastPullTimeById = new Dictionary<string, DateTimeOffset>();
            }

            /// <summary>
            /// A remplacer pour CompanyId une fois tout les version a jour
            /// </summary>
            [JsonProperty("CompagnieId")]
            public string CompanyId { get; set; }
            /// <summary>
            /// Read and written through the static LastUsedUserLinkIdNotification property.
            /// </summary>
            public string LastUsedUserLinkIdNotification { get; set; }
            /// <summary>
            /// LoginImage Guid -> Revision
            /// </summary>
            public Dictionary<string, string> LoginImagesRevisions { get; set; }

            /// <summary>
            /// CommonLoginImage Guid -> Revision
            /// </summary>
            public Dictionary<string, string> CommonLoginImagesRevisions { get; set; }
            /// <summary>
            /// Compared by key and value in the LogoRevision setter.
            /// </summary>
            public KeyValuePair<string, string> LogoRevision { get; set; }
            public List<ScheduledReminder> ScheduledReminders { get; set; }

            public DateTime? LastConnectedDate { get; set; }
            public SavedSynchronizationCheckStatus LastWorkspaceSyncCheckStatus { get; set; }
            public SavedSynchronizationCheckStatus LastLocalViewSyncCheckStatus { get; set; }
            /// <summary>
            /// Both flags default to false until a setter changes them.
            /// </summary>
            public bool IsLicenseFree { get; set; } = false;
            public HashSet<string> FormAttachementsToPush { get; set; }
            public HashSet<string> CopyExternalLinksToPush { get; set; }
            public bool IsFormAttachmentsToPushListConstructed { get; set; } = false;
            public bool IsExternalLinkFileNameMigrated { get; set; } = false;
            /// <summary>
            /// Has no setter, so every pull-time method mutates the dictionary created in the
            /// constructor.
            /// </summary>
            public Dictionary<string, DateTimeOffset> LastPullTimeById { get; }

            /// <summary>
            /// Plain ints default to 0 and checkpoint strings default to null in a record that has
            /// never been saved.
            /// </summary>
            public int PreviousFormModelAndTemplateModelVersionForWorkspacePull { get; set; }
            public int PreviousFormModelAndTemplateModelVersionForHistoryPull { get; set; }
            public string PreviousCheckpointIdForWorkspacePull { get; set; }
            public string PreviousCheckpointIdForNormalModelPull { get; set; }
            public string PreviousCheckpointIdForHistoryPull { get; set; }
            public string PreviousCheckpointIdForDeletedPull { get; set; }
        }

        /// <summary>
        /// Treats two reminders as equal when form model id, fire date and Reminder match, with
        /// Reminder compared through ConflictReminderEqualityComparer; two nulls are equal and a
        /// null never equals a non-null.
        /// </summary>
        public class ScheduledReminderEqualityComparer : IEqualityComparer<ScheduledReminder>
        {
            public bool Equals(ScheduledReminder x, ScheduledReminder y)
            {
                if(x == null && y == null)
                {
                    return true;
                }
                else if(x == null || y == null)
                {
                    return false;
                }

                return x.FormModelId == y.FormModelId && x.FireDate == y.FireDate && ConflictReminderEqualityComparer.Instance.Equals(x.Reminder, y.Reminder);
            }

            public int GetHashCode(ScheduledReminder scheduledReminder)
            {
                // A null reminder hashes to 0, which agrees with Equals treating two nulls as
                // equal.
                if (scheduledReminder == null) return 0;

                // The three hashes are summed as long so the sum cannot overflow int, then reduced
                // with % int.MaxValue; e.g. a sum of int.MaxValue + 5 gives 5. A negative sum
                // keeps its sign, which still fits in int.
                return
                    (int)(((long)scheduledReminder.FormModelId.SafeGetHashCode() +
                    scheduledReminder.FireDate.GetHashCode() +
                    ConflictReminderEqualityComparer.Instance.GetHashCode(scheduledReminder.Reminder)) % int.MaxValue);
            }

            /// <summary>
            /// Shared instance, so callers need not allocate a comparer.
            /// </summary>
            public static readonly ScheduledReminderEqualityComparer Instance = new ScheduledReminderEqualityComparer();
        }

        /// <summary>
        /// One pending reminder: the form model it belongs to, when it fires and the reminder
        /// settings.
        /// </summary>
        public class ScheduledReminder
        {
            public string FormModelId { get; set; }

            public DateTime FireDate { get; set; }

            public Reminder Reminder { get; set; }
        }

        public static void SaveScheduledReminders(List<ScheduledReminder> scheduledReminders)
        {
            lock (SaveLock)
            {
                // SequenceEqual uses ScheduledReminder's default equality, which the class does
                // not override, so the save is skipped only when the lists hold the same objects
                // in the same order.
                if (CurrentInformation.ScheduledReminders.SequenceEqual(scheduledReminders))
                    return;

                // Stores the caller's list itself, so later changes the caller makes to that list
                // also change the in-memory record.
                CurrentInformation.ScheduledReminders = scheduledReminders;
                Database.Save(CurrentInformation);
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it alter the record in
        /// memory without saving it.
        /// </summary>
        public static List<ScheduledReminder> GetScheduledReminders() => CurrentInformation.ScheduledReminders;

        public static Dictionary<string, string> GetCloudFileStorageLoginImagesRevisions() => CurrentInformation.LoginImagesRevisions;

        public static void SaveCloudFileStorageLoginImagesRevisions(Dictionary<string, string> revisions)
        {
            lock (SaveLock)
            {
                // == on dictionaries compares references, so the save is skipped only when the
                // exact same dictionary instance is passed in.
                if (CurrentInformation.LoginImagesRevisions == revisions)
                    return;

                CurrentInformation.LoginImagesRevisions = revisions;
                Database.Save(CurrentInformation);
            }
        }

        public static Dictionary<string, string> GetCloudFileStorageCommonLoginImagesRevisions() => CurrentInformation.CommonLoginImagesRevisions;

        public static void SaveCloudFileStorageCommonLoginImagesRevisions(Dictionary<string, string> revisions)
        {
            lock (SaveLock)
            {
                // Same reference check as for LoginImagesRevisions.
                if (CurrentInformation.CommonLoginImagesRevisions == revisions)
                    return;

                CurrentInformation.CommonLoginImagesRevisions = revisions;
                Database.Save(CurrentInformation);
            }
        }

        public static IReadOnlyCollection<string> GetFormAttachementsToPush()
        {
            lock (SaveLock)
            {
                // Copies the set under the lock, so callers can enumerate the snapshot while other
                // threads add or remove entries.
                return CurrentInformation.FormAttachementsToPush.ToArray();
            }
        }


        public static void AddFormAttachmentsToPush(IEnumerable<string> newAttachmentsToPush)
        {
            // Checked before taking the lock, so an empty input skips both the lock and the save.
            if (!newAttachmentsToPush.Any())
                return;

            lock (SaveLock)
            {
                // The set is changed and then saved while the lock is held, so a concurrent remove
                // cannot slip between them.
                CurrentInformation.FormAttachementsToPush.AddRange(newAttachmentsToPush);
                Database.Save(CurrentInformation);
            }
        }

        public static void RemoveFormAttachmentsToPush(IEnumerable<string> attachmentsPushed)
        {
            // An empty input returns before the lock and writes nothing.
            if (!attachmentsPushed.Any())
                return;

            lock (SaveLock)
            {
                CurrentInformation.FormAttachementsToPush.RemoveRange(attachmentsPushed);
                Database.Save(CurrentInformation);
            }
        }

        public static IReadOnlyCollection<string> GetExternalLinksToPush()
        {
            lock (SaveLock)
            {
                // Snapshot copy under the lock, the same way as GetFormAttachementsToPush.
                return CurrentInformation.CopyExternalLinksToPush.ToArray();
            }
        }

        public static void AddExternalLinksToPush(IEnumerable<string> newCopyExternalLinkPathsToPush)
        {
            if (!newCopyExternalLinkPathsToPush.Any())
                return;

            lock (SaveLock)
            {
                CurrentInformation.CopyExternalLinksToPush.AddRange(newCopyExternalLinkPathsToPush);
                Database.Save(CurrentInformation);
            }
        }

        public static void RemoveExternalLinksToPush(IEnumerable<string> copyExternalLinkPathsPushed)
        {
            // The ! operator has no runtime effect; a null input throws from Any before the lock
            // is taken.
            if (!copyExternalLinkPathsPushed!.Any())
                return;

            lock (SaveLock)
            {
                CurrentInformation.CopyExternalLinksToPush.RemoveRange(copyExternalLinkPathsPushed);
                Database.Save(CurrentInformation);
            }
        }

        public static void AddPullTimeById(string id, DateTimeOffset pullTime)
        {
            lock (SaveLock)
            {
                // The indexer adds the id or overwrites its previous time, so each id keeps only
                // its latest pull time.
                CurrentInformation.LastPullTimeById[id] = pullTime;
                Database.Save(CurrentInformation);
            }
        }

        public static void RemovePullTimeById(string id)
        {
            lock (SaveLock)
            {
                // Removing an id that is absent changes nothing, but the record is still saved.
                CurrentInformation.LastPullTimeById.Remove(id);
                Database.Save(CurrentInformation);
            }
        }

        public static void RemovePullTimeById(IEnumerable<string> ids)
        {
            lock (SaveLock)
            {
                // Unlike the push-list methods, this overload has no empty check, so an empty
                // input still saves the record.
                CurrentInformation.LastPullTimeById.RemoveRange(ids);
                Database.Save(CurrentInformation);
            }
        }

        public static DateTimeOffset? GetLastPullTime(string id)
        {
            // Read without SaveLock; returns null when no pull time is stored for the id.
            if (CurrentInformation.LastPullTimeById.TryGetValue(id, out var date))
            {
                return date;
            }
            else
                return null;
        }
    }
}
