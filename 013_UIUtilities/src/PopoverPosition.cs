/*
 * Names the four sides a popover can take and groups them into axes, Left and Right horizontal,
 * Above and Below vertical, for placement fallbacks.
 */
namespace UIUtilities;

public enum PopoverPosition
{
    Above,
    Below,
    Left,
    Right
}

public static class PopoverPositionExtensions
{
    public static bool IsHorizontal(this PopoverPosition position)
    {
        return position == PopoverPosition.Left || position == PopoverPosition.Right;
    }

    public static bool IsVertical(this PopoverPosition position)
    {
        return position == PopoverPosition.Above || position == PopoverPosition.Below;
    }
}
