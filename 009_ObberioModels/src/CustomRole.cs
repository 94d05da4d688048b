/*
 * Holds one custom role as permission flags plus an id, a name and per-language names, laid out
 * for Newtonsoft.Json in a fixed property order. Flags marked with DependsOnPermission name a
 * prerequisite flag by nameof. IsValid walks those links by reflection, so an enabled flag whose
 * prerequisite is off makes the role invalid. GetRoleName picks a translated name and falls back
 * to Name. ModelEquals compares two roles over every serialized property, and the JsonIgnore
 * properties stay out of both the JSON and that comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models
{
    public class CustomRole
    {
	    /// <summary>
	    /// The version goes through the clamping setter. TranslatedNames starts empty so that
	    /// GetRoleName can call TryGetValue on a freshly built role.
	    /// </summary>
	    public CustomRole()
	    {
		    CustomRoleModelVersion = 2;
		    TranslatedNames = new Dictionary<string,string>();
	    }

	    private int _modelVersion;
	    [JsonProperty(Order = 1)]
	    public int CustomRoleModelVersion
	    {
		    get { return _modelVersion; }
		    // Values below 2 are raised to 2, so a JSON payload carrying 0 or 1 still yields
		    // version 2, while a higher value such as 3 is kept as given.
		    set { _modelVersion = Math.Max(value, 2); }
	    }

		# region Basic properties, see BLL_User.cls -> IdCustomRole, RoleName
		
		[JsonProperty(Order = 2)]
        public Guid Id { get; set; }
		
		[JsonProperty(Order = 3)]
		public string Name { get; set; }

		/// <summary>
		/// Keys are the language strings that GetRoleName looks up; the dictionary is written to
		/// JSON only when non-empty, through ShouldSerializeTranslatedNames.
		/// </summary>
		[JsonProperty(Order = 4)]
		public Dictionary<string, string> TranslatedNames { get; set; }

		#endregion

        #region Specific properties, see BLL_User.cls -> CanCreateDocuments ... IsAccessibleToSites
		
		# region web and windows

		/// <summary>
		/// With Populate, a flag missing from incoming JSON comes back as false, and false flags
		/// are still written out when serializing; every flag below uses the same setting.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 5)]
		public bool CanCreateDocuments { get; set; }
		
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 6)]
		public bool CanLinkDocuments { get; set; }

		/// <summary>
		/// IsValid allows this flag only while CanCreateDocuments is also true; nameof keeps the
		/// link in step if that property is renamed.
		/// </summary>
		[DependsOnPermission(nameof(CanCreateDocuments))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 7)]
		public bool CanImportDocuments { get; set; }
		
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 8)]
		public bool CanAddDeleteDefaultTags { get; set; }
		

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 9)]
		public bool CanAddDeleteTagsInForm { get; set; }
		
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 10)]
		public bool HasAccessToWebsite { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 11)]
		public bool CanAccessPlanification { get; set; }

		[DependsOnPermission(nameof(CanAccessAdminSections))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 12)]
		public bool CanAccessExports { get; set; }

		[DependsOnPermission(nameof(CanAccessQuickSearches))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 13)]
		public bool CanManageQuickSearches { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 14)]
		public bool CanEditArchivedForm { get; set; }

		[DependsOnPermission(nameof(CanAccessSavedResults))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 15)]
		public bool CanEditSavedResults { get; set; }
		
		[DependsOnPermission(nameof(CanAccessAdminSections))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 16)]
		public bool CanEditUserPermission { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 17)]
		public bool CanApplyNoProduction { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 18)]
		public bool CanSoftDelete { get; set; }

		[DependsOnPermission(nameof(HasAccessToWebsite))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 19)]
		public bool CanAccessBIDashboards { get; set; }

        [DependsOnPermission(nameof(CanAccessSharedCriteria))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 20)]
        public bool CanSearchSharedCriteria { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 21)]
        public bool CanAccessFileStorage { get; set; }

        [DependsOnPermission(nameof(HasAccessToWebsite))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 22)]
        public bool CanSeeActionDetails { get; set; }

		# endregion

		# region web

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 23)]
		public bool WebAppCanDuplicateForm { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 24)]
		public bool WebAppCanEditReadOnlyValues { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 25)]
		public bool WebAppCanManageDeviceNames { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 26)]
		public bool WebAppCanManageLicenses { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 27)]
		public bool WebAppCanManageNotes { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 28)]
		public bool WebAppCanManageTimerForAutomaticTimeout { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 29)]
		public bool WebAppCanViewFormHistory { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 30)]
		public bool WebAppCanGenerateAutoIncrementedKeys { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 31)]
		public bool WebAppCanManageAccessLimits { get; set; }
		
		# endregion

		# region windows access to website

		[DependsOnPermission(nameof(HasAccessToWebsite))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 32)]
		public bool CanUnarchiveForm { get; set; }
		
		[DependsOnPermission(nameof(HasAccessToWebsite))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 33)]
		public bool CanAccessQuickSearches { get; set; }

		[DependsOnPermission(nameof(HasAccessToWebsite))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 34)]
		public bool CanAccessSavedResults { get; set; }

		[DependsOnPermission(nameof(HasAccessToWebsite))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 35)]
		public bool CanAccessRecords { get; set; }

		[DependsOnPermission(nameof(HasAccessToWebsite))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 36)]
		public bool CanAccessSharedCriteria { get; set; }

		[DependsOnPermission(nameof(CanAccessAdminSections))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 37)]
		public bool CanAccessManageCustomRoles { get; set; }

		[DependsOnPermission(nameof(CanAccessAdminSections))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 38)]
		public bool CanAccessAutoIncrementedKeys { get; set; }

		[DependsOnPermission(nameof(CanAccessAdminSections))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 39)]
		public bool CanAccessLicenseInformation { get; set; }
		
		[DependsOnPermission(nameof(CanAccessAdminSections))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 40)]
		public bool CanAccessBIAccess { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 41)]
		public bool CanUnlockUserSignature { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 42)]
		public bool CanClearTableWithTableFiller { get; set; }

		/// <summary>
		/// Root of the admin chain: exports, user permissions, the admin screens and task
		/// scheduling depend on it, and it needs HasAccessToWebsite in turn, so IsValid rejects any
		/// of them without website access.
		/// </summary>
		[DependsOnPermission(nameof(HasAccessToWebsite))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 43)]
		public bool CanAccessAdminSections { get; set; }
		
		[DependsOnPermission(nameof(CanAccessAdminSections))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 44)]
		public bool CanAccessDownloadLink { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 45)]
		public bool CanUnlinkDocuments { get; set; }

		#endregion

		#region web app specific as of june 2019

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 46)]
		public bool WebAppCanAddTagsThroughEnteredValues { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 47)]
		public bool IsAccessibleToSites { get; set; }

		#endregion


		#region web app specific as of january 2021

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 48)]
		public bool CanAddAdditionalTagsAtFormCreation { get; set; }

		[DependsOnPermission(nameof(CanAddDeleteDefaultTags))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 49)]
		public bool CanDeleteDefaultTagsAtFormCreation { get; set; }

		[DependsOnPermission(nameof(CanAddDeleteTagsInForm))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 50)]
		public bool CanDeleteTagsInForm { get; set; }

		[DependsOnPermission(nameof(CanAddAdditionalTagsAtFormCreation))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 51)]
		public bool CanDeleteAdditionalTagsAtFormCreation { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 52)]
		public bool WebAppCanSkipAccessLimits { get; set; }

		#endregion

		#region Windows specific 09/04/2021
		/// <summary>
		/// Needs CanEditUserPermission, which needs CanAccessAdminSections, which needs
		/// HasAccessToWebsite. IsValid checks each link on its own, so the whole chain must be on.
		/// </summary>
		[DependsOnPermission(nameof(CanEditUserPermission))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 53)]
		public bool CanManageUsers { get; set; }

		[DependsOnPermission(nameof(CanEditUserPermission))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 54)]
		public bool CanEditUserTags { get; set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 55)]
		public bool CanDeleteRows { get; set; }

        [DependsOnPermission(nameof(CanAccessAdminSections))]
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 56)]
		public bool CanAccessTaskScheduling { get; set; }

		/// <summary>
		/// Example: this flag and CanAccessTaskScheduling are true but CanAccessAdminSections is
		/// false. The check of this flag passes, the check of CanAccessTaskScheduling fails, and
		/// IsValid returns false.
		/// </summary>
		[DependsOnPermission(nameof(CanAccessTaskScheduling))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Order = 57)]
        public bool CanManageTaskScheduling { get; set; }
        #endregion

        #endregion

        #region Encapsulated properties
        /// <summary>
        /// The JsonIgnore properties are neither written to JSON nor compared by ModelEquals, which
        /// skips anything carrying this attribute.
        /// </summary>
        [JsonIgnore]
		public bool IsEditable { get; set; }
        
		[JsonIgnore]
		public string CompanyId { get; set; }

		[JsonIgnore]
        public bool IsFromRegroupment { get; set; }

        /// <summary>
        /// Newtonsoft.Json calls this ShouldSerialize method by naming convention, so a null or
        /// empty dictionary leaves TranslatedNames out of the JSON. Being a method, it is not
        /// picked up by the property reflection in ModelEquals.
        /// </summary>
        public bool ShouldSerializeTranslatedNames()
        {
	        return TranslatedNames != null && TranslatedNames.Count > 0;
        }
		#endregion

		/// <summary>
		/// Only properties carrying DependsOnPermission are checked, so flags such as
		/// HasAccessToWebsite need nothing. A disabled flag is always accepted, and an enabled one
		/// needs every property its attributes name to be true. The first failed link returns
		/// false, so the order of GetProperties does not matter.
		/// </summary>
		public bool IsValid()
        {
            foreach (var propertyToCheck in typeof(CustomRole).GetProperties().Where(p => Attribute.IsDefined(p, typeof(DependsOnPermissionAttribute))))
            {
                // The value is read as text and parsed back, "True" or "False" for a bool; a value
                // that does not parse makes the role invalid.
                if (!bool.TryParse(propertyToCheck.GetValue(this).ToString(), out var enabled))
                {
                    return false;
                }

                if (!enabled)
                {
                    continue;
                }

                // A property may carry several DependsOnPermission attributes, and all of them
                // must be satisfied.
                foreach (var dependsOnPermissionAttribute in propertyToCheck.GetCustomAttributes(true).OfType<DependsOnPermissionAttribute>())
                {
                    // If Permission names no property, the null-conditional chain yields null,
                    // TryParse fails and the role is invalid whenever the dependent flag is on.
                    if (!bool.TryParse(typeof(CustomRole).GetProperty(dependsOnPermissionAttribute.Permission)?.GetValue(this).ToString(), out enabled) || !enabled)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// With no argument the current LocalizationSystem.Language is used. With only a "fr"
        /// entry, asking for "de" returns Name. TranslatedNames must not be null here, since
        /// TryGetValue is called on it directly.
        /// </summary>
        public string GetRoleName(string language = null)
        {
            if (language == null)
	            language = LocalizationSystem.Language;
            if (!TranslatedNames.TryGetValue(language, out var name))
	            return Name;
            return name;
        }

        /// <summary>
		/// Attention: This is not used when comparing local database and the role we received from the server (and then save to db)
		/// </summary>
		public bool ModelEquals(CustomRole customRole)
		{
			// Starts true and ANDs in one comparison per property, so all properties are compared
			// and any mismatch, including a different CustomRoleModelVersion, gives false.
			var result = true;
			foreach (var propertyInfo in typeof(CustomRole).GetProperties().Where(p => !Attribute.IsDefined(p, typeof(JsonIgnoreAttribute))))
			{
				// Dictionary does not override Equals, so the default would match only the same
				// instance; the translated names go through ScrambledEquals instead.
				if (propertyInfo.Name == nameof(TranslatedNames))
				{
					result &= TranslatedNames.ScrambledEquals(customRole.TranslatedNames);
				}
				else
				{
					// Boxed bool, int and Guid values compare by value through Equals. The value
					// read from this role must not be null, since Equals is called on it.
					result &= propertyInfo.GetValue(this).Equals(propertyInfo.GetValue(customRole));
				}
			}
			return result;
		}
    }
}
