namespace UIUtilities
{
    /// <summary>
    /// Kinds of highlight a view can show; the declaration order is the priority (first wins).
    /// </summary>
    public enum HighlightType
    {
        Generic,
        MissingTranslation,
        NavigationTarget,
        IssueWhileGettingOrSavingFromCloud
    }
}
