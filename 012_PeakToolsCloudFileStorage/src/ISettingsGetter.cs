using Peak.Tools.CloudFileStorage.Azure;
using Peak.Tools.CloudFileStorage.Dropbox;
using Peak.Tools.CloudFileStorage.Drive;

namespace Peak.Tools.CloudFileStorage
{
    public interface ISettingsGetter : IDriveSettingsGetter, IDropboxSettingsGetter, IAzureSettingsGetter
    {
    }
}
