/*
 * Bit flags for user permissions stored in a 64-bit unsigned value. Each named permission is a
 * distinct power of two, running without gaps from 1 (2^0) to 2251799813685248 (2^51), so
 * permissions combine with bitwise OR and are tested with AND or HasFlag, and bits 52 to 63 stay
 * unused.
 */
using System;

namespace Obberio.Models
{
    /// <summary>
    /// Serialized in json with UserManager
    /// </summary>
    [Flags]
    public enum UserPermissions : ulong
    {
        /// <summary>
        /// None is zero, so a value with no bits set reads as None, and HasFlag(None) returns true
        /// for every value.
        /// </summary>
        None = 0,
        CanCreateDocuments = 1L,
        CanLinkDocuments = 2L,
        CanImportDocuments = 4L,
        CanAddDeleteDefaultTags = 8L,
        CanAddDeleteTagsInForm = 16L,
        HasAccessToWebsite = 32L,
        CanAccessPlanification = 64L,
        CanAccessExports = 128L,
        CanManageQuickSearches = 256L,
        CanEditArchivedForm = 512L,
        CanEditSavedResults = 1024L,
        CanEditUserPermission = 2048L,
        CanApplyNoProduction = 4096L,
        CanSoftDelete = 8192L,
        CanAccessBIDashboards = 16384L,
        CanSearchSharedCriteria = 32768L,
        CanAccessFileStorage = 65536L,
        CanSeeActionDetails = 131072L,
        WebAppCanAddTagsThroughEnteredValues = 262144L,
        WebAppCanEditReadOnlyValues = 524288L,
        WebAppCanGenerateAutoIncrementedKeys = 1048576L,
        WebAppCanDuplicateForm = 2097152L,
        WebAppCanViewFormHistory = 4194304L,
        WebAppCanManageDeviceNames = 8388608L,
        WebAppCanManageLicenses = 16777216L,
        WebAppCanManageTimerForAutomaticTimeout = 33554432L,
        WebAppCanManageAccessLimits = 67108864L,
        WebAppCanManageNotes = 134217728L,
        CanUnarchiveForm = 268435456L, // no tag

        // WebApp section titles
        CanAccessQuickSearches = 536870912L,
        CanAccessSavedResults = 1073741824L,
        /// <summary>
        /// From 2147483648 (2^31) onward the values exceed the int range, so holding the combined
        /// flags in an int or other 32-bit field would drop these permissions.
        /// </summary>
        CanAccessRecords = 2147483648L,
        CanAccessSharedCriteria = 4294967296L,
        CanAccessManageCustomRoles = 8589934592L,
        CanAccessAutoIncrementedKeys = 17179869184L,
        CanAccessLicenseInformation = 34359738368L,
        CanAccessBIAccess = 68719476736L,

        CanUnlockUserSignature = 137438953472L, // no tag
        CanClearTableWithTableFiller = 274877906944L, // no tag
        CanAccessAdminSections = 549755813888L, // no tag
        CanAccessDownloadLink = 1099511627776L,
        CanUnlinkDocuments = 2199023255552L, // no tag
        CanAddAdditionalTagsAtFormCreation = 4398046511104L,
        CanDeleteDefaultTagsAtFormCreation = 8796093022208L,
        CanDeleteTagsInForm = 17592186044416L,
        CanDeleteAdditionalTagsAtFormCreation = 35184372088832L,
        WebAppCanSkipAccessLimits = 70368744177664L,
        CanManageUsers = 140737488355328L,
        CanEditUserTags = 281474976710656L, // no tag
        CanDeleteRows = 562949953421312L,
        CanAccessTaskScheduling = 1125899906842624L,
        /// <summary>
        /// This is the highest bit in use; the next free power of two is 4503599627370496 (2^52).
        /// </summary>
        CanManageTaskScheduling = 2251799813685248L,
    }
}
