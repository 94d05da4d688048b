/*
 * Single document that maps names to key ids. The map starts empty and has a private setter, and
 * the constant Id is not written to the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models;

public class AutoincrementKeyContainer
{
	public static readonly string UniqueId = "AutoincrementKeyContainer";

	public AutoincrementKeyContainer()
	{
		AutoincrementKeyIdsByName = new Dictionary<string, string>();
	}

	[JsonProperty(Order = 1)]
	public Dictionary<string, string> AutoincrementKeyIdsByName { get; private set; }

	[JsonIgnore]
	public string Id => UniqueId;
}
