/*
 * A dynamic action that names a table, a list id prefix and maps, each pairing a list target id
 * with a form column id. Maps starts empty and has no setter, so entries are added in place, for
 * instance through AddMap.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models.Dynamic
{
    public class TableFiller : IDynamic
    {
        public TableFiller()
        {
            Maps = new List<Map>();
        }

        [JsonProperty(Order = 1)]
        public string TableId { get; set; }

        [JsonProperty(Order = 2)]
        public string ListIdPrefix { get; set; }

        [JsonProperty(Order = 3)]
        public List<Map> Maps { get; }

        /// <summary>
        /// Leaves Maps out of the JSON when it is null or has no entries.
        /// </summary>
        public bool ShouldSerializeMaps()
        {
            return Maps != null && Maps.Count > 0;
        }

        public class Map
        {
            [JsonProperty(Order = 1)]
            public string ListTargetId { get; set; }

            [JsonProperty(Order = 2)]
            public string FormColumnId { get; set; }
        }
    }

    public static class TableFillerExtensions
    {
        public static void AddMap(this List<TableFiller.Map> maps, string listTargetId, string formColumnId)
        {
            maps.Add(new TableFiller.Map
            {
                ListTargetId = listTargetId,
                FormColumnId = formColumnId
            });
        }
    }
}
