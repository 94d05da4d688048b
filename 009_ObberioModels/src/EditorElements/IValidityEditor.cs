/*
 * Editor element carrying a single Validation string setting.
 */
namespace Obberio.Models.EditorElements
{
    public interface IValidityEditor
    {
        string Validation { get; set; }
    }
}
