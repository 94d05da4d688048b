namespace Obberio.Models.Criteria
{
    /// <summary>
    /// Serialized in JSON<br />
    /// Serialized in XML as StructureCriteriaType
    /// </summary>
    public enum CriteriaType
    {
        // standards
        Name = 1,
        /// <summary>
        /// Tag is 2, and later members count up from it, so inserting or reordering members shifts
        /// every later value.
        /// </summary>
        Tag,
        Date,
        Company,

        // customs
        FieldWithValue,
        Range,

        // dates
        Until,
        Since,
        Between,
        Late,
        Invalid,

        // for DisplayedCriteria
        InProgress,
        Pdf,
        NotVerified,
        NoProduction,
        IncludeDeleted,
        ResultsCriteria,
        User,
        IncludeExpired
    }
}
