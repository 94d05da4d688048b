/*
 * Maps a small set of file extensions to MIME types and names the Google Apps types used for
 * generic files, folders, sheets and unknown content. Lookups use the dictionary's default
 * comparer, so they are exact and case-sensitive, and extensions are given without a dot. "jpg"
 * and "jpeg" both map to "image/jpeg".
 */
namespace Peak.Tools.CloudFileStorage.Drive
{
    public static class MimeConstants
    {
        public const string GoogleFile = "application/vnd.google-apps.file";
        public const string GoogleFolder = "application/vnd.google-apps.folder";
        public const string GoogleSheets = "application/vnd.google-apps.spreadsheet";
        public const string GoogleUnknown = "application/vnd.google-apps.unknown";

        public const string GoogleSheetsExtension = "gsheet";

        public const string Excel = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string Txt = "text/plain";
        public const string Pdf = "application/pdf";
        public const string Jpg = "image/jpeg";
        public const string Jpeg = "image/jpeg";
        public const string Bmp = "image/bmp";
        public const string Png = "image/png";
        public const string Gif = "image/gif";
        public const string Csv = "text/csv";

        private static Dictionary<string, string> MimeByExtension { get; } =
            new() {
                { "txt", Txt },
                { "pdf", Pdf },
                { "jpg", Jpg },
                { "jpeg", Jpeg },
                { "bmp", Bmp },
                { "png", Png },
                { "gif", Gif },
                { "xlsx", Excel },
                { "csv", Csv },
            };

        public static string FromExtension(string extension)
        {
            // An unmapped key falls back to GoogleUnknown, so "docx", or "JPG" in upper case,
            // gives the unknown type; a null extension makes the dictionary throw.
            if (!MimeByExtension.TryGetValue(extension, out string mimeType))
                return GoogleUnknown;
            return mimeType;
        }

        public static bool DoesMimeTypeContainsExtension(string mimeType)
        {
            // Returns true only for MIME values in the table; DriveMetaData uses this to decide
            // whether fileExtension must have been loaded.
            return MimeByExtension.ContainsValue(mimeType);  
        }
    }
}
