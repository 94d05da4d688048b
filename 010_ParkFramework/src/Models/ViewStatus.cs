/*
 * State that views report through their Status property and their StatusChanged event.
 */
namespace ParkFramework.Models
{
    public enum ViewStatus
    {
        Processing,
        Completed,
        Error
    }
}
