/*
 * Single document holding a free-text comment string under the constant id client_comments.
 */
using Newtonsoft.Json;

namespace Obberio.Models;

public class ClientComments
{
	public static readonly string UniqueId = "client_comments";

	[JsonProperty(Order = 1)]
	public string Id => UniqueId;

	[JsonProperty(Order = 2)]
	public string Comments { get; set; }
}
