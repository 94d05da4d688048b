/*
 * Wraps a Google Drive file as IMetaData, pairing a readable path with a path built from wrapped
 * file ids. The four-argument constructor first checks that the needed fields were fetched. For a
 * folder, it then pages through the folder's children with the Drive service and builds a child
 * entry for each, extending both paths. Children are built with the three-argument constructor, so
 * their own Contents stay null and listing goes only one level deep. Path is null when the given
 * path holds a wrapped id in any segment, and children of such an entry also get a null Path.
 */
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Peak.Tools.CloudFileStorage.Drive.Extensions;
using Peak.Tools.CloudFileStorage.Exceptions;

using File = Google.Apis.Drive.v3.Data.File;

namespace Peak.Tools.CloudFileStorage.Drive
{
    public class DriveMetaData : IMetaData
    {
        public DriveMetaData(File file, string path, string fullPathAsId)
        {
            File= file;
            Path = path.ContainsWrappedId() ? null : path;
            FullPathAsId = fullPathAsId;
        }
        public DriveMetaData(File file, string path, string fullPathId, DriveService service) : this(file, path, fullPathId)
        {
            List<string> l = new List<string>();
            if (file.Id == null)
                l.Add(Constants.IdField);
            if (file.MimeType == null)
                l.Add("mimeType");
            // fileExtension is required only for mime types in the extension table, so folders and
            // Google Sheets pass without it.
            if (MimeConstants.DoesMimeTypeContainsExtension(file.MimeType) && file.FileExtension == null) 
                l.Add("fileExtension");
            if (!file.ModifiedTime.HasValue)
                l.Add("modifiedTime");
            if (file.Name == null)
                l.Add(Constants.NameField);
            if (!file.Version.HasValue)
                l.Add("version");
            // The message lists the missing field names separated by commas and names
            // DefaultFields as the set that should be requested.
            if (l.Any())
                throw new NotLoadedFieldsException(string.Join(",",l), Constants.DefaultFields);
                    
            if(IsDirectory)
            {
                List<File> files = new List<File>();
                FileList fileList = null;
                do
                {
                    var request = service.Files.List();             
                    // Selects direct children of this folder that are not in the trash; the id is
                    // inserted inside single quotes.
                    request.Q = $"'{File.Id}' in parents and not trashed";
                    // Each page holds up to 1000 entries, and the loop keeps requesting while the
                    // response has a nonblank NextPageToken.
                    request.PageSize = 1000;
                    request.Fields = Constants.DefaultListFields;

                    // The first request carries no token, and each later one reuses the token from
                    // the previous page.
                    if (fileList != null)
                        request.PageToken = fileList.NextPageToken;
                    try
                    {
                        fileList = request.Execute();
                    }
                    catch (Exception ex)
                    {
                        // Errors are mapped in order: an offline cause becomes an unreachable
                        // error, and a 403 whose message contains the rate-limit text becomes a
                        // limit-reached error. Anything else is wrapped as a generic storage
                        // error.
                        if (ex.IsDueToOffline())
                            throw new CloudFileStorageUnreachableException(ex);
                        else if (ex.IsOrContainsExceptionOf<Google.GoogleApiException>(googleApiException =>
                                 googleApiException.Error.Code == 403 && googleApiException.Error.Message.Contains("User Rate Limit Exceeded")))
                            throw new CloudFileStorageLimitReachedException("User Rate Limit Exceeded", ex);
                        else
                            throw new CloudFileStorageException(ex.Message, ex);
                    }
                    files.AddRange(fileList.Files);
                } while (!string.IsNullOrWhiteSpace(fileList.NextPageToken));
                // A child's id path is this entry's FullPathAsId combined with the child's wrapped
                // id and extension, so it stays usable even when Path is null.
                Contents = files.Select(f => new DriveMetaData(f, Path == null ? null : CloudPath.Combine(Path, f.Name), CloudPath.Combine(FullPathAsId, f.GetPathAsId()))).ToArray();
            }
        }      
        private File File { get; }
        public bool IsDirectory => File.IsDirectory();

        public string Name => File.Name;

        public string Path { get; }
        public string FullPathAsId { get; set; }

        /// <summary>
        /// Joins version and id, so version 7 and id "x1" give "7-x1"; folders and entries with an
        /// empty name get null.
        /// </summary>
        public string Rev => Name != string.Empty && !IsDirectory ? $"{File.Version.Value}-{File.Id}" : null;

        public string MD5 => Name != string.Empty && !IsDirectory ? File.Md5Checksum : null;

        /// <summary>
        /// Google Sheets report the fixed "gsheet" extension, while other types use the extension
        /// Drive returned.
        /// </summary>
        public string Extension => File.MimeType == MimeConstants.GoogleSheets ? MimeConstants.GoogleSheetsExtension : File.FileExtension;

        /// <summary>
        /// The parent's id path is the directory part of this entry's id path.
        /// </summary>
        public string ParentFullPathAsId => CloudPath.GetDirectoryName(FullPathAsId);

        public IEnumerable<IMetaData> Contents { get; }

        /// <summary>
        /// A missing trashed value counts as not deleted.
        /// </summary>
        public bool IsDeleted => File.Trashed ?? false;

        internal string Id => File.Id;

        public static class Constants
        {
            /// <summary>
            /// These are the fields a single-file request must ask for so that the checks in the
            /// four-argument constructor pass.
            /// </summary>
            public const string DefaultFields =
                "fileExtension,id,mimeType,modifiedTime,name,version,trashed,md5Checksum";

            /// <summary>
            /// This list-request form prefixes each field with "files/" and adds nextPageToken,
            /// which the paging loop reads.
            /// </summary>
            public const string DefaultListFields =
                "files/fileExtension,"+
                "files/id," +
                "files/mimeType," +
                "files/modifiedTime," +
                "files/name," +
                "files/version," +
                "files/trashed," +
                "files/md5Checksum," +
                "nextPageToken";

            public const string ParentsField = "parents";
            public const string IdField = "id";
            public const string TrashedField = "trashed";
            public const string NameField = "name";
            public const string SharedField = "shared";
            public const string OwnedByMeField = "ownedByMe";
            public const string RootNameId = "root";
        }
    }
}
