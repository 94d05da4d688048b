/*
 * A check element that adds nothing to the settings shared by all editor elements.
 */
namespace Obberio.Models.EditorElements
{
    public class Check : EditorElementBase
    {
        public Check()
        {
        }
    }
}
