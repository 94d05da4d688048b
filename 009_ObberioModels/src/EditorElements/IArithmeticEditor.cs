/*
 * Editor holding an arithmetic expression string and an IgnoreNA flag.
 */
namespace Obberio.Models.EditorElements
{
    public interface IArithmeticEditor
    {
        string Arithmetic { get; set; }
        bool IgnoreNA { get; set; }

    }
}
