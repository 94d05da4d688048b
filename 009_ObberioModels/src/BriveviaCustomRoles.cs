/*
 * Defines a fixed set of custom roles. Each role is a static property whose getter builds a new
 * CustomRole with a fixed Guid, a Name taken from the property name, optional translated names by
 * language code, and a set of permission flags. GetRoles finds the roles by reflection over the
 * class's public static properties. When the type initializes, the same reflection builds a map
 * from each role's Id to a compiled delegate that calls its getter; GetRole, TryGetRole and
 * GetRoleIds use that map. Because each lookup runs a getter again, every caller gets its own
 * instance, including its own TranslatedNames dictionary.
 */
using System.Linq.Expressions;
using System.Reflection;
using Peak.Tools;

namespace Obberio.Models
{
    public static class BriveviaCustomRoles
    {
        /// <summary>
        /// Sets only Id and Name, so TranslatedNames and every permission flag keep CustomRole's
        /// defaults. The Guid is the lookup key for GetRole, so changing it makes references stored
        /// under the old id resolve to null.
        /// </summary>
        public static CustomRole API
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("bf09d4c1-d3c8-4796-bec8-9449899fe93a"),
                    Name = nameof(API),
                };
        }

        /// <summary>
        /// Like API, this role sets no translations and no permission flags.
        /// </summary>
        public static CustomRole DbUpload
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("c5a7e91d-3b42-4f86-a0d9-7e2f8b14c6d3"),
                    Name = nameof(DbUpload),
                };
        }

        /// <summary>
        /// The translations cover only es and pt, with no en or fr entry. It sets website,
        /// admin-section and license-information access and no document or tag flags.
        /// </summary>
        public static CustomRole Infrastructure
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("cbbdb9d3-9f87-47c7-860b-9c5e1706a103"),
                    Name = nameof(Infrastructure),
                    TranslatedNames = new Dictionary<string, string>
                    {
                        { "es", "Infraestructura" },
                        { "pt", "Infraestrutura" },
                    },
                    HasAccessToWebsite = true,
                    CanAccessAdminSections = true,
                    CanAccessLicenseInformation = true,
                };
        }

        /// <summary>
        /// Name comes from nameof, so renaming this property changes the Name the role carries
        /// while its Id stays the same. Of the roles here, it is one of two that grant both
        /// quick-search and shared-criteria flags.
        /// </summary>
        public static CustomRole StandardObserver
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("d3056c7c-ba39-43fe-987a-bbd835365e04"),
                    Name = nameof(StandardObserver),
                    TranslatedNames = new Dictionary<string, string>
                    {
                        { "en", "Standard-Observer" },
                        { "fr", "Standard-Observateur" },
                        { "es", "Observador-Estándar" },
                        { "pt", "Standard-Observador" },
                    },
                    CanCreateDocuments = true,
                    CanLinkDocuments = true,
                    HasAccessToWebsite = true,
                    CanAccessQuickSearches = true,
                    CanManageQuickSearches = true,
                    CanAccessSavedResults = true,
                    CanAccessSharedCriteria = true,
                    CanSearchSharedCriteria = true,
                    CanAccessAdminSections = true,
                    CanAccessDownloadLink = true,
                    CanAddAdditionalTagsAtFormCreation = true,
                    CanDeleteAdditionalTagsAtFormCreation = true,
                    CanAddDeleteTagsInForm = true,
                    CanSeeActionDetails = true,
                    WebAppCanAddTagsThroughEnteredValues = true,
                    WebAppCanGenerateAutoIncrementedKeys = true,
                    CanDeleteRows = true,
                };
        }

        /// <summary>
        /// Compared with StandardObserver, this role leaves out CanAccessSavedResults,
        /// CanAccessSharedCriteria and CanSearchSharedCriteria. Its other flags match that role's.
        /// </summary>
        public static CustomRole Dispatcher
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("a1331644-2405-43db-8140-f5de8b052c5d"),
                    Name = nameof(Dispatcher),
                    TranslatedNames = new Dictionary<string, string>
                    {
                        { "en", nameof(Dispatcher) },
                        { "fr", "Répartiteur" },
                        { "es", "Despachador" },
                        { "pt", "Expedidor" },
                    },
                    CanCreateDocuments = true,
                    CanLinkDocuments = true,
                    CanAddDeleteTagsInForm = true,
                    CanAddAdditionalTagsAtFormCreation = true,
                    CanDeleteAdditionalTagsAtFormCreation = true,
                    HasAccessToWebsite = true,
                    CanAccessQuickSearches = true,
                    CanManageQuickSearches = true,
                    CanAccessAdminSections = true,
                    CanAccessDownloadLink = true,
                    CanSeeActionDetails = true,
                    WebAppCanAddTagsThroughEnteredValues = true,
                    WebAppCanGenerateAutoIncrementedKeys = true,
                    CanDeleteRows = true,
                };
        }

        /// <summary>
        /// Unlike Dispatcher, this role can access and edit saved results and can use shared
        /// criteria. It sets no quick-search flags, no tag add/delete flags and no
        /// WebAppCanAddTagsThroughEnteredValues.
        /// </summary>
        public static CustomRole Controller
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("d2fe6ebb-4af0-4f15-a88a-be76e4b7d2a7"),
                    Name = nameof(Controller),
                    TranslatedNames = new Dictionary<string, string>
                    {
                        { "en", nameof(Controller) },
                        { "fr", "Vérificateur" },
                        { "es", "Controlador" },
                        { "pt", "Programador" },
                    },
                    CanCreateDocuments = true,
                    CanLinkDocuments = true,
                    HasAccessToWebsite = true,
                    CanAccessSavedResults = true,
                    CanEditSavedResults = true,
                    CanAccessSharedCriteria = true,
                    CanSearchSharedCriteria = true,
                    CanAccessAdminSections = true,
                    CanAccessDownloadLink = true,
                    CanSeeActionDetails = true,
                    WebAppCanGenerateAutoIncrementedKeys = true,
                    CanDeleteRows = true,
                };
        }

        /// <summary>
        /// This is the only custom role here that sets CanAccessPlanification, CanApplyNoProduction
        /// and CanAccessExports.
        /// </summary>
        public static CustomRole Mechanic
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("3d077d8e-77fe-4347-89bb-0223233f54bd"),
                    Name = nameof(Mechanic),
                    TranslatedNames = new Dictionary<string, string>
                    {
                        { "en", nameof(Mechanic) },
                        { "fr", "Mécanicien" },
                        { "es", "Mecánico" },
                        { "pt", "Mecânico" },
                    },
                    CanCreateDocuments = true,
                    CanLinkDocuments = true,
                    CanAddDeleteTagsInForm = true,
                    CanAddAdditionalTagsAtFormCreation = true,
                    CanDeleteAdditionalTagsAtFormCreation = true,
                    CanSoftDelete = true,
                    CanAccessPlanification = true,
                    CanApplyNoProduction = true,
                    HasAccessToWebsite = true,
                    CanAccessAdminSections = true,
                    CanAccessExports = true,
                    CanAccessDownloadLink = true,
                    CanSeeActionDetails = true,
                    WebAppCanAddTagsThroughEnteredValues = true,
                    WebAppCanGenerateAutoIncrementedKeys = true,
                    CanDeleteRows = true,
                };
        }

        /// <summary>
        /// Sets no HasAccessToWebsite and no admin, search or download flags. Its flags cover
        /// document creation, linking, tags, soft delete, keys and row deletion.
        /// </summary>
        public static CustomRole Technician
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("a15ee374-6920-4cc8-b8d9-c5d217ea19b7"),
                    Name = nameof(Technician),
                    TranslatedNames = new Dictionary<string, string>
                    {
                        { "en", nameof(Technician) },
                        { "fr", "Technicien" },
                        { "es", "Técnico" },
                        { "pt", "Técnico" },
                    },
                    CanCreateDocuments = true,
                    CanLinkDocuments = true,
                    CanAddDeleteTagsInForm = true,
                    CanSoftDelete = true,
                    CanAddAdditionalTagsAtFormCreation = true,
                    CanDeleteAdditionalTagsAtFormCreation = true,
                    WebAppCanAddTagsThroughEnteredValues = true,
                    WebAppCanGenerateAutoIncrementedKeys = true,
                    CanDeleteRows = true,
                };
        }

        /// <summary>
        /// Carries every Technician flag, plus HasAccessToWebsite, both shared-criteria flags,
        /// admin sections, the download link and action details.
        /// </summary>
        public static CustomRole WebTechnician
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("3dd3f37c-ee15-4367-bd40-8797e63949eb"),
                    Name = nameof(WebTechnician),
                    TranslatedNames = new Dictionary<string, string>
                    {
                        { "en", "Web Technician" },
                        { "fr", "Technicien Web" },
                        { "es", "Técnico Web" },
                        { "pt", "Técnico da Web" },
                    },
                    CanCreateDocuments = true,
                    CanLinkDocuments = true,
                    CanAddDeleteTagsInForm = true,
                    CanAddAdditionalTagsAtFormCreation = true,
                    CanDeleteAdditionalTagsAtFormCreation = true,
                    CanSoftDelete = true,
                    HasAccessToWebsite = true,
                    CanAccessSharedCriteria = true,
                    CanSearchSharedCriteria = true,
                    CanAccessAdminSections = true,
                    CanAccessDownloadLink = true,
                    CanSeeActionDetails = true,
                    WebAppCanAddTagsThroughEnteredValues = true,
                    WebAppCanGenerateAutoIncrementedKeys = true,
                    CanDeleteRows = true,
                };
        }

        /// <summary>
        /// Carries every WebTechnician flag, plus CanEditArchivedForm, access to and management of
        /// quick searches, and access to and editing of saved results. It is the only custom role
        /// here with CanEditArchivedForm.
        /// </summary>
        public static CustomRole TechnicianPlus
        {
            get =>
                new CustomRole
                {
                    Id = new Guid("d02be43f-905a-4dc1-81ab-4a0fde64f800"),
                    Name = nameof(TechnicianPlus),
                    TranslatedNames = new Dictionary<string, string>
                    {
                        { "en", "Technician Plus" },
                        { "fr", "Technicien Plus" },
                        { "es", "Técnico Más" },
                        { "pt", "Técnico Plus" },
                    },
                    CanCreateDocuments = true,
                    CanLinkDocuments = true,
                    CanAddDeleteTagsInForm = true,
                    CanAddAdditionalTagsAtFormCreation = true,
                    CanDeleteAdditionalTagsAtFormCreation = true,
                    CanSoftDelete = true,
                    HasAccessToWebsite = true,
                    CanEditArchivedForm = true,
                    CanAccessQuickSearches = true,
                    CanManageQuickSearches = true,
                    CanAccessSavedResults = true,
                    CanEditSavedResults = true,
                    CanAccessSharedCriteria = true,
                    CanSearchSharedCriteria = true,
                    CanAccessAdminSections = true,
                    CanAccessDownloadLink = true,
                    CanSeeActionDetails = true,
                    WebAppCanAddTagsThroughEnteredValues = true,
                    WebAppCanGenerateAutoIncrementedKeys = true,
                    CanDeleteRows = true,
                };
        }

        /// <summary>
        /// Returns the key collection of the map built once at type initialization, so the set of
        /// ids does not change while the process runs.
        /// </summary>
        public static IEnumerable<Guid> GetRoleIds() => PropertyByRoleId.Keys;

        /// <summary>
        /// Unlike GetRoleIds, this reads the properties again each time. The query is lazy, so
        /// every enumeration calls each getter again and yields new instances. OfType drops any
        /// value that is not a CustomRole, including null.
        /// </summary>
        public static IEnumerable<CustomRole> GetRoles() =>
            typeof(BriveviaCustomRoles)
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(propInfo => propInfo.GetValue(null))
                .OfType<CustomRole>();

        //The property getter is some sort of lazy method, every time we access the property a new object is returned
        private static readonly Dictionary<Guid, Func<CustomRole>> PropertyByRoleId = typeof(
            BriveviaCustomRoles
        )
            .GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(propInfo => propInfo.GetValue(null) is CustomRole)
            .ToDictionary(
                (propInfo) => ((CustomRole)propInfo.GetValue(null)).Id,
                (propInfo) => Expression.Lambda<Func<CustomRole>>(Expression.Property(null, propInfo)).Compile()
            );

        /// <summary>
        /// Looks the id up in the map built when the type initializes. That map is keyed by the Id
        /// each public static CustomRole property returns, and its values are compiled delegates
        /// for those getters. The found delegate goes to Execute, and an unknown id returns null
        /// without throwing. Building the map calls each getter twice, and ToDictionary throws on a
        /// repeated Id, so two properties sharing a Guid stop the type from initializing.
        /// </summary>
        public static CustomRole? GetRole(Guid id)
        {
            if (!PropertyByRoleId.TryGetValue(id, out var getProperty))
            {
                return null;
            }

            return getProperty.Execute();
        }

        /// <summary>
        /// Wraps GetRole. A known id returns true with a freshly built role; an unknown id returns
        /// false with null.
        /// </summary>
        public static bool TryGetRole(Guid id, out CustomRole? customRole)
        {
            customRole = GetRole(id);
            return customRole is not null;
        }
    }
}
