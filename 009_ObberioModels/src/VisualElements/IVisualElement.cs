/*
 * Visual element with a string Id and a settable hidden state.
 */
namespace Obberio.Models.VisualElements
{
    public interface IVisualElement 
    {
        string Id { get; set; }
        bool IsHidden { get; set; }
    } 
}
