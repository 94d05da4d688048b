/*
 * Records which image was attached to which cell of which form, stamped with local creation time
 * and model version 2 at construction, and serialized by Newtonsoft in the declared property
 * order.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models
{
    public class FormImageHistory
    {
        public FormImageHistory()
        {
            CreatedDate = DateTimeOffset.Now;
            FormImageHistoryModelVersion = 2;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so CreatedDate and the version are set before
        /// the ids and cell are assigned.
        /// </summary>
        public FormImageHistory(string imageId, string formModelId, Target cell)
        :this()
        {
            ImageId = imageId;
            FormModelId = formModelId;
            Cell = cell;
        }
        
        [JsonProperty(Order = 1)]
        public string ImageId { get; set; }

        [JsonProperty(Order = 2)]
        public string FormModelId { get; set; }
        
        [JsonProperty(Order = 3)]
        public Target Cell { get; set; }

        [JsonProperty(Order = 4)]
        public DateTimeOffset CreatedDate { get; set; }

        [JsonProperty(Order = 5)]
        public int FormImageHistoryModelVersion { get; set; }
    }
}
