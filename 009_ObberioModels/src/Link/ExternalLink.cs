/*
 * Serializable model of a link to a PDF, image or video, with its JSON field order fixed by the
 * Order values.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models.Link
{
    public class ExternalLink
    {
        public ExternalLink()
        {
        }

        public ExternalLink(string path, string name, TypeLink type)
        {
            Path = path;
            Name = name;
            Type = type;
            // Path has a public setter but OriginalPath only a private one, so this keeps the
            // constructor's path even after Path is reassigned.
            OriginalPath = path;
        }

        [JsonProperty(Order = 1)]
        public string Path { get; set; }

        [JsonProperty(Order = 2)]
        public string Name { get; set; }

        [JsonProperty(Order = 3)]
        public TypeLink Type { get; set; }


        public enum TypeLink
        {
            Pdf,
            Image,
            Video
        }

        [JsonProperty(Order = 8)]
        public string OriginalPath { get; private set; }
    }
}
