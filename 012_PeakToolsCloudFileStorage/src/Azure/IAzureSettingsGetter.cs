/*
 * Lets a consumer obtain an AzureSettings instance without knowing its source.
 */
namespace Peak.Tools.CloudFileStorage.Azure
{
    public interface IAzureSettingsGetter
    {
        AzureSettings GetAzureSettings();
    }
}
