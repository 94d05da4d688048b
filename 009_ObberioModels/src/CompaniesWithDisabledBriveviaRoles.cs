using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models;

/// <summary>
///     Container for dictionaries by companyname for roles not to assign automatically (ADFS)
/// </summary>
public class CompaniesWithDisabledBriveviaRoles
{
	public static readonly string UniqueId = "CompaniesWithDisabledBriveviaRoles";

	public CompaniesWithDisabledBriveviaRoles()
	{
		// Starts empty so a new instance needs no null check.
		DisabledBriveviaRoleIdsByCompanyId = new Dictionary<string, List<string>>();
	}

	[JsonProperty(Order = 1)]
	public string Id => UniqueId;

	/// <summary>
	/// A JSON null for this property still replaces the empty dictionary through the public setter.
	/// </summary>
	[JsonProperty(Order = 2)]
	public Dictionary<string, List<string>> DisabledBriveviaRoleIdsByCompanyId { get; set; }
}
