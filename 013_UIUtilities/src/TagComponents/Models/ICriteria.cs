namespace UIUtilities.TagComponents.Models
{
    public interface ICriteria
    {
        string Name { get; }
        CriteriaType Type { get; }
    }
}
