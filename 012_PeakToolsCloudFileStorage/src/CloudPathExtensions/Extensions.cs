/*
 * Path helpers that turn each backslash into the cloud separator and check whether a nonempty path
 * ends with that separator.
 */
namespace Peak.Tools.CloudFileStorage.CloudPathExtensions
{
    public static class Extensions
    {
        public static string NormalizePath(this string value) => value.Replace('\\', CloudPath.DirectorySeparatorChar);

        public static bool EndsWithDirectorySeparatorChar(this string path) => path.Length > 0 && path[path.Length - 1] == CloudPath.DirectorySeparatorChar;
    }
}
