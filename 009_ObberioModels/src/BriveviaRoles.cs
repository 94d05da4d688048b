/*
 * Defines the built-in permission roles as static properties. Each getter creates a new
 * PermissionsModel with a fixed role Guid. Every role except Limited then calls
 * SetAllPermissionsTo, Admin with true and the others with an OR-combined UserPermissions value,
 * while Limited keeps what the constructor gives. When the type initializes, reflection builds a
 * map from each model's RoleId to a compiled delegate for its getter. Lookups run that getter
 * again so each caller gets its own model, and GetPermissionModels reflects over the properties
 * each time instead of using the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Peak.Tools;

namespace Obberio.Models
{
    public static class BriveviaRoles
    {
        /// <summary>
        /// Passes true rather than a UserPermissions combination, unlike the other roles here.
        /// </summary>
        public static PermissionsModel Admin =>
            new PermissionsModel(new Guid("17414ede-75da-46bf-943e-5ce3489e56bb")).SetAllPermissionsTo(true, true);

        /// <summary>
        /// The UserPermissions values are OR-ed into one argument, so granting or removing a
        /// permission for this role means editing this list.
        /// </summary>
        public static PermissionsModel Management =>
            new PermissionsModel(new Guid("cbd69336-93d9-40e9-b7ae-c299de792f45")).SetAllPermissionsTo(
                UserPermissions.CanCreateDocuments
                    | UserPermissions.CanLinkDocuments
                    | UserPermissions.CanAddDeleteTagsInForm
                    | UserPermissions.HasAccessToWebsite
                    | UserPermissions.CanAccessPlanification
                    | UserPermissions.CanAccessExports
                    | UserPermissions.CanManageQuickSearches
                    | UserPermissions.CanEditArchivedForm
                    | UserPermissions.CanEditSavedResults
                    | UserPermissions.CanEditUserPermission
                    | UserPermissions.CanApplyNoProduction
                    | UserPermissions.CanSoftDelete
                    | UserPermissions.CanSearchSharedCriteria
                    | UserPermissions.CanSeeActionDetails
                    | UserPermissions.WebAppCanAddTagsThroughEnteredValues
                    | UserPermissions.WebAppCanGenerateAutoIncrementedKeys
                    | UserPermissions.CanAccessQuickSearches
                    | UserPermissions.CanAccessSavedResults
                    | UserPermissions.CanAccessRecords
                    | UserPermissions.CanAccessSharedCriteria
                    | UserPermissions.CanAccessAutoIncrementedKeys
                    | UserPermissions.CanClearTableWithTableFiller
                    | UserPermissions.CanAccessAdminSections
                    | UserPermissions.CanAccessDownloadLink
                    | UserPermissions.CanUnlinkDocuments
                    | UserPermissions.CanAddAdditionalTagsAtFormCreation
                    | UserPermissions.CanDeleteTagsInForm
                    | UserPermissions.CanDeleteAdditionalTagsAtFormCreation
                    | UserPermissions.CanDeleteRows,
                true
            );

        /// <summary>
        /// Grants no document creation, linking or tag editing. It covers website, search,
        /// saved-result, shared-criteria, admin-section and download access, plus key generation
        /// and row deletion.
        /// </summary>
        public static PermissionsModel Observer =>
            new PermissionsModel(new Guid("979f28e0-f976-401d-81bd-3cadd334fed4")).SetAllPermissionsTo(
                UserPermissions.HasAccessToWebsite
                    | UserPermissions.CanManageQuickSearches
                    | UserPermissions.CanSearchSharedCriteria
                    | UserPermissions.WebAppCanGenerateAutoIncrementedKeys
                    | UserPermissions.CanAccessQuickSearches
                    | UserPermissions.CanAccessSavedResults
                    | UserPermissions.CanAccessSharedCriteria
                    | UserPermissions.CanAccessAdminSections
                    | UserPermissions.CanAccessDownloadLink
                    | UserPermissions.CanDeleteRows,
                true
            );

        /// <summary>
        /// Grants document and tag work but no HasAccessToWebsite, so it has no search, admin or
        /// download flags.
        /// </summary>
        public static PermissionsModel Standard =>
            new PermissionsModel(new Guid("83de0dea-ead5-4064-a434-fef0aa76d935")).SetAllPermissionsTo(
                UserPermissions.CanCreateDocuments
                    | UserPermissions.CanLinkDocuments
                    | UserPermissions.CanAddDeleteTagsInForm
                    | UserPermissions.WebAppCanAddTagsThroughEnteredValues
                    | UserPermissions.WebAppCanGenerateAutoIncrementedKeys
                    | UserPermissions.CanAddAdditionalTagsAtFormCreation
                    | UserPermissions.CanDeleteAdditionalTagsAtFormCreation
                    | UserPermissions.CanDeleteRows,
                true
            );

        /// <summary>
        /// There is no SetAllPermissionsTo call, so this model keeps whatever the PermissionsModel
        /// constructor sets for this RoleId.
        /// </summary>
        public static PermissionsModel Limited => new PermissionsModel(new Guid("745db642-2103-4c73-9c09-8f56d1a73bf5"));

        //The property getter is some sort of lazy method, every time we access the property a new object is returned
        private static readonly Dictionary<Guid, Func<PermissionsModel>> PropertyByRoleId = typeof(BriveviaRoles)
            .GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(propInfo => propInfo.GetValue(null) is PermissionsModel)
            .ToDictionary(
                (propInfo) => ((PermissionsModel)propInfo.GetValue(null)).RoleId,
                (propInfo) => Expression.Lambda<Func<PermissionsModel>>(Expression.Property(null, propInfo)).Compile()
            );

        /// <summary>
        /// Returns the key collection of the map built at type initialization, one RoleId per
        /// public static PermissionsModel property.
        /// </summary>
        public static IEnumerable<Guid> GetPermissionModelIds() => PropertyByRoleId.Keys;

        /// <summary>
        /// The query is lazy, so each enumeration calls every getter again and yields new models.
        /// OfType drops values that are not a PermissionsModel, including null.
        /// </summary>
        public static IEnumerable<PermissionsModel> GetPermissionModels() =>
            typeof(BriveviaRoles)
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(propInfo => propInfo.GetValue(null))
                .OfType<PermissionsModel>();

        /// <summary>
        /// Finds the compiled getter delegate stored for the id in the map built when the type
        /// initializes, and passes it to Execute; an unknown id returns null. Building that map
        /// calls each getter twice and throws on a repeated RoleId, so two roles sharing a Guid
        /// stop the type from initializing.
        /// </summary>
        public static PermissionsModel? GetPermissionModel(Guid id)
        {
            if (!PropertyByRoleId.TryGetValue(id, out var getProperty))
            {
                return null;
            }

            return getProperty.Execute();
        }

        /// <summary>
        /// Wraps GetPermissionModel. A known id returns true with a new model; an unknown id
        /// returns false with null.
        /// </summary>
        public static bool TryGetPermissionModel(Guid id, out PermissionsModel? permissionsModel)
        {
            permissionsModel = GetPermissionModel(id);
            return permissionsModel is not null;
        }
    }
}
