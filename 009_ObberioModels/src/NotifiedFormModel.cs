/*
 * Set of form model names tied to one saved-criteria Guid; the id is derived from that Guid and is
 * not serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models
{
    public class NotifiedFormModel
    {
        public NotifiedFormModel()
        {
            FormModels = new HashSet<string>();
        }

        [JsonIgnore]
        public string Id => GenerateId(SavedCriteriasId);

        public Guid SavedCriteriasId { get; set; }

        public HashSet<string> FormModels { get; private set; }

        public static string GenerateId(Guid savedCriteriasId)
        {
            // The suffix is appended to the Guid text returned by the Normalize extension.
            return savedCriteriasId.Normalize() + "notifiedFormModel";
        }

        /// <summary>
        /// Leaves FormModels out of JSON when it is null or empty.
        /// </summary>
        public bool ShouldSerializeFormModels()
        {
            return FormModels != null && FormModels.Count != 0;
        }
    }
}
