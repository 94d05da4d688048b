/*
 * Single document listing BI-enabled client strings, stored under the constant UniqueId, which is
 * also written to the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models;

public class BIEnabledClients
{
	public static readonly string UniqueId = "BIEnabledClients";

	public BIEnabledClients()
	{
		BIClients = [];
	}

	[JsonProperty(Order = 1)]
	public List<string> BIClients { get; set; }

	[JsonProperty(Order = 2)]
	public string Id => UniqueId;
}
