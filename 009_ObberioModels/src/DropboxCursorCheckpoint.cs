/*
 * Stores a folder path with its Dropbox cursor; the Id is the class name itself and is not
 * serialized.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class DropboxCursorCheckpoint
    {
        public static readonly string UniqueId = nameof(DropboxCursorCheckpoint);

        [JsonProperty(Order = 1)]
        public string FolderPath { get; set; }
        [JsonProperty(Order = 2)]
        public string Cursor { get; set; }

        [JsonIgnore]
        public string Id => UniqueId;
    }
}
