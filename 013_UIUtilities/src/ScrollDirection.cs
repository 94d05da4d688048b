namespace UIUtilities;

public enum ScrollDirection
{
    Up,
    Down,
    Left,
    Right
}
