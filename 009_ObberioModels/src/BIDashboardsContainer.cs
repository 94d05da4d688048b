/*
 * Single holder of all dashboards, kept in a SortedListBy keyed by each dashboard's Id; its own Id
 * is always the fixed UniqueId string.
 */
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models
{
    public class BIDashboardsContainer
    {
        public static readonly string UniqueId = "BIDashboardsContainerId";

        public BIDashboardsContainer()
        {
            BIDashboards = new SortedListBy<BIDashboard, string>(biDashboard => biDashboard.Id);
        }

        [JsonProperty(Order = 1)]
        public SortedListBy<BIDashboard, string> BIDashboards { get; set; }

        [JsonProperty(Order = 2)]
        public string Id => UniqueId;
    }
}
