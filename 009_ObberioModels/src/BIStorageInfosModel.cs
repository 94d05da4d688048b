/*
 * Holds connection settings for a BI storage database as one document whose Id is the constant
 * UniqueId. The only constructor takes every setting and turns DataMigrationEnabled on.
 */
using Newtonsoft.Json;

namespace Obberio.Models;

public class BIStorageInfos
{
	public static readonly string UniqueId = "BIStorageInfos";

	public BIStorageInfos(string serverName, string serverUrl,int serverPort, string databaseName, string username, string password)
	{
		ServerName = serverName;
		ServerUrl = serverUrl;
		ServerPort = serverPort;
		DatabaseName = databaseName;
		Username = username;
		Password = password;
		DataMigrationEnabled = true;
	}

	[JsonProperty(Order = 1)]
	public string ServerName { get; set; }

	[JsonProperty(Order = 2)]
	public string ServerUrl { get; set; }

	[JsonProperty(Order = 3)]
	public int ServerPort { get; set; }

	[JsonProperty(Order = 4)]
	public string DatabaseName { get; set; }

	[JsonProperty(Order = 5)]
	public string Username { get; set; }

	[JsonProperty(Order = 6)]
	public string Password { get; set; }

	/// <summary>
	/// DefaultValueHandling.Include writes the flag even when it is false, so a stored false stays
	/// explicit in the JSON.
	/// </summary>
	[JsonProperty(Order = 7, DefaultValueHandling = DefaultValueHandling.Include)]
	public bool DataMigrationEnabled { get; set; }

	[JsonProperty(Order = 8)]
	public string Id => UniqueId;
}
