/*
 * Stores one role's boolean permission flags, keyed by UserPermissions, together with a set of
 * user tags and a set of file-storage companies; UserPermissionsJsonConverter reads and writes it.
 * KnownPermissions drives every loop here, so copying, comparing and hashing all cover the same
 * permissions in the same order. Every SetAllPermissionsTo overload turns its source into a
 * predicate and passes it to the predicate overload, which writes each permission through the
 * indexer. RoleEquals compares the role id and the flags only, while Equals and GetHashCode also
 * cover the tag and company sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obberio.Models.Users;
using Peak.Tools;

namespace Obberio.Models
{
    [JsonConverter(typeof(UserPermissionsJsonConverter))]
    public class PermissionsModel
    {
        /// <summary>
        /// Every UserPermissions value other than None, read once from the enum; its order is also
        /// the bit position each permission takes in GetHashCode.
        /// </summary>
        public static readonly IReadOnlyCollection<UserPermissions> KnownPermissions =
            Enum.GetValues(typeof(UserPermissions))
                .Cast<UserPermissions>()
                .Except(UserPermissions.None)
                .ToArray();

        /// <summary>
        /// Permissions whose default is true; on read, the converter sets to true any of these that
        /// the JSON does not mention.
        /// </summary>
        internal static readonly IReadOnlyCollection<UserPermissions> PermissionsWithInvertedDefaultValue =
            new[]
            {
                UserPermissions.CanCreateDocuments,
                UserPermissions.CanLinkDocuments,
                UserPermissions.CanImportDocuments,
                UserPermissions.CanAddDeleteDefaultTags,
                UserPermissions.CanAddDeleteTagsInForm,
                UserPermissions.HasAccessToWebsite,
                UserPermissions.CanAccessPlanification,
                UserPermissions.CanAccessExports,
                UserPermissions.CanManageQuickSearches,
                UserPermissions.CanEditArchivedForm,
                UserPermissions.CanEditSavedResults,
                UserPermissions.CanEditUserPermission,
                UserPermissions.CanApplyNoProduction,
                UserPermissions.CanSoftDelete,
                UserPermissions.CanAccessBIDashboards,
                UserPermissions.CanSearchSharedCriteria
            };

        /// <summary>
        /// Maps each known permission to its default: true if it is in the inverted list, false
        /// otherwise. The converter uses it to skip writing values that equal their default.
        /// </summary>
        internal static readonly IReadOnlyDictionary<UserPermissions, bool> DefaultPermissionValues =
            KnownPermissions.ToDictionary(
                p => p,
                p => PermissionsWithInvertedDefaultValue.Contains(p)
            );

        /// <summary>
        /// Every known permission starts false here, not at DefaultPermissionValues; the true
        /// defaults are applied only by the converter's read.
        /// </summary>
        public PermissionsModel(Guid roleId)
        {
            RoleId = roleId;

            Permissions = KnownPermissions.ToDictionary(kvp => kvp, kvp => false);
            UserTags = new HashSet<string>();
            FileStorageAccessibleCompanies = new HashSet<string>();
            MissingProperties = new List<JProperty>();
        }

        /// <summary>
        /// The converter compares this with 18 to choose which permissions it writes and where the
        /// user tags go in the output.
        /// </summary>
        internal int LinkedUserModelVersion { get; set; }
        public Guid RoleId { get; set; }

        public HashSet<string> UserTags { get; internal set; }
        public HashSet<string> FileStorageAccessibleCompanies { get; set; }

        internal Dictionary<UserPermissions, bool> Permissions { get; }
        /// <summary>
        /// JSON properties the converter did not recognise on read; it writes them back unchanged
        /// so they survive a round trip.
        /// </summary>
        internal List<JProperty> MissingProperties { get; }

        /// <summary>
        /// Handles a single permission at a time: a value whose text contains a comma, as enum
        /// formatting gives for a combination of flags, is rejected. The getter returns false for a
        /// key that is not in the dictionary, and the setter adds the key if it is absent.
        /// </summary>
        public bool this[UserPermissions perm]
        {
            get
            {
                if (perm.ToString().Contains(','))
                {
                    throw new ArgumentException(
                        $"Cannot get multiple permissions at once: {perm}", nameof(perm));
                }
                return Permissions.TryGetValue(perm, out bool value) && value;
            }
            set
            {
                if (perm.ToString().Contains(','))
                {
                    throw new ArgumentException(
                        $"Cannot set multiple permissions at once: {perm}", nameof(perm));
                }

                Permissions[perm] = value;
            }
        }

        /// <summary>
        /// Copies the role id and the flags only; UserTags and FileStorageAccessibleCompanies keep
        /// their current contents.
        /// </summary>
        public void UpdateRolePermissionsTo(PermissionsModel permissions, bool ignoreCanAccessFileStorage = true)
        {
            RoleId = permissions.RoleId;
            SetAllPermissionsTo(permissions, ignoreCanAccessFileStorage);
        }

        /// <summary>
        /// Sets each permission to whether the mask contains it; for example, passing A|B sets A
        /// and B true and every other permission false.
        /// </summary>
        public PermissionsModel SetAllPermissionsTo(UserPermissions permission, bool ignoreCanAccessFileStorage = true)
        {
            return SetAllPermissionsTo(p => permission.HasFlag(p), ignoreCanAccessFileStorage);
        }

        public PermissionsModel SetAllPermissionsTo(bool value, bool ignoreCanAccessFileStorage = true)
        {
            return SetAllPermissionsTo(_ => value, ignoreCanAccessFileStorage);
        }

        /// <summary>
        /// Reads, by reflection, the CustomRole property that has the same name as each permission.
        /// If no such property exists, the chain yields null and TryParse fails, so the permission
        /// becomes false; text that is not a boolean also gives false.
        /// </summary>
        public PermissionsModel SetAllPermissionsTo(CustomRole customRole, bool ignoreCanAccessFileStorage = true)
        {
            return SetAllPermissionsTo(p =>
                bool.TryParse(typeof(CustomRole).GetProperty(p.ToString())?.GetValue(customRole).ToString(),
                out bool value) && value, ignoreCanAccessFileStorage);
        }

        public PermissionsModel SetAllPermissionsTo(PermissionsModel permissionsModel,
            bool ignoreCanAccessFileStorage = true)
        {
            return SetAllPermissionsTo(p => permissionsModel[p], ignoreCanAccessFileStorage);
        }

        /// <summary>
        /// By default CanAccessFileStorage is skipped, so it keeps its current value. Returns this
        /// so calls can be chained.
        /// </summary>
        public PermissionsModel SetAllPermissionsTo(Func<UserPermissions, bool> predicate,
            bool ignoreCanAccessFileStorage = true)
        {
            foreach (UserPermissions permission in KnownPermissions)
            {
                if (ignoreCanAccessFileStorage && permission == UserPermissions.CanAccessFileStorage) continue;
                this[permission] = predicate.Execute(permission);
            }

            return this;
        }

        /// <summary>
        /// ORs every granted key into one mask, or uses None when nothing is granted, then tests
        /// HasFlag. The result is true only if every bit asked for is granted: with A and B
        /// granted, A|B gives true and A|C gives false; asking for None always gives true.
        /// </summary>
        public bool HasPermissions(UserPermissions permissions)
        {
            return Permissions.Where(p => p.Value)
                .Select(p => p.Key)
                .DefaultIfEmpty(UserPermissions.None)
                .Aggregate((current, next) => current | next)
                .HasFlag(permissions);
        }

        /// <summary>
        /// Anything that is not a PermissionsModel is unequal. Tags and companies are not compared,
        /// and by default CanAccessFileStorage is left out.
        /// </summary>
        public bool RoleEquals(object obj, bool ignoreCanAccessFileStorage = true)
        {
            if (!(obj is PermissionsModel other))
            {
                return false;
            }

            bool isEqual = RoleId == other.RoleId;
            foreach (UserPermissions permission in KnownPermissions)
            {
                if (ignoreCanAccessFileStorage && permission == UserPermissions.CanAccessFileStorage) continue;

                isEqual &= this[permission] == other[permission];
            }

            return isEqual;
        }

        /// <summary>
        /// Lazily yields the granted permissions in dictionary order; the result reflects later
        /// changes if it is enumerated again.
        /// </summary>
        public IEnumerable<UserPermissions> GetPermissions()
        {
            return Permissions.Where(p => p.Value)
                .Select(p => p.Key);
        }

        /// <summary>
        /// Passes false, so CanAccessFileStorage is compared here, unlike in the default
        /// RoleEquals. The two sets are compared with ScrambledEquals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is PermissionsModel other))
            {
                return false;
            }

            return RoleEquals(other, false) &&
                   UserTags.ScrambledEquals(other.UserTags) &&
                   FileStorageAccessibleCompanies.ScrambledEquals(other.FileStorageAccessibleCompanies);
        }

        /// <summary>
        /// XOR-folding the tag and company hashes makes them independent of set enumeration order.
        /// Each permission adds its bool hash (1 for true, 0 for false) shifted by its index, so a
        /// granted permission at index 3 adds 8.
        /// </summary>
        public override int GetHashCode()
        {
            return RoleId.GetHashCode() +
                   UserTags.Aggregate(0, (hash, tag) => hash ^ (tag?.GetHashCode() ?? 0)) +
                   FileStorageAccessibleCompanies.Aggregate(0, (hash, company) => hash ^ (company?.GetHashCode() ?? 0)) +
                   KnownPermissions.Select((perm, index) => // Order is important because 0 is valid value
                       this[perm].GetHashCode() << index
                                                 ).Sum();
        }
    }
}
