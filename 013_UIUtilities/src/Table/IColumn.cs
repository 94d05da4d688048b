using UIUtilities.Editors;

namespace UIUtilities.Table
{
    /// <summary>
    /// A column of a form table: it builds the editor of each of its cells.
    /// </summary>
    public interface IColumn : IEditorFactory
    {
        string Id { get; set; }
        bool IsSticky { get; set; }
        float OriginalWidth { get; set; }
        bool IsHidden { get; set; }
    }
}
