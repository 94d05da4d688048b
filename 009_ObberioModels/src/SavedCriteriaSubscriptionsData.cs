/*
 * Single document counting saved-criteria subscriptions per company key. The ConcurrentDictionary
 * lets several threads update counts without extra locking. Id is the constant UniqueId.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace Obberio.Models;

public class SavedCriteriaSubscriptionsData
{
    public static readonly string UniqueId = "SavedCriteriaSubscriptionsData";

    public SavedCriteriaSubscriptionsData()
    {
        SavedCriteriaSubscriptionCountByCompanyId = new ConcurrentDictionary<string, int>();
    }

    [JsonProperty(Order = 1)]
	public ConcurrentDictionary<string, int> SavedCriteriaSubscriptionCountByCompanyId { get; set; }

	[JsonProperty(Order = 2)]
	public string Id => UniqueId;
}
