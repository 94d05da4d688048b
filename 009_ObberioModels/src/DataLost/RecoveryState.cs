namespace Obberio.Models.DataLost
{
    /// <summary>
    /// Serialized in XML as StructureRecoveryState
    /// </summary>
    public enum RecoveryState
    {
        /// <summary>
        /// The members after it number implicitly: MissingHeads 2, CannotDiagnose 3,
        /// StillInConflict 4.
        /// </summary>
        CanRecover = 1,
        MissingHeads,
        CannotDiagnose,
        StillInConflict
    }
}
