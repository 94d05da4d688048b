using Newtonsoft.Json;
using System;

namespace Obberio.Models.Link
{
    /// <summary>
    /// This class represent an external link associated to a form, including reference to a Form on the server, when uploaded.
    /// </summary>
    public class RefExternalLink : ExternalLink
    {
        public RefExternalLink()
        {
        }

        /// <summary>
        /// LinkHistoryId is not set here and stays Guid.Empty until assigned.
        /// </summary>
        public RefExternalLink(Guid id, string path, string name, TypeLink type, bool isNew, bool noSignatureRequested = false)
           : base(path, name, type)
        {
            Id = id;
            IsNew = isNew;
            NoSignatureRequested = noSignatureRequested;
        }

        /// <summary>
        /// Orders 4–7 follow the base properties 1–3, and the base OriginalPath (8) is written
        /// last.
        /// </summary>
        [JsonProperty(Order = 4)]
        public Guid Id { get; set; }

        [JsonProperty(Order = 5)]
        public Guid LinkHistoryId { get; set; }

        [JsonProperty(Order = 6)]
        public bool IsNew { get; set; }

        [JsonProperty(Order = 7)]
        public bool NoSignatureRequested { get; set; }
    }
}
