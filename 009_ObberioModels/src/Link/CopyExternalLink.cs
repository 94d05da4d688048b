using Newtonsoft.Json;
using System.Linq;

namespace Obberio.Models.Link
{
    /// <summary>
    /// This class represents an external link associated to a form, including the source path of the resource to copy.
    /// </summary>
    public class CopyExternalLink : ExternalLink
    {
        public CopyExternalLink()
        {
        }

        /// <summary>
        /// Passes null bytes, so FileBytes stays null until the caller assigns it.
        /// </summary>
        public CopyExternalLink(string path, string sourcePath, string name, TypeLink type)
            : this(path, sourcePath, name, type, null)
        {
        }

        /// <summary>
        /// Constructor with pre-fetched file bytes.
        /// </summary>
        public CopyExternalLink(string path, string sourcePath, string name, TypeLink type, byte[] fileBytes)
           : base(path, name, type)
        {
            SourcePath = sourcePath;
            FileBytes = fileBytes;
        }

        /// <summary>
        /// Order 4 places SourcePath after the base properties (1–3). FileBytes is ignored, so it
        /// is always null after a JSON round trip.
        /// </summary>
        [JsonProperty(Order = 4)]
        public string SourcePath { get; set; }

        /// <summary>
        /// Pre-fetched file bytes from the source.
        /// Transient: not serialized.
        /// </summary>
        [JsonIgnore]
        public byte[] FileBytes { get; set; }
    }
}
