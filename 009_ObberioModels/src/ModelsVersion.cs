/*
 * Holds the model version numbers as compile-time constants in three blocks: a current version per
 * model, a Minimum value per model, and markers naming the version at which one form, template or
 * user change appeared. Because every member is a public const int, other assemblies embed the
 * numbers when compiled and only see a changed value after they are rebuilt.
 */
namespace Obberio.Models
{
    public static class ModelsVersion
    {
        /// <summary>
        /// FormModelAndTemplateModelVersion (51) and UserModelVersion (18) equal the highest
        /// markers of their families in the last block, so each current version matches its newest
        /// recorded change.
        /// </summary>
        public const int DevicePropertiesModelVersion = 5;
        public const int ExistingTagsModelVersion = 3;
        public const int ExistingTagModelVersion = 1;
        public const int LinkRevisionModelVersion = 5;
        public const int SignatureResponseNotificationModelVersion = 4;
        public const int UserModelVersion = 18;
        /// <summary>
        /// Same number as UserPermissionsStructureChange, the user marker for the change to the
        /// permissions layout.
        /// </summary>
        public const int UserModelLastPermissionModificationVersion = 18;

        /// <summary>
        /// Forms and templates share this one counter: template markers such as 43 to 47 interleave
        /// with form markers 48 to 51, and no separate template version constant exists.
        /// </summary>
        public const int FormModelAndTemplateModelVersion = 51;
        public const int CustomRoleModelVersion = 2;
        public const int DisplayNotificationModelVersion = 3;
        public const int EqualizedListModelVersion = 2;
        public const int LimitNotificationModelVersion = 2;
        public const int RegroupmentModelVersion = 2;
        public const int SavedCriteriasModelVersion = 2;
        public const int SavedResultsModelVersion = 3;
        public const int SharedCriteriasModelVersion = 4;
        public const int SignatureNotificationModelVersion = 3;
        public const int SiteModelVersion = 2;
        public const int GroupedListModelVersion = 1;
        public const int SyncStatusNotificationModelVersion = 1;
        public const int TaskScheduleModelVersion = 1;
        public const int FormImageHistoryModelVersion = 2;

        /// <summary>
        /// Each Minimum that has a current partner in the first block is at or below it, for
        /// example forms and templates 15 against 51, users 14 against 18, and shared criterias 2
        /// against 4.
        /// </summary>
        public const int MinimumFormModelAndTemplateModelVersion = 15;
        public const int MinimumCustomRoleModelVersion = 2;
        public const int MinimumDevicePropertiesModelVersion = 2;
        public const int MinimumDisplayNotificationModelVersion = 2;
        public const int MinimumEqualizedListModelVersion = 2;
        public const int MinimumExistingTagsModelVersion = 2;
        public const int MinimumExistingTagModelVersion = 1;
        public const int MinimumLimitNotificationModelVersion = 2;
        public const int MinimumLinkRevisionModelVersion = 2;
        public const int MinimumRegroupmentModelVersion = 2;
        public const int MinimumSavedCriteriasModelVersion = 2;
        public const int MinimumSavedResultsModelVersion = 3;
        public const int MinimumNoProductionResultsModelVersion = 1;
        public const int MinimumSharedCriteriasModelVersion = 2;
        public const int MinimumSignatureNotificationModelVersion = 3;
        public const int MinimumSignatureResponseNotificationModelVersion = 3;
        public const int MinimumSiteModelVersion = 2;
        public const int MinimumUserModelVersion = 14;
        public const int MinimumSyncStatusNotificationModelVersion = 1;
        public const int MinimumTaskScheduleModelVersion = 1;
        public const int MinimumFormImageHistoryModelVersion = 2;


        // "Pure" Changes

        public const int FormModelPlanificationVersion = 4;
        public const int ConfigurationModelLegacyVersion = 1;
        public const int FormModelDraftRecoveryDatesVersion = 16;
        public const int FormModelDeleteRowConflictVersion = 17;
        public const int FormModelArchivedInformationsVersion = 18;
        public const int FormModelActionDetailsVersion = 19;
        public const int FormModelSoftDeleteVersion = 20;
        public const int FormModelSoftDeleteConflictChange = 21;
        public const int FormModelFormLinksCanBeSoftDeleted = 22;
        public const int FormModelCanHaveLabelVisualElement = 23;
        public const int TemplateModelActionDetails = 25;
        public const int FormModelProtectedSignature = 26;
        /// <summary>
        /// User markers run from 11 to 18 on the user counter, which is separate from the form and
        /// template counter, so they are not comparable with form versions.
        /// </summary>
        public const int UserSignatureChangesDetails = 11;
        public const int UserSoftDeletedChangesDetails = 13;
        public const int UserLanguage = 15;
        public const int UserCanAccessFileStorage = 16;
        public const int UserCanSeeActionDetails = 17;
        public const int UserPermissionsStructureChange = 18;
        public const int SoftDeletionPriorityOnTemplateConflict = 28;
        public const int FormModelCustomRepeat = 29;
        public const int FormModelTableFillerConflictVersion = 30;
        public const int TemplateModelTimeSpanEditor = 31;
        public const int FormModelEndOfMonthRepeat = 32;
        public const int FormModelUpdateTableFillerConflictVersion = 33;
        public const int FormModelLinkWithChanges = 34;
        public const int TemplateModelValidityEditor = 35;
        public const int TemplateModelJulianDateEditor = 36;
        public const int FormModelWithErasedRowsVersion = 37;
        public const int TemplateModelWithListComboFromCombo = 38;
        public const int TemplateModelWithAutoincrementKeys = 39;
        public const int FormModelWithAddedCopyExternalLinks = 41;
        public const int FormModelWithUnarchive = 42;
        public const int TemplateModelWithMultipleValidationRulesAndIgnoreNA = 43;
        public const int TemplateModelWithMultiLanguageRendering = 44;
        public const int TemplateModelWithUnitsAndButtonsTranslatedAndHiddenFieldColumns = 45;
        public const int TemplateModelWithTranslatedListsMatricesAndTitlesAndOptionButtons = 46;
        public const int TemplateModelWithHideUnhideValidationRules = 47;
        public const int FormModelWithFormLinkDates = 48;
        public const int FormModelWithImageValidationByAiAndVideosAndCopyKeyword = 49;
        /// <summary>
        /// Markers can share a number, 50 twice and 51 three times, so any comparison gives the
        /// same answer for all markers with that number: a form at version 50 is at or past both 50
        /// markers but below FormModelFromTaskSchedule, FormModelWithCharts and
        /// FormModelWithVisualElementChanges.
        /// </summary>
        public const int FormModelWithSpecificSavedResultComment = 50;
        public const int FormModelWithSavedErasedRows = 50;
        public const int FormModelFromTaskSchedule = 51;
        public const int FormModelWithCharts = 51;
        public const int FormModelWithVisualElementChanges = 51;
    }
}
