/*
 * Enumerates the kinds of action that can be recorded, each pinned to an explicit number from 1 to
 * 19.
 */
namespace Obberio.Models
{
    /// <summary>
    /// Serialized in JSON<br />
    /// Serialized in XML as StructureActionType
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// There is no member for zero, so the default value of an ActionType variable matches no
        /// named action.
        /// </summary>
        Archive = 1,
        RemoveNoProd = 2,
        SoftDelete = 3,
        Open = 4,
        Save = 5,
        OpenAsLink = 6,
        CloseAsLink = 7,
        Restore = 8,
        DataRecovery = 9,
        RepeatChanged = 10,
        UnlockSignatureRemoval = 11,
        AuthorizeClearTable = 12,
        NoProd = 13,
        Create = 14,
        SavedResult = 15,
        UnlockCopyExternalLinkRemoval = 16,
        Unarchive = 17,
        FormRowRemoved = 18,
        MatrixTrigger = 19,
    }
}
