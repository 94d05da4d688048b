/*
 * Visibility operations; Hide is 0 and UnhideWithHiddenModifier is 2.
 */
namespace Obberio.Models.Dynamic
{
    public enum HideFunction
    {
        Hide,
        Unhide,
        UnhideWithHiddenModifier
    }
}
