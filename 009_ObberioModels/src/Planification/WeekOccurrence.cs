/*
 * Ordinal occurrence: First to Fourth are 1 to 4, Last is -1, and the default 0 matches no member.
 */
namespace Obberio.Models.Planification
{
    public enum WeekOccurrence
    {
        First = 1,
        Second,
        Third,
        Fourth,
        Last = -1
    }
}
