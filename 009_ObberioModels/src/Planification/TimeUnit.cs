/*
 * Time units from Minute (0) to Year (5), in increasing length.
 */
namespace Obberio.Models.Planification
{
    public enum TimeUnit
    {
        Minute = 0,
        Hour,
        Day,
        Week,
        Month,
        Year
    }
}
