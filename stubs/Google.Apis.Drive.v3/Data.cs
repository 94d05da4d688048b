// Stand-in for the Google.Apis.Drive.v3.Data namespace of the Drive v3 client (not served by NuGet): the file and
// permission resources, with the fields DriveCloudFileStorage reads.
namespace Google.Apis.Drive.v3.Data
{
    public class File
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        public string FileExtension { get; set; }
        public DateTime? ModifiedTime { get; set; }
        public long? Version { get; set; }
        public bool? Trashed { get; set; }
        public IList<string> Parents { get; set; }
        public string Md5Checksum { get; set; }
        public bool? Shared { get; set; }
        public bool? OwnedByMe { get; set; }
        public string WebContentLink { get; set; }
    }

    public class FileList
    {
        public IList<File> Files { get; set; }
        public string NextPageToken { get; set; }
    }

    public class Permission
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Role { get; set; }
        public string EmailAddress { get; set; }
    }

    public class PermissionList
    {
        public IList<Permission> Permissions { get; set; }
    }
}
