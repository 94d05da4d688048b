/*
 * Names the three supported storage backends as string constants.
 */
namespace Peak.Tools.CloudFileStorage
{
    public static class CloudFileStorageSystem
    {
        public const string Dropbox = "dropbox";
        public const string Drive = "drive";
        public const string Azure = "azure";
    }
}
