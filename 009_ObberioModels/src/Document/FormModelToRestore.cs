/*
 * Names a form model to restore by its own id and the form model's id, and records when it was
 * processed.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models.Document
{
    public class FormModelToRestore
    {
        [JsonProperty(Order = 1)]
        public string Id { get; set; }

        [JsonProperty(Order = 2)]
        public string FormModelId { get; set; }

        [JsonProperty(Order = 3)]
        public DateTimeOffset ProcessedAt { get; set; }
    }
}
