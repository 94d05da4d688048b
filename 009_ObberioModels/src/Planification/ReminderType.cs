/*
 * Reminder choice; None is 0, so the default value is None.
 */
namespace Obberio.Models.Planification
{
    public enum ReminderType
    {
        None = 0,
        AtStart,
        Custom
    }
}
