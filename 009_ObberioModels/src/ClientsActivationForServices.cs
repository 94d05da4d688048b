/*
 * Stores, for each company key, whether the company is activated for a service and whether that
 * state is overridden. Everything is kept in one document with the constant Id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models;

/// <summary>
/// Container for clients which can be activated for specific services
/// </summary>
public class ClientsActivationForServices
{
	public static readonly string UniqueId = "ClientsActivationForServices";

	public ClientsActivationForServices()
	{
		CompaniesByActivationByOverriden = new Dictionary<string, ActivatedAndOverriden>();
	}

	[JsonProperty(Order = 1)]
	public Dictionary<string, ActivatedAndOverriden> CompaniesByActivationByOverriden { get; set; }

	[JsonProperty(Order = 2)]
	public string Id => UniqueId;

	public class ActivatedAndOverriden
	{
		public ActivatedAndOverriden()
		{

		}

		public ActivatedAndOverriden(bool activated, bool overriden)
		{
			Activated = activated;
			Overriden = overriden;
		}

		/// <summary>
		/// Include keeps both flags in the JSON even when they are false; Overriden below does the
		/// same.
		/// </summary>
		[JsonProperty(Order = 1, DefaultValueHandling = DefaultValueHandling.Include)]
		public bool Activated { get; set; }

		[JsonProperty(Order = 2, DefaultValueHandling = DefaultValueHandling.Include)]
		public bool Overriden { get; set; }

		/// <summary>
		/// CompanyName is not serialized, so after loading it stays null unless code sets it.
		/// </summary>
		[JsonIgnore]
		public string CompanyName { get; set; }
	};
}
