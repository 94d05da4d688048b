/*
 * Severity levels from most to least important: None is -1 and Critical starts at 0.
 */
namespace Peak.Tools.Logger.Models
{
    public enum LogLevel
    {
        None = -1,
        Critical,
        Error,
        Warning,
        Information,
        Stat
    }
}
