/*
 * Helpers for paths that embed Drive file ids, plus a few Drive file utilities. An id is wrapped
 * by putting the marker string before and after it, optionally followed by "." and the file
 * extension. These methods build, detect and unwrap such segments. A segment counts as wrapped
 * only when the marker occurs exactly twice and the first occurrence starts at index 0. The file
 * also tests for folders by mime type, escapes quotes for query strings and lists parents with the
 * root id mapped to "root".
 */
using Google.Apis.Drive.v3.Data;
using Peak.Tools.CloudFileStorage.CloudPathExtensions;

using File = Google.Apis.Drive.v3.Data.File;

namespace Peak.Tools.CloudFileStorage.Drive.Extensions
{
    public static class DriveExtensions
    {
        public static class Constants
        {
            public const string IdWrapper = "$!-%?&*#";
        }

        public static string ExtractIdFromPath(this string str)
        {
            if (str is null)
                return null;
            var indexes = str.AllIndexesOf(Constants.IdWrapper);
            if (!str.IsWrappedId(indexes))
                return str;
            // Takes the text between the two markers: for id "abc" with extension "pdf",
            // GetPathAsId gives marker+"abc"+marker+".pdf", and this returns "abc". A string that
            // is not wrapped is returned unchanged.
            return str.Substring(Constants.IdWrapper.Length, indexes[1] - Constants.IdWrapper.Length);
        }

        public static string GetPathAsId(this File file)
        {
            if (file.Id == null)
                throw new NotLoadedFieldsException(DriveMetaData.Constants.IdField);
            string extension = string.IsNullOrEmpty(file.FileExtension) ? string.Empty : "." + file.FileExtension;
            return $"{Constants.IdWrapper}{file.Id}{Constants.IdWrapper}{extension}";
        }

        public static bool IsDirectory(this File file) => file.MimeType == MimeConstants.GoogleFolder;

        public static bool ContainsWrappedId(this string path)
        {
            // Walks from the last segment up through GetDirectoryName until the path is empty,
            // returning true at the first wrapped segment.
            while (!string.IsNullOrEmpty(path))
            {
                if (CloudPath.GetFileName(path).IsWrappedId())
                    return true;
                path = CloudPath.GetDirectoryName(path);
            }
            return false;
        }

        static bool IsWrappedId(this string fileName, List<int> indexes) => indexes.Count == 2 && indexes[0] == 0;

        public static bool IsWrappedId(this string fileName) => fileName.IsWrappedId(fileName.GetAllIndexesOfIdWrapper());

        static List<int> GetAllIndexesOfIdWrapper(this string fileName) => fileName.AllIndexesOf(Constants.IdWrapper);

        public static string RemoveLastSeparatorChar(this string path) => path.EndsWith(CloudPath.DirectorySeparatorChar.ToString()) ? path.Remove(path.Length - 1) : path;

        /// <summary>
        /// Escapes single quotes so a name can sit inside a quoted literal in a Drive query string.
        /// </summary>
        public static string EscapeFileName(this string fileName) => fileName.Replace("'", @"\'");

        /// <summary>
        /// Throws if parents were not fetched, and otherwise replaces the given root id with the
        /// "root" alias.
        /// </summary>
        public static IEnumerable<string> GetParents(this File file, string rootId) =>
            file.Parents == null ? throw new NotLoadedFieldsException(DriveMetaData.Constants.ParentsField) : file.Parents.Select(p => p == rootId ? DriveMetaData.Constants.RootNameId : p).ToArray();
    }    
}
