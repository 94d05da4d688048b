namespace Obberio.Models.DataLost
{
    /// <summary>
    /// Serialized in XML as StructureResolvedState
    /// </summary>
    public enum ResolvedState
    {
        /// <summary>
        /// None is 0, so a default or unset value means unresolved.
        /// </summary>
        None = 0,
        Ignore = 1,
        Accept = 2
    }
}
