/*
 * Describes one recorded action on an item: who did it, from which device, when, what type it was
 * and optional extra data. It also holds constant lists that group action types. The parameterless
 * constructor chains to the Guid constructor with a fresh id and records the current app version.
 * The [JsonConstructor] path keeps the stored id and leaves AppVersion to be filled from the JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Peak.Tools;
namespace Obberio.Models;

public class ActionDetail
{
	[JsonConstructor]
	public ActionDetail(Guid id)
	{
		Id = id;
	}

	public ActionDetail()
		: this(Guid.NewGuid())
    {
		AppVersion = DeviceHardware.AppVersion;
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
	public DateTimeOffset Date { get; set; }

	[JsonProperty(Order = 6)]
	public ActionType Type { get; set; }

	[JsonProperty(Order = 7)]
	public string AdditionalData { get; set; }

	[JsonProperty(Order = 8)]
	public string FullName { get; set; }

	[JsonProperty(Order = 9)]
	public string AppVersion { get; set; }

	/// <summary>
	/// Newtonsoft finds this method by its name, so AdditionalData is left out of the JSON when it
	/// is null or empty.
	/// </summary>
	public bool ShouldSerializeAdditionalData()
	{
		return !string.IsNullOrEmpty(AdditionalData);
	}

	public static class Constants
	{
		public static string WebDeviceId => "Obberio.Web";
		public static string WebDeviceName => "Obberio.Web";

		public static string ServiceDeviceId => "Obberio.Service";

		/// <summary>
		/// Each read of this property builds a new list, so a caller that changes the returned list
		/// does not affect later reads; the same holds for the list below.
		/// </summary>
		public static List<ActionType> ActionTypesShownInHistory => [
            ActionType.SoftDelete,
			ActionType.Restore,
			ActionType.Archive,
			ActionType.NoProd,
			ActionType.RemoveNoProd,
			ActionType.Create,
			ActionType.SavedResult,
			ActionType.Unarchive,
			ActionType.FormRowRemoved,
			ActionType.MatrixTrigger,
		];

		public static List<ActionType> ActionTypeWithAdditionnalData =>
        [
	        ActionType.NoProd,
			ActionType.SavedResult,
			ActionType.Unarchive,
			ActionType.SoftDelete,
			ActionType.Restore,
			ActionType.FormRowRemoved,
			ActionType.MatrixTrigger,
        ];
	}
}
