/*
 * How a due date is set, with Duration as the default zero.
 */
namespace Obberio.Models.Planification
{
    public enum DueDateType
    {
        Duration = 0,
        EndDate,
        EndOfDay,
        EndOfWeek,
        EndOfMonth,
    }
}
