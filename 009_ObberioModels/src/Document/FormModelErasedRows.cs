/*
 * Groups the rows erased from one form model, keyed by row Guid, under an id that is generated
 * when the object is built.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models.Document
{
    public class FormModelErasedRows
    {
        private string _id;

        public FormModelErasedRows()
        {
            Id = Guid.NewGuid().Normalize();
            ErasedRows = new Dictionary<Guid, ErasedRow>();
        }

        [JsonProperty(Order = 1)]
        public string Id
        {
            get => _id;
            // A string that parses as a Guid is stored in the form that Normalize gives. Anything
            // else, including null, is kept exactly as given.
            set => _id = Guid.TryParse(value, out var result) ? result.Normalize() : value;
        }

        [JsonProperty(Order = 2)]
        public string FormModelId { get; set; }

        [JsonProperty(Order = 3)]
        public Dictionary<Guid, ErasedRow> ErasedRows { get; set; }
    }
}
