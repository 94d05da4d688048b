/*
 * Supplies a DriveSettings instance to consumers through one method.
 */
using Peak.Tools.CloudFileStorage.Drive;

namespace Peak.Tools.CloudFileStorage.Drive
{
    public interface IDriveSettingsGetter
    {
        DriveSettings GetDriveSettings();
    }
}
