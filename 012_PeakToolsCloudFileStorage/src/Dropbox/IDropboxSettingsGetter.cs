/*
 * Supplies a DropboxSettings instance to consumers through one method.
 */
namespace Peak.Tools.CloudFileStorage.Dropbox
{
    public interface IDropboxSettingsGetter
    {
        DropboxSettings GetDropboxSettings();
    }
}
