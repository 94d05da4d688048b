/*
 * Three-way outcome stored as a short: terminate, retry or ignore.
 */
namespace ParkFramework.Models
{
    public enum NextAction : short
    {
        Terminate,
        Retry,
        Ignore
    }
}
