namespace Obberio.Models
{
    /// <summary>
    ///Serialized in XML as StructureArchivingConfirmation
    /// </summary>
    public enum ArchivingConfirmation
    {
        /// <summary>
        /// NoAction is 0, so a default or unset value means no action.
        /// </summary>
        NoAction = 0,
        Warning = 1,
        Prevent = 2
    }

}
