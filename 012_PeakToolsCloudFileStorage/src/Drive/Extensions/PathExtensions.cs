namespace Peak.Tools.CloudFileStorage.Drive.Extensions
{
    public static class PathExtensions
    {
        public static string GetFileName(this string path) => CloudPath.GetFileName(path);

        public static string GetDirectoryName(this string path) => CloudPath.GetDirectoryName(path);

        public static string GetExtension(this string path) => CloudPath.GetExtension(path);
    }
}
