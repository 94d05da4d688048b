/*
 * Choices for the read-only-until setting, AtStart (0) through Custom (5).
 */
namespace Obberio.Models.Planification
{
    public enum ReadOnlyUntilType
    {
        AtStart = 0,
        AtMidnight,
        HourBefore,
        DayBefore,
        WeekBefore,
        Custom
    }
}
