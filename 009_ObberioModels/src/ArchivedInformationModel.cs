/*
 * Records who archived an item, from which device and when, serialized in a fixed property order;
 * each new instance gets a fresh random Id.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models;

public class ArchivedInformation
{
	public ArchivedInformation()
	{
		Id = Guid.NewGuid();
	}

	[JsonProperty(Order = 1)]
	public Guid Id { get; set; }

	[JsonProperty(Order = 2)]
	public string UserLinkId { get; set; }

	[JsonProperty(Order = 3)]
	public string DeviceId { get; set; }

	[JsonProperty(Order = 4)]
	public string DeviceName { get; set; }

	[JsonProperty(Order = 5)]
	public DateTimeOffset ArchivedDate { get; set; }
}
