/*
 * Per-module checkpoint record whose id is a fixed prefix plus the module name, computed on read
 * and left out of JSON.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class LocalCheckpointsByService
    {
        private static readonly string UniqueId = "localcheckpointsbyservice_";

        public LocalCheckpointsByService(string moduleName)
        {
            ModuleName = moduleName;
        }

        [JsonIgnore]
        public string Id => GetLocalCheckpointsByServiceId(ModuleName);

        public string? ModuleName { get; set; }
        public string? Infrastructure { get; set; }
        public string? CheckpointId { get; set; }

        /// <summary>
        /// Example: "billing" gives "localcheckpointsbyservice_billing"; a null name yields the
        /// bare prefix.
        /// </summary>
        public static string GetLocalCheckpointsByServiceId(string moduleName)
        {
            return UniqueId + moduleName;
        }
    }
}
