/*
 * Central lookup of names and addresses that the rest of the program reads: search index names,
 * database names, CouchDB filter and view identifiers, service module keys, sync step names, cloud
 * file storage paths and the HTTP endpoints of the web site. Values that depend on the environment
 * are not stored here. They are read on each access from the IConfiguration object held in
 * CurrentConfiguration, so replacing that object, or changing its InfraRegion, changes every host,
 * URI, database name and token at once. Three tables are built once by reflection over nested
 * classes: AllFilters, CompanyViews and Modules. Adding a nested class or constant of the matching
 * shape is enough to register it in them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Peak.Tools;
using Obberio.Models;

namespace Obberio
{
    /// <summary>
    /// Holds only static members and nested types. The configuration reference is the one piece of
    /// state that can change at run time; everything else is a fixed string or is computed from
    /// that reference.
    /// </summary>
    public static class PeakConstants
    {
        /// <summary>
        /// Any read of CurrentConfiguration, including reads made from inside the nested classes,
        /// runs this constructor first. The property therefore starts as a Release instance instead
        /// of null, even if no caller ever assigns it.
        /// </summary>
        static PeakConstants()
        {
            CurrentConfiguration = new Release();
        }

        /// <summary>
        /// Replacing this reference takes effect on the next read of any derived member, because
        /// those members are getters and nothing caches their results. The lazy reflection tables
        /// are unaffected, since they never read the configuration. Assigning null makes every
        /// configuration-backed getter throw NullReferenceException.
        /// </summary>
        public static IConfiguration CurrentConfiguration { get; set; }

        #region Database Static

        /// <summary>
        /// Index names used for Elasticsearch. Per-company aliases are built from them with
        /// GetAliasName.
        /// </summary>
        public static class Elasticsearch
        {
            public static string GeneralDateSuggestIndexName => "generaldatesuggest";
            public static string GeneralDateInputSuggestIndexName => "generaldateinputsuggest";
            public static string GeneralInputSuggestIndexName => "generalinputsuggest";
            public static string GeneralSharedCriteriaSuggestIndexName => "generalsharedcriteriasuggest";
            public static string SearchableFormModelIndexName => "searchableformmodel";
            public static string SearchableSavedResultsIndexName => "searchablesavedresults";
            public static string SearchableSharedCriteriaIndexName => "searchablesharedcriteria";
            public static string SavedCriteriasPercolatorIndexName => "savedcriteriaspercolator";

            /// <summary>
            /// All three document types resolve through GeneralType, so they share the single
            /// "_doc" type name. Changing GeneralType changes all of them.
            /// </summary>
            public static string FormModelType => GeneralType;
            public static string SavedResultsType => GeneralType;
            public static string SharedCriteriaType => GeneralType;
            public static string GeneralType => "_doc";

            /// <summary>
            /// The form model index maps to the bare company id; every other index gets the company
            /// id, an underscore and the index name. For example, company "c1" with
            /// SearchableFormModelIndexName gives "c1", and with SearchableSavedResultsIndexName
            /// gives "c1_searchablesavedresults". The comparison is an exact, case-sensitive string
            /// match.
            /// </summary>
            public static string GetAliasName(string indexName, string companyId)
            {
                return companyId + (indexName == SearchableFormModelIndexName ? string.Empty : "_" + indexName);
            }
        }

        /// <summary>
        /// The first three names are fixed. CloudCommon and WebSite come from the current
        /// configuration on each read, so they differ between configuration classes;
        /// InfraSwitcherTest, for example, can supply any common database name through its
        /// constructor.
        /// </summary>
        public static class Databases
        {
            public static string LocalCommon => "common";

            public static string CouchUsers => "_users";

            public static string Replicator => "_replicator";

            public static string CloudCommon => CurrentConfiguration.CommonDatabaseName;
            public static string WebSite => CurrentConfiguration.WebSiteDatabaseName;
        }

        /// <summary>
        /// Each nested class describes one filter. Name is the filter's own name,
        /// DesignDocumentName is the design document that holds it, and CompleteName joins the two
        /// as "designdoc/name". Any property ending in "Key" names a parameter the filter reads.
        /// </summary>
        public static class Filter
        {
            public static string RemoteDesignDocument => "RemoteFilters";
            public static string IpadDesignDocument => "IpadFilters";
            /// <summary>
            /// CommonDesignDocument and WebDesignDocument hold the same string. Filters declared
            /// against either one produce identical CompleteName prefixes.
            /// </summary>
            public static string CommonDesignDocument => "Filters";
            public static string WebDesignDocument => "Filters";

            /// <summary>
            /// Builds the filter table once, on first access to AllFilters. It takes every public
            /// nested class except the six listed and keys each entry by that class's CompleteName,
            /// read by reflection. The value is the array of string values of its public static
            /// properties whose names end in "Key". Any included class must therefore declare a
            /// public static string CompleteName, or the lookup returns null and the build throws.
            /// Two classes with the same CompleteName make ToDictionary throw. A "Key" property
            /// that is not a string fails the cast.
            /// </summary>
            private static readonly Lazy<Dictionary<string, string[]>> _allFilters = new(() => typeof(Filter)
                .GetNestedTypes(BindingFlags.Public | BindingFlags.Static)
                .Where(t => /* These filters are desactivated, replaced or not interesting */
                    t != typeof(SharedCriteria)
                    && t != typeof(SiteAndRegroupment)
                    && t != typeof(LicenseToBeFree)
                    && t != typeof(LocalCheckpointByCompanyId)
                    && t != typeof(CompaniesForCompanyId)
                    && t != typeof(CouchDBObberioUser))
                .ToDictionary(t => (string)t.GetProperty("CompleteName", BindingFlags.Public | BindingFlags.Static).GetValue(null),
                    t => t.GetProperties(BindingFlags.Public | BindingFlags.Static)
                        .Where(p => p.Name.EndsWith("Key"))
                        .Select(p => (string)p.GetValue(null))
                        .ToArray()));

            /// <summary>
            /// Example entry: key "IpadFilters/NormalModelsByVersions5" maps to the five
            /// model-version key names declared in NormalModels. Classes without Key properties,
            /// such as DeletedModels, map to an empty array. Reflection does not guarantee property
            /// order, so callers should not depend on the position of a key within an array.
            /// </summary>
            public static Dictionary<string, string[]> AllFilters => _allFilters.Value;

            /// <summary>
            /// Excluded from AllFilters, but its name can still be read directly. Its CompleteName
            /// is "Filters/SharedCriteria".
            /// </summary>
            public static class SharedCriteria
            {
                public static string Name => nameof(SharedCriteria);
                public static string DesignDocumentName => WebDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// Excluded from AllFilters. Its Name value differs from the class name.
            /// </summary>
            public static class CouchDBObberioUser
            {
                public static string Name => "ObberioUser";
                public static string DesignDocumentName => CommonDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }


            /// <summary>
            /// Name does not match the class name, so queries must use Name or CompleteName. Its
            /// single key lands in AllFilters as a one-element array.
            /// </summary>
            public static class UsersByUserModelVersion
            {
                public static string Name => "FilterByUserModel2";
                public static string DesignDocumentName => IpadDesignDocument;
                public static string ModelVersionKey => "UserModelVersion";
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// Declares four Key properties. Because the class is excluded from AllFilters, none of
            /// them appear in that table; callers that use this filter must read the keys directly.
            /// </summary>
            public static class CompaniesForCompanyId
            {
                public static string Name => "CompaniesForCompanyId3";
                public static string DesignDocumentName => CommonDesignDocument;
                public static string CompanyIdKey => "CompanyId";
                public static string RegroupmentIdsKey => "RegroupmentIds";
                public static string SiteModelVersionKey => "SiteModelVersion";
                public static string RegroupmentModelVersionKey => "RegroupmentModelVersion";
                public static string CompleteName => DesignDocumentName + '/' + Name;

            }

            public static class SiteAndRegroupment
            {
                public static string Name => nameof(SiteAndRegroupment);
                public static string DesignDocumentName => CommonDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class LicenseToBeFree
            {
                public static string Name => nameof(LicenseToBeFree);
                public static string DesignDocumentName => CommonDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class LocalCheckpointByCompanyId
            {
                public static string Name => nameof(LocalCheckpointByCompanyId);
                public static string DesignDocumentName => CommonDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// Three properties end in "Key", including the one spelled TemplateModeVersionKey. All
            /// three go into AllFilters, because collection goes by the name suffix and not by
            /// exact spelling.
            /// </summary>
            public static class WorkspaceModels
            {
                public static string Name => "WorkspaceModelsByVersions";
                public static string DesignDocumentName => IpadDesignDocument;
                public static string TemplateModeVersionKey => "TemplateModelVersion";
                public static string FormModelVersionKey => "FormModelVersion";
                public static string ConfigurationsModelVersionKey => "ConfigurationsModelVersion";
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// The five Key properties form this filter's parameter list in AllFilters. Adding
            /// another model version here only requires a new property whose name ends in "Key".
            /// </summary>
            public static class NormalModels
            {
                public static string Name => "NormalModelsByVersions5";
                public static string DesignDocumentName => IpadDesignDocument;
                public static string UserModelVersionKey => "UserModelVersion";
                public static string ExistingTagModelVersionKey => "ExistingTagModelVersion";
                public static string EqualizedListModelVersionKey => "EqualizedListModelVersion";
                public static string LinkRevisionModelVersionKey => "LinkRevisionModelVersion";
                public static string TaskScheduleModelVersionKey => "TaskScheduleModelVersion";
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class DeletedModels
            {
                public static string Name => "DeletedModel";
                public static string DesignDocumentName => IpadDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class CustomRoles
            {
                public static string Name => nameof(CustomRoles);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class FormModelArchivedByVersion
            {
                public static string Name => "FormModelArchivedByVersion2";
                public static string DesignDocumentName => IpadDesignDocument;
                public static string ModelVersionKey => "FormModelVersion";
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class TemplateModelsAndExistingTags
            {
                public static string Name => "TemplateAndExistingTagsModels";
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class LimitNotifications
            {
                public static string Name => nameof(LimitNotifications);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class FormAndTemplateModelIdsByRefLinkPath
            {
                public static string Name => nameof(FormAndTemplateModelIdsByRefLinkPath);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// Contributes three parameter names to AllFilters: the model version, the legacy
            /// username and the user link id.
            /// </summary>
            public static class DisplayNotifications
            {
                public static string Name => "DisplayNotification";
                public static string DesignDocumentName => IpadDesignDocument;
                public static string ModelVersionKey => "DisplayNotificationModelVersion";
                public static string LegacyUsernameKey => "Username";
                public static string UserLinkIdKey => "UserLinkId";

                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// Same parameter layout as DisplayNotifications, under its own filter name.
            /// </summary>
            public static class SignatureNotifications
            {
                public static string Name => "SignatureNotification";
                public static string DesignDocumentName => IpadDesignDocument;
                public static string ModelVersionKey => "SignatureNotificationModelVersion";
                public static string LegacyUsernameKey => "Username";
                public static string UserLinkIdKey => "UserLinkId";

                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// Parameters are the model version and the license id. There is no user-based key.
            /// </summary>
            public static class SyncStatusNotifications
            {
                public static string Name => "SyncStatusNotification";
                public static string DesignDocumentName => IpadDesignDocument;
                public static string ModelVersionKey => "SyncStatusNotificationModelVersion";
                public static string LicenseIdKey => "LicenseId";

                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// Unlike the other notification filters, this one lives in the remote design document
            /// and is keyed by a SignalR client id.
            /// </summary>
            public static class SignatureResponseNotifications
            {
                public static string Name => "SignatureResponseNotification";
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string ModelVersionKey => "SignatureResponseNotificationModelVersion";
                public static string SignalRClientIdKey => "SignalRClientId";

                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class FoldersHierarchy
            {
                public static string Name => nameof(FoldersHierarchy);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class FormModelsNotDeleted
            {
                public static string Name => nameof(FormModelsNotDeleted);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class FormModelsSoftDeleted
            {
                public static string Name => nameof(FormModelsSoftDeleted);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class FormModelsDeleted
            {
                public static string Name => nameof(FormModelsDeleted);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class FormModelsOnly
            {
                public static string Name => nameof(FormModelsOnly);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class FormAndTemplateModels
            {
                public static string Name => nameof(FormAndTemplateModels);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class SavedCriterias
            {
                public static string Name => nameof(SavedCriterias);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class SavedResults
            {
                public static string Name => nameof(SavedResults);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// Uses its own design document name, not one of the shared constants above, so
            /// changing those constants does not move this filter.
            /// </summary>
            public static class ThroughShipyard
            {
                public static string Name => nameof(ThroughShipyard);
                public static string DesignDocumentName => "ShipyardFilters";
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class FormModelToRestore
            {
                public static string Name => nameof(FormModelToRestore);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            /// <summary>
            /// Also uses a dedicated design document name, separate from the constant shared by
            /// Common and Web.
            /// </summary>
            public static class GenericTasks
            {
                public static string Name => nameof(GenericTasks);
                public static string DesignDocumentName => "Web_Filters";
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }

            public static class NoProductionResults
            {
                public static string Name => nameof(NoProductionResults);
                public static string DesignDocumentName => RemoteDesignDocument;
                public static string CompleteName => DesignDocumentName + '/' + Name;
            }
        }

        /// <summary>
        /// Each nested class names one CouchDB view. In every class shown, DesignDocumentName
        /// returns Name, so the design document and the view share one identifier.
        /// </summary>
        public static class View
        {
            /// <summary>
            /// Built once, on first access to CompanyViews. It takes every public nested class
            /// except the six excluded user- and company-scoped views and reads each one's
            /// DesignDocumentName and Name by reflection into a pair. An included class that lacks
            /// either property makes the build throw. The array order is whatever reflection
            /// returns.
            /// </summary>
            private static readonly Lazy<KeyValuePair<string, string>[]> _companyViews = new(() => typeof(View)
                .GetNestedTypes(BindingFlags.Public | BindingFlags.Static)
                .Where(t => t != typeof(UserCompanyMappingByUserLinkId))
                .Where(t => t != typeof(UserCompanyMappingByUsername))
                .Where(t => t != typeof(CompaniesByCloudFileStorageSystem))
                .Where(t => t != typeof(CompaniesByType))
                .Where(t => t != typeof(RegroupmentIdsByCompanyId))
                .Where(t => t != typeof(CouchUserByCompanyId))
                .Select(t => new KeyValuePair<string, string>(
                      (string)t.GetProperty("DesignDocumentName", BindingFlags.Public | BindingFlags.Static).GetValue(null),
                      (string)t.GetProperty("Name", BindingFlags.Public | BindingFlags.Static).GetValue(null))).ToArray());

            /// <summary>
            /// Each pair is (design document, view name). For example, Conflicts yields
            /// ("Conflicts", "Conflicts"), and UserByUserLinkId yields ("UserByUserLinkIdWeb",
            /// "UserByUserLinkIdWeb") because its Name differs from its class name.
            /// </summary>
            public static KeyValuePair<string, string>[] CompanyViews => _companyViews.Value;

            public static class Conflicts
            {
                public static string Name => nameof(Conflicts);
                public static string DesignDocumentName => Name;
            }

            public static class UserIdBySubjectId
            {
                public static string Name => nameof(UserIdBySubjectId);
                public static string DesignDocumentName => Name;
            }

            public static class UserByUserUsername
            {
                public static string Name => nameof(UserByUserUsername);
                public static string DesignDocumentName => Name;
            }

            public static class UserLiteByUserUsername
            {
                public static string Name => nameof(UserLiteByUserUsername);
                public static string DesignDocumentName => Name;
            }

            public static class UserCompanyMappingByUsername
            {
                public static string Name => nameof(UserCompanyMappingByUsername);
                public static string DesignDocumentName => Name;
            }

            public static class UserCompanyMappingByUserLinkId
            {
                public static string Name => nameof(UserCompanyMappingByUserLinkId);
                public static string DesignDocumentName => Name;
            }

            /// <summary>
            /// Name carries a suffix that the class name does not. Since DesignDocumentName
            /// forwards Name, both halves of the CouchDB path use the suffixed string.
            /// </summary>
            public static class UserByUserLinkId
            {
                public static string Name => "UserByUserLinkIdWeb";
                public static string DesignDocumentName => Name;
            }

            public static class SoftDeletedUserByUsername
            {
                public static string Name => nameof(SoftDeletedUserByUsername);
                public static string DesignDocumentName => Name;
            }

            /// <summary>
            /// Excluded from CompanyViews. Its Name value does not match the class name.
            /// </summary>
            public static class CouchUserByCompanyId
            {
                public static string Name => "UserByCompanyId";
                public static string DesignDocumentName => Name;
            }

            /// <summary>
            /// Name differs from the class name. Code that builds view paths must use the property,
            /// not nameof on the class.
            /// </summary>
            public static class FormModelLite
            {
                public static string Name => "FormsLite";
                public static string DesignDocumentName => Name;
            }

            public static class FormsByIsNotArchived
            {
                public static string Name => nameof(FormsByIsNotArchived);
                public static string DesignDocumentName => Name;
            }

            /// <summary>
            /// Name differs from the class name, for the same reason as FormModelLite above.
            /// </summary>
            public static class FormModelCountByIsArchived
            {
                public static string Name => "FormsCountByIsArchived";
                public static string DesignDocumentName => Name;
            }

            public static class TemplateModelLite
            {
                public static string Name => "TemplatesLite";
                public static string DesignDocumentName => Name;
            }

            public static class TemplateModelCount
            {
                public static string Name => "TemplatesCount";
                public static string DesignDocumentName => Name;
            }

            public static class ExistingTag
            {
                public static string Name => nameof(ExistingTag);
                public static string DesignDocumentName => Name;
            }


            public static class OnlyHeadLinkRevisionByOriginalPath
            {
                public static string Name => nameof(OnlyHeadLinkRevisionByOriginalPath);
                public static string DesignDocumentName => Name;
            }

            /// <summary>
            /// IsGrouped is declared only here. The CompanyViews builder never reads it, so any
            /// grouping behaviour depends on callers reading it directly.
            /// </summary>
            public static class TagsByRefLinkHistoryId
            {
                public static string Name => nameof(TagsByRefLinkHistoryId);
                public static string DesignDocumentName => Name;
                public static bool IsGrouped => true;
            }

            public static class FormAndTemplateModelIdsByRefLinkHistoryId
            {
                public static string Name => nameof(FormAndTemplateModelIdsByRefLinkHistoryId);
                public static string DesignDocumentName => Name;
            }

            public static class OnlyHeadLinkRevisionByHistoryId
            {
                public static string Name => nameof(OnlyHeadLinkRevisionByHistoryId);
                public static string DesignDocumentName => Name;
            }

            public static class OnlyHeadLinkRevisionLiteByHistoryId
            {
                public static string Name => nameof(OnlyHeadLinkRevisionLiteByHistoryId);
                public static string DesignDocumentName => Name;
            }

            public static class CustomRoleByName
            {
                public static string Name => nameof(CustomRoleByName);
                public static string DesignDocumentName => Name;
            }

            public static class TaskSchedulesByName
            {
                public static string Name => nameof(TaskSchedulesByName);
                public static string DesignDocumentName => Name;
            }

            public static class SavedCriteriasWithSubscribed
            {
                public static string Name => nameof(SavedCriteriasWithSubscribed);
                public static string DesignDocumentName => Name;
            }

            public static class NotifiedFormModelBySavedCriteriasIdAndFormModelId
            {
                public static string Name => nameof(NotifiedFormModelBySavedCriteriasIdAndFormModelId);
                public static string DesignDocumentName => Name;
            }

            public static class SavedCriteriasUsersBySavedCriteriasId
            {
                public static string Name => nameof(SavedCriteriasUsersBySavedCriteriasId);
                public static string DesignDocumentName => Name;
            }

            /// <summary>
            /// One of the six views left out of CompanyViews.
            /// </summary>
            public static class RegroupmentIdsByCompanyId
            {
                public static string Name => nameof(RegroupmentIdsByCompanyId);
                public static string DesignDocumentName => Name;
            }

            public static class UsersWithCurrentModelVersion
            {
                public static string Name => nameof(UsersWithCurrentModelVersion);
                public static string DesignDocumentName => Name;
            }

            public static class CompaniesByCloudFileStorageSystem
            {
                public static string Name => nameof(CompaniesByCloudFileStorageSystem);
                public static string DesignDocumentName => Name;
            }

            public static class CompaniesByType
            {
                public static string Name => nameof(CompaniesByType);
                public static string DesignDocumentName => Name;
            }

            public static class GroupedListIdByCompanyId
            {
                public static string Name => nameof(GroupedListIdByCompanyId);
                public static string DesignDocumentName => Name;
            }

            public static class RecoveryDraftLite
            {
                public static string Name => nameof(RecoveryDraftLite);
                public static string DesignDocumentName => Name;
            }

            public static class UsersWithModelVersion9
            {
                public static string Name => nameof(UsersWithModelVersion9);
                public static string DesignDocumentName => Name;
            }

            public static class UsersWithModelVersion10
            {
                public static string Name => nameof(UsersWithModelVersion10);
                public static string DesignDocumentName => Name;
            }
        }
        #endregion

        #region CloudDatabase

        /// <summary>
        /// URIs are rebuilt from the current configuration on each access, so a change of
        /// configuration or region is seen on the next read.
        /// </summary>
        public static class CloudDataUri
        {
            public static Uri Uri => new Uri($"{Protocol}://{Host}:{Port}");
            /// <summary>
            /// Each database URI adds a database name to the base Uri through the Append extension.
            /// The name comes from Databases, so WebSite and CloudCommon also follow the
            /// configuration.
            /// </summary>
            public static Uri WebDatabaseUri => Uri.Append(Databases.WebSite);
            public static Uri CouchUsersDatabaseUri => Uri.Append(Databases.CouchUsers);
            public static Uri CommonDatabaseUri => Uri.Append(Databases.CloudCommon);
            public static int Port => CurrentConfiguration.CloudDataPort;
            public static string Host => CurrentConfiguration.CloudDataHost;
            public static string Protocol => CurrentConfiguration.CloudDataProtocol;
        }

        /// <summary>
        /// Same layout as CloudDataUri, except the port is read straight from the configuration and
        /// there is no Port property.
        /// </summary>
        public static class AzureCloudDataUri
        {
            public static Uri Uri => new Uri($"{Protocol}://{Host}:{CurrentConfiguration.AzureCloudDataPort}");
            public static Uri WebDatabaseUri => Uri.Append(Databases.WebSite);
            public static Uri CouchUsersDatabaseUri => Uri.Append(Databases.CouchUsers);
            public static Uri CommonDatabaseUri => Uri.Append(Databases.CloudCommon);
            public static string Host => CurrentConfiguration.AzureCloudDataHost;
            public static string Protocol => CurrentConfiguration.AzureCloudDataProtocol;
        }

        #endregion

        #region MySql

        /// <summary>
        /// Forwards the MySQL server values from the current configuration; nothing here is cached.
        /// </summary>
        public static class MySqlInfos
        {
            public static string ServerName => CurrentConfiguration.MySqlServerName;
            public static int ServerPort => CurrentConfiguration.MySqlServerPort;
            public static string ServerUrl => CurrentConfiguration.MySqlServerUrl;
        }

        #endregion
        #region Infrastructure

        /// <summary>
        /// Two fixed infrastructure identifiers. Neither depends on the configuration.
        /// </summary>
        public static class Infrastructure
        {
            public static string Perseus => "perseus";
            public static string CouchDB => "couchdb";
        }

        #endregion

        #region Notification

        public static class Notification
        {
            /// <summary>
            /// Fixed at 14 days for every configuration.
            /// </summary>
            public static int NotificationMaxTotalDays => 14;
        }
        #endregion

        #region ElasticsearchDatabase

        /// <summary>
        /// Picks between the one-node and three-node Elasticsearch endpoints using the
        /// configuration flags.
        /// </summary>
        public static class ElasticsearchUri
        {
            /// <summary>
            /// When UseThreeNodeElasticSearchSetup is true, ThreeNodeUri is the primary; otherwise
            /// OneNodeUri is.
            /// </summary>
            public static Uri Uri => CurrentConfiguration.UseThreeNodeElasticSearchSetup ? ThreeNodeUri : OneNodeUri;
            /// <summary>
            /// The host of whichever endpoint Uri selected at the time of the call.
            /// </summary>
            public static string Host => Uri.Host;
            /// <summary>
            /// Plain HTTP with explicit port 9200.
            /// </summary>
            public static Uri OneNodeUri => new Uri("http://" + CurrentConfiguration.OneNodeElasticsearchHost + ":9200");
            /// <summary>
            /// HTTPS without an explicit port, so System.Uri uses the scheme default of 443.
            /// </summary>
            public static Uri ThreeNodeUri => new Uri("https://" + CurrentConfiguration.ThreeNodeElasticsearchHost);
            /// <summary>
            /// Returns the endpoint that is not the primary, and only while both setups are
            /// provisioned. For example, UseThreeNode false with ProvisionBoth true gives primary
            /// OneNodeUri and secondary ThreeNodeUri. With ProvisionBoth false it returns null, as
            /// it does in every configuration class shown, so callers must check for null.
            /// </summary>
            public static Uri SecondaryUri
            {
                get
                {
                    if (!CurrentConfiguration.ProvisionBothElasticSearchSetups)
                    {
                        return null;
                    }

                    return CurrentConfiguration.UseThreeNodeElasticSearchSetup ? OneNodeUri : ThreeNodeUri;
                }
            }
        }
        #endregion

        #region Web Site

        /// <summary>
        /// Endpoints are relative paths added to the region's web site base URI through Append.
        /// Every shown configuration ends its base URI with '/'.
        /// </summary>
        public static class WebSiteUri
        {
            /// <summary>
            /// Follows the configuration's InfraRegion, so the same endpoint property can point to
            /// either region's site.
            /// </summary>
            public static Uri Uri => CurrentConfiguration.WebSiteUri;

            public static Uri GenerateAutoincrementedValueUri => Uri.Append("AutoincrementKeys/GenerateAutoincrementedValue");

            public static Uri ExternalLinkUri => Uri.Append("ExternalLink/ImportExternalLinkFolder");

            public static Uri LockAcquisitionExternalLinkUri => Uri.Append("ExternalLink/AcquireExternalLinkLock");

            public static Uri LockReleaseExternalLinkUri => Uri.Append("ExternalLink/ReleaseExternalLinkLock");

            public static Uri LockRenewalExternalLinkUri => Uri.Append("ExternalLink/RenewExternalLinkLock");


            public static Uri AuthenticationUri => Uri.Append("Authentication/GetCouchCredentials");

            public static Uri LinkSsoToUserUri => Uri.Append("Sso/LinkSsoToUser");

            public static Uri AskQuestionsToAi => Uri.Append("Ai/ProcessPrompts");

            public static Uri ParseTemplateUri => Uri.Append("TemplateImportation/ParseTemplate");

            public static Uri CheckForIdenticallyNamedTemplateUri => Uri.Append("TemplateImportation/CheckForIdenticallyNamedTemplate");

            public static Uri SaveTemplateUri => Uri.Append("TemplateImportation/SaveTemplate");

            public static Uri GetBlobSasUri => Uri.Append("Image/GetBlobSasUri");

            public static Uri DecommissionNestUserTemplateUri => Uri.Append("TemplateImportation/DecommissionNestUserTemplate");

            public static Uri DbUploaderCheckChunk => Uri.Append("DbUploader/CheckChunk");
            public static Uri DbUploaderUploadChunk => Uri.Append("DbUploader/UploadChunk");

            #region Windows Client Update

            public static Uri WindowsVersionUri => Uri.Append("Update/Version");

            public static Uri WindowsDownloadUri => Uri.Append("Update/Download");

            #endregion

            #region Licensing Service

            public static Uri LicenseAcquireUri => Uri.Append("License/Acquire");

            /// <summary>
            /// Ignores the configured region and decides from the argument alone. InfraRegion.CA
            /// uses CaWebSiteUri; US, and any other value through the default arm, uses
            /// UsWebSiteUri. Without an argument the US site is used even when the configuration is
            /// set to CA.
            /// </summary>
            public static Uri GetUserUri(InfraRegion infraRegion = InfraRegion.US)
            {
                Uri baseUri = infraRegion switch
                {
                    InfraRegion.CA => CurrentConfiguration.CaWebSiteUri,
                    _ => CurrentConfiguration.UsWebSiteUri
                };
                return baseUri.Append("Authentication/GetUser");
            }

            #endregion
        }
        #endregion

        #region Cloud file storage

        /// <summary>
        /// Folder names and path builders for per-company areas in cloud file storage. Every path
        /// starts with "/" and has the form "/folder/companyId[/fileName]".
        /// </summary>
        public static class CloudFileStorage
        {
            public static string ClientsPdf => nameof(ClientsPdf);
            /// <summary>
            /// The folder string differs from the property name; paths use the string value.
            /// </summary>
            public static string ClientsFormAttachments => "ClientsFormImages";
            public static string ClientsShare => nameof(ClientsShare);
            public static string ClientsDefaultImages => nameof(ClientsDefaultImages);
            public static string ClientsDefaultVideos => nameof(ClientsDefaultVideos);

            /// <summary>
            /// Example: company "c1" gives "/ClientsDefaultImages/c1". Nothing is escaped or
            /// validated, and a null company id concatenates as empty, giving
            /// "/ClientsDefaultImages/".
            /// </summary>
            public static string GetClientDefaultImagesFolderPath(string companyId)
            {
                return "/" + ClientsDefaultImages + "/" + companyId;
            }

            public static string GetClientsDefaultVideosFolderPath(string companyId)
            {
                return "/" + ClientsDefaultVideos + "/" + companyId;
            }

            public static string GetClientsSharePath(string companyId)
            {
                return "/" + ClientsShare + "/" + companyId;
            }

            public static string GetClientPdfFolderPath(string companyId)
            {
                return "/" + ClientsPdf + "/" + companyId;
            }

            public static string GetFormAttachmentsFolderPath(string companyId)
            {
                return "/" + ClientsFormAttachments + "/" + companyId;
            }

            /// <summary>
            /// Adds the file name to the folder path. Company "c1" with "a.png" gives
            /// "/ClientsDefaultImages/c1/a.png"; a null company id gives
            /// "/ClientsDefaultImages//a.png".
            /// </summary>
            public static string GetClientDefaultImagesFilePath(string companyId, string fileName)
            {
                return GetClientDefaultImagesFolderPath(companyId) + "/" + fileName;
            }

            public static string GetClientsDefaultVideosFilePath(string companyId, string fileName)
            {
                return GetClientsDefaultVideosFolderPath(companyId) + "/" + fileName;
            }

            public static string GetClientPdfFilePath(string companyId, string fileName)
            {
                return GetClientPdfFolderPath(companyId) + "/" + fileName;
            }

            /// <summary>
            /// Builds on the form attachments folder, so the result starts with
            /// "/ClientsFormImages/" and not with the property name.
            /// </summary>
            public static string GetClientFormAttachmentsFilePath(string companyId, string fileName)
            {
                return GetFormAttachmentsFolderPath(companyId) + "/" + fileName;
            }
        }

        #endregion

        #region AppCenter

        /// <summary>
        /// Forwarded from the current configuration on each read.
        /// </summary>
        public static class AppCenter
        {
            public static string TabletAPIKey => CurrentConfiguration.AppCenterTabletAPIKey;
        }

        #endregion

        #region Rollbar

        /// <summary>
        /// Both tokens are read through the configuration and pick the US or CA value from its
        /// InfraRegion.
        /// </summary>
        public static class Rollbar
        {
            public static string AccessToken => CurrentConfiguration.RollbarAccessToken;
            public static string LimitedAccessToken => CurrentConfiguration.LimitedRollbarAccessToken;
        }

        #endregion

        #region Services modules

        /// <summary>
        /// Module identifiers. Because they are const, their values are copied into referencing
        /// assemblies at compile time, so changing a value requires rebuilding every consumer.
        /// </summary>
        public static class ServicesModule
        {
            public const string LimitModule = "limit";

            public const string PdfByRefModule = "pdfbyref";

            public const string SavedCriteriasModule = "savedcriterias";

            public const string SoftDeleteModule = "softdelete";

            public const string RestoreFormModelModule = "restoreformmodel";

            public const string DeletedFormModelModule = "deletedformmodel";

            public const string ListModule = "list";

            public const string ListModuleVelnerio = "listvelnerio";

            public const string CouchUserReplicationModule = "couchuserreplication";

            public const string ElasticsearchFormModelModule = "elasticsearch";

            public const string ElasticsearchSavedResultsModule = "elasticsearchsavedresults";

            public const string ElasticsearchSharedCriteriaModule = "elasticsearchsharedcriteria";

            public const string StatesNotifierModule = "statesnotifier";

            public const string SavedCriteriasPercolatorModule = "savedcriteriaspercolator";

            public const string InstabilityMetricModule = "instabilitymetricmodule";

            public const string LicenseFreeModule = "licensefree";

            public const string SavedResultsModule = "savedresultsmodule";

            public const string CustomRolesModule = "customRolesModule";

            public const string ProdDBCloner = "proddbclonermodule";

            public const string BIModule = "bimodule";

            public const string DeactivatedClientsModule = "deactivatedclientsmodule";

            public const string RemoteConflictResolverModule = "remoteconflictresolvermodule";

            public const string DropboxTokenModule = "dropboxtoken";

            public const string LoginImageSwitcherModule = "loginimageswitcher";

            public const string NoProductionModule = "noProductionModule";

            public const string VideoReplicationModule = "videoReplicationModule";

            public const string SavedCriteriasPercolatorUpdaterModule = "savedCriteriasPercolatorUpdaterModule";

            public const string TaskScheduleFormModule = "taskScheduleFormModule";

            /// <summary>
            /// Gathers the values of every public const field in this class. IsLiteral selects
            /// consts and !IsInitOnly excludes readonly fields, and the private field itself is
            /// skipped by the Public flag. A new public const string joins the list with no other
            /// change; a public const of another type would fail the string cast when the list is
            /// built.
            /// </summary>
            private static readonly Lazy<string[]> _modules = new(() => typeof(ServicesModule)
                     .GetFields(BindingFlags.Public | BindingFlags.Static)
                     .Where(f => f.IsLiteral && !f.IsInitOnly)
                     .Select(f => (string)f.GetValue(null))
                     .ToArray());

            /// <summary>
            /// Built on first access and reused afterwards. The order of the array follows
            /// reflection and is not defined by the order of declaration.
            /// </summary>
            public static string[] Modules => _modules.Value;
        }
        #endregion

        /// <summary>
        /// Configuration whose region-dependent members decide between US and CA values through
        /// InfraRegion. Members marked virtual are the ones the Test, TeamCity and
        /// InfraSwitcherTest subclasses replace.
        /// </summary>
        public class Debug : IConfiguration
        {
            public virtual int CloudDataPort => 443;
            public virtual string CloudDataProtocol => "https";

            /// <summary>
            /// Selects between the two data hosts; here both hold the same value, so region does
            /// not change the result in this class.
            /// </summary>
            public virtual string CloudDataHost => InfraRegion == InfraRegion.US ? UsDataHost : CaDataHost;
            public string UsDataHost => "db.dev.example";
            public string CaDataHost => "db.dev.example";

            public int AzureCloudDataPort => 443;
            public string AzureCloudDataProtocol => "https";

            public virtual string AzureCloudDataHost => "perseus.dev.example";

            public Uri AzureBlobStorageAccountUri => new Uri("https://cfs.dev.example:443");

            public Uri PhutonUri => new Uri("https://phuton.dev.example");

            public string MySqlServerName => "dev.example";
            public string MySqlServerUrl => "dev.example";
            public int MySqlServerPort => 3307;

            /// <summary>
            /// Both flags are false, so ElasticsearchUri uses the one-node endpoint and
            /// SecondaryUri returns null.
            /// </summary>
            public virtual bool UseThreeNodeElasticSearchSetup => false;
            public virtual bool ProvisionBothElasticSearchSetups => false;
            public virtual string OneNodeElasticsearchHost => "search.dev.example";
            public virtual string ThreeNodeElasticsearchHost => "search2.dev.example";

            /// <summary>
            /// Chooses between UsWebSiteUri and CaWebSiteUri by region; WebSiteUri and all its
            /// relative endpoints follow that choice.
            /// </summary>
            public Uri WebSiteUri => InfraRegion == InfraRegion.US ? UsWebSiteUri : CaWebSiteUri;

            public Uri UsWebSiteUri => new Uri("https://dev.example:8443/");

            public Uri CaWebSiteUri => new Uri("https://dev.example:8443/");

            public Uri PaperlessWebAppUri => new Uri("http://webapp.dev.example");

            public virtual string WebSiteDatabaseName => "obberioweb";
            public virtual string CommonDatabaseName => "obberiocommon";

            /// <summary>
            /// A new list is created on each read, so changes a caller makes to the returned list
            /// are not kept.
            /// </summary>
            public virtual List<string> NewClientsClusters => new List<string>() { "Cluster1", "Cluster2" };

            /// <summary>
            /// The only settable member. Left unset, it is US, the enum's zero value, so every
            /// region-dependent getter resolves to the US branch.
            /// </summary>
            public InfraRegion InfraRegion { get; set; }

            public string AppCenterTabletAPIKey => "<APPCENTER_TABLET_API_KEY_DEV>";

            /// <summary>
            /// Picks the US or CA token by region, then defers to the per-region getter below.
            /// </summary>
            public string RollbarAccessToken =>
                InfraRegion == InfraRegion.US ? UsRollbarAccessToken : CaRollbarAccessToken;

            public string LimitedRollbarAccessToken => InfraRegion == InfraRegion.US
                ? UsLimitedRollbarAccessToken
                : CaLimitedRollbarAccessToken;

            /// <summary>
            /// The result depends on AppSettings.Settings.IsCodeFreeze at the moment of the read.
            /// When that flag is false, string.Empty is returned.
            /// </summary>
            public string UsRollbarAccessToken => AppSettings.Settings.IsCodeFreeze
                ? "<ROLLBAR_ACCESS_TOKEN_DEV>"
                : string.Empty;

            public string CaRollbarAccessToken => AppSettings.Settings.IsCodeFreeze
                ? "<ROLLBAR_ACCESS_TOKEN_DEV>"
                : string.Empty;

            public string UsLimitedRollbarAccessToken => string.Empty;

            public string CaLimitedRollbarAccessToken => string.Empty;

            /// <summary>
            /// The model versions forward to ModelsVersion, so the Debug and Release configurations
            /// report the same numbers.
            /// </summary>
            public int CurrentFormModelAndTemplateModelVersion => ModelsVersion.FormModelAndTemplateModelVersion;
            public int CurrentConfigurationModelVersion => ModelsVersion.ConfigurationModelLegacyVersion;
            public int CurrentEqualizedListModelVersion => ModelsVersion.EqualizedListModelVersion;
            public int CurrentLinkRevisionModelVersion => ModelsVersion.LinkRevisionModelVersion;
            public int CurrentUserModelVersion => ModelsVersion.UserModelVersion;
            public int CurrentTaskScheduleModelVersion => ModelsVersion.TaskScheduleModelVersion;
            public int CurrentSiteModelVersion => ModelsVersion.SiteModelVersion;
            public int CurrentRegroupmentModelVersion => ModelsVersion.RegroupmentModelVersion;
        }

        /// <summary>
        /// Overrides the data endpoint to plain HTTP on port 5984 with a fixed host, so region no
        /// longer affects the data host here. It still takes region from Debug for the web site and
        /// tokens.
        /// </summary>
        public class Test : Debug
        {
            public override int CloudDataPort => 5984;
            public override string CloudDataProtocol => "http";
            public override string CloudDataHost => "dev.example";
            public override string OneNodeElasticsearchHost => "dev.example";
            public override string ThreeNodeElasticsearchHost => "dev.example";

            public override bool ProvisionBothElasticSearchSetups => false;
        }

        /// <summary>
        /// Same overrides as Test but aimed at the loopback address. ProvisionBoth stays false, so
        /// there is no secondary Elasticsearch URI.
        /// </summary>
        public class TeamCity : Debug
        {
            public override int CloudDataPort => 5984;
            public override string CloudDataProtocol => "http";
            public override string CloudDataHost => "127.0.0.1";
            public override string OneNodeElasticsearchHost => "127.0.0.1";
            public override string ThreeNodeElasticsearchHost => "127.0.0.1";
            public override bool ProvisionBothElasticSearchSetups => false;
        }

        /// <summary>
        /// Adds a configurable common database name and its own web site database name on top of
        /// Debug. Protocol is not overridden, so it stays as inherited from Debug.
        /// </summary>
        public class InfraSwitcherTest : Debug
        {
            /// <summary>
            /// Assigned only in the constructors and returned by CommonDatabaseName, so
            /// Databases.CloudCommon and CloudDataUri.CommonDatabaseUri reflect it.
            /// </summary>
            private string _commonDatabaseName;

            /// <summary>
            /// Parameterless form, which sets a fixed default common database name.
            /// </summary>
            public InfraSwitcherTest()
            {
                _commonDatabaseName = "obberiocommonswitcher";
            }

            /// <summary>
            /// Accepts any name as given; a null name makes CommonDatabaseName null as well.
            /// </summary>
            public InfraSwitcherTest(string commonDatabaseName)
            {
                _commonDatabaseName = commonDatabaseName;
            }

            public override int CloudDataPort => 80;
            public override string CloudDataHost => "db.dev.example";
            public override string OneNodeElasticsearchHost => "dev.example";
            public override string ThreeNodeElasticsearchHost => "dev.example";

            public override bool ProvisionBothElasticSearchSetups => false;

            public override string WebSiteDatabaseName => "obberiowebswitcher";

            public override string CommonDatabaseName => _commonDatabaseName;
        }

        /// <summary>
        /// The default configuration, installed by the static constructor. Several members are not
        /// virtual, including CloudDataProtocol and the database names, so a subclass cannot
        /// override them.
        /// </summary>
        public class Release : IConfiguration
        {
            public string CloudDataProtocol => "https";
            public virtual int CloudDataPort => 443;
            /// <summary>
            /// Selects the US or CA data host by InfraRegion; CloudDataUri therefore switches
            /// region on the next read once the region changes.
            /// </summary>
            public virtual string CloudDataHost => InfraRegion == InfraRegion.US ? UsDataHost : CaDataHost;
            public string UsDataHost => "db.prod.example";
            public string CaDataHost => "db-ca.prod.example";

            public string AzureCloudDataProtocol => "https";
            public int AzureCloudDataPort => 443;
            public virtual string AzureCloudDataHost => "db2.prod.example";

            public Uri AzureBlobStorageAccountUri => new Uri("https://cfs.prod.example:443");

            public Uri PhutonUri => new Uri("https://phuton.prod.example");

            public string MySqlServerName => "paperlessbi2";
            public string MySqlServerUrl => "bi.prod.example";
            public int MySqlServerPort => 3306;

            public virtual bool UseThreeNodeElasticSearchSetup => false;
            public virtual bool ProvisionBothElasticSearchSetups => false;

            /// <summary>
            /// Both Elasticsearch host getters depend on region, so with region CA ElasticsearchUri
            /// points to the CA one-node host.
            /// </summary>
            public virtual string OneNodeElasticsearchHost => InfraRegion == InfraRegion.US ? "search3.prod.example" : "search1-ca.prod.example";
            public virtual string ThreeNodeElasticsearchHost => InfraRegion == InfraRegion.US ? "search4.prod.example" : "search2-ca.prod.example";

            public Uri WebSiteUri => InfraRegion == InfraRegion.US ? UsWebSiteUri : CaWebSiteUri;

            public Uri UsWebSiteUri => new Uri("https://prod.example/");

            public Uri CaWebSiteUri => new Uri("https://ca.prod.example/");
            public Uri PaperlessWebAppUri => new Uri("https://webapp.prod.example/");

            public string WebSiteDatabaseName => "web";
            public string CommonDatabaseName => "obberiocommon";

            /// <summary>
            /// Returns a single-entry list chosen by region, freshly allocated on each read.
            /// </summary>
            public virtual List<string> NewClientsClusters => InfraRegion == InfraRegion.US
                ? new List<string>() { "db25" }
                : new List<string>() { "db2-can" };

            /// <summary>
            /// Defaults to US, so without an explicit assignment every region-dependent value here
            /// resolves to its US variant.
            /// </summary>
            public InfraRegion InfraRegion { get; set; }

            public string AppCenterTabletAPIKey => "<APPCENTER_TABLET_API_KEY>";

            /// <summary>
            /// Resolves to the US or CA token by region; there is no code-freeze condition in this
            /// class.
            /// </summary>
            public string RollbarAccessToken =>
                InfraRegion == InfraRegion.US ? UsRollbarAccessToken : CaRollbarAccessToken;

            public string LimitedRollbarAccessToken => InfraRegion == InfraRegion.US
                ? UsLimitedRollbarAccessToken
                : CaLimitedRollbarAccessToken;

            public string UsRollbarAccessToken => "<ROLLBAR_ACCESS_TOKEN_US>";

            public string CaRollbarAccessToken => "<ROLLBAR_ACCESS_TOKEN_CA>";

            public string UsLimitedRollbarAccessToken => "<ROLLBAR_LIMITED_ACCESS_TOKEN_US>";

            public string CaLimitedRollbarAccessToken => "<ROLLBAR_LIMITED_ACCESS_TOKEN_CA>";

            public int CurrentFormModelAndTemplateModelVersion => ModelsVersion.FormModelAndTemplateModelVersion;
            public int CurrentConfigurationModelVersion => ModelsVersion.ConfigurationModelLegacyVersion;
            public int CurrentEqualizedListModelVersion => ModelsVersion.EqualizedListModelVersion;
            public int CurrentLinkRevisionModelVersion => ModelsVersion.LinkRevisionModelVersion;
            public int CurrentUserModelVersion => ModelsVersion.UserModelVersion;
            public int CurrentTaskScheduleModelVersion => ModelsVersion.TaskScheduleModelVersion;
            public int CurrentSiteModelVersion => ModelsVersion.SiteModelVersion;
            public int CurrentRegroupmentModelVersion => ModelsVersion.RegroupmentModelVersion;
        }

        #region Sync

        /// <summary>
        /// Names of synchronisation steps, grouped by scope.
        /// </summary>
        public static class Sync
        {
            public static class CommonSync
            {
                /// <summary>
                /// The value differs from the member name; code matching on the step name must use
                /// the value.
                /// </summary>
                public static string CompanyModelSync => "CompanyModelPull";
            }

            /// <summary>
            /// Each value equals its member name through nameof, so renaming a member also changes
            /// the stored string.
            /// </summary>
            public static class UserRelatedSync
            {
                public static string LicensePull => nameof(LicensePull);
                public static string UserPull => nameof(UserPull);
                public static string UserPush => nameof(UserPush);
            }

            /// <summary>
            /// Same nameof pattern as UserRelatedSync: renaming a member changes the name that is
            /// emitted.
            /// </summary>
            public static class CompanySync
            {
                public static string WorkspacePull => nameof(WorkspacePull);
                public static string NormalModelsPull => nameof(NormalModelsPull);
                public static string HistoryPull => nameof(HistoryPull);
                public static string DeletedPull => nameof(DeletedPull);
                public static string FeatureFlagsPull => nameof(FeatureFlagsPull);
                public static string SsoConfigurationsPull => nameof(SsoConfigurationsPull);
                public static string GlobalPush => nameof(GlobalPush);
            }
        }
        #endregion

        #region Fallback mode state.

        public interface IConfiguration
        {
            #region Cloud Data Base

            int CloudDataPort { get; }
            string CloudDataProtocol { get; }
            string CloudDataHost { get; }
            string UsDataHost { get; }
            string CaDataHost { get; }

            #endregion

            #region Azure Cloud Data Base
            int AzureCloudDataPort { get; }
            string AzureCloudDataProtocol { get; }
            string AzureCloudDataHost { get; }
            Uri AzureBlobStorageAccountUri { get; }
            Uri PhutonUri { get; }
            #endregion

            #region MySql Database

            string MySqlServerName { get; }
            string MySqlServerUrl { get; }
            int MySqlServerPort { get; }

            #endregion

            #region Elasticsearch Database

            /// <summary>
            /// Read together by ElasticsearchUri: the first chooses the primary endpoint, and the
            /// second controls whether SecondaryUri returns the other endpoint or null.
            /// </summary>
            bool UseThreeNodeElasticSearchSetup { get; }
            bool ProvisionBothElasticSearchSetups { get; }
            string OneNodeElasticsearchHost { get; }
            string ThreeNodeElasticsearchHost { get; }

            #endregion

            #region Web Site

            Uri WebSiteUri { get; }
            Uri UsWebSiteUri { get; }
            Uri CaWebSiteUri { get; }
            public Uri PaperlessWebAppUri { get; }

            #endregion

            #region Database Name

            string WebSiteDatabaseName { get; }

            string CommonDatabaseName { get; }

            #endregion

            #region New Clients Clusters

            /// <summary>
            /// Both implementations return a new list on each read, so callers should not expect
            /// shared state.
            /// </summary>
            List<string> NewClientsClusters { get; }

            #endregion

            #region AppCenter

            string AppCenterTabletAPIKey { get; }

            #endregion

            #region Rollbar

            string RollbarAccessToken { get; }
            string UsRollbarAccessToken { get; }
            string CaRollbarAccessToken { get; }

            string LimitedRollbarAccessToken { get; }
            string UsLimitedRollbarAccessToken { get; }
            string CaLimitedRollbarAccessToken { get; }

            #endregion

            #region Model versions

            int CurrentFormModelAndTemplateModelVersion { get; }
            int CurrentConfigurationModelVersion { get; }
            int CurrentEqualizedListModelVersion { get; }
            int CurrentLinkRevisionModelVersion { get; }
            int CurrentUserModelVersion { get; }
            int CurrentTaskScheduleModelVersion { get; }
            int CurrentSiteModelVersion { get; }
            int CurrentRegroupmentModelVersion { get; }

            #endregion

            /// <summary>
            /// The only member with a setter, so it is the one runtime switch inside a
            /// configuration. Changing it on CurrentConfiguration redirects every region-dependent
            /// host, URI and token.
            /// </summary>
            InfraRegion InfraRegion { get; set; }
        }

        /// <summary>
        /// US is listed first and is therefore the default value, which both configuration classes
        /// fall back to when InfraRegion is never set.
        /// </summary>
        public enum InfraRegion
        {
            US,
            CA
        }

        #endregion

        #region Three Node Elasticsearch Checkpoint
        /// <summary>
        /// Checkpoint names for the three-node Elasticsearch setup. They sit outside
        /// ServicesModule, so they are not part of ServicesModule.Modules.
        /// </summary>
        public static class ThreeNodeElasticsearchCheckpoint
        {
            public const string FormModel = "es3_formmodel";

            public const string SavedResults = "es3_savedresults";

            public const string SharedCriteria = "es3_sharedcriteria";

            public const string PercolatorCreation = "es3_percolator_creation";
            public const string PercolatorUpdater = "es3_percolator_updater";

            public const string PercolatorNotification = "es3_percolator_notification";
        }
        #endregion
    }
}
