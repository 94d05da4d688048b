/*
 * Holds a device's hardware, system and app details and a set of ShouldRecover flags for JSON. Two
 * static comparers go with it: CompareVersion orders "X.Y" app versions numerically, and
 * CompareModelVersion orders "iPadN,M" model identifiers.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Obberio.Models
{
	public class DeviceProperties
	{
		public DeviceProperties()
		{
			// Sets version 5 through a setter that only enforces a floor of 2, so a later
			// assignment of 3 or 4 is kept.
			DevicePropertiesModelVersion = 5;
		}

		private int _modelVersion;
		[JsonProperty(Order = 1)]
		public int DevicePropertiesModelVersion
		{
			get { return _modelVersion; }
			set { _modelVersion = Math.Max(value, 2); }
		}
		
		[JsonProperty(Order = 2)]
		public string LicenseId { get; set; }

		[JsonProperty(Order = 3)]
		public string HardwareVersion { get; set; }

		[JsonProperty(Order = 4)]
		public string DeviceModel { get; set; }

		[JsonProperty(Order = 5)]
		public string Name { get; set; }

		[JsonProperty(Order = 6)]
		public string SystemVersion { get; set; }

		[JsonProperty(Order = 7)]
		public string AppVersion { get; set; }

		[JsonProperty(Order = 8)]
		public bool ShouldRecoverWorkspacePull { get; set; }

		[JsonProperty(Order = 9)]
		public bool ShouldRecoverNormalModelsPull { get; set; }

		[JsonProperty(Order = 10)]
		public bool ShouldRecoverHistoryPull { get; set; }

		[JsonProperty(Order = 11)]
		public bool ShouldRecoverDeletedPull { get; set; }

		[JsonProperty(Order = 12)]
		public bool ShouldRecoverFeatureFlagsPull { get; set; }

		[JsonProperty(Order = 13)]
		public bool ShouldRecoverGlobalPush { get; set; }

		[JsonProperty(Order = 14)]
		public bool ShouldRecoverLicensePull { get; set; }

		[JsonProperty(Order = 15)]
		public bool ShouldRecoverUserPull { get; set; }

		[JsonProperty(Order = 16)]
		public bool ShouldRecoverUserPush { get; set; }

		[JsonProperty(Order = 17)]
		public bool ShouldRecoverCompanyModelSync { get; set; }

		[JsonProperty(Order = 18)]
		public string Nickname { get; set; }

		/// <summary>
		/// Both strings need exactly one dot, or an ArgumentException names the bad argument. Parts
		/// compare as integers, so "1.10" is greater than "1.9" and "1.05" equals "1.5". A part
		/// that is not an integer makes int.Parse throw.
		/// </summary>
		public static int CompareVersion(string appVersion1, string appVersion2)
		{
			var versionSplit1 = appVersion1.Split('.');
			var versionSplit2 = appVersion2.Split('.');
			if (versionSplit1.Length != 2 || versionSplit2.Length != 2)
			{
				throw new ArgumentException("The app version is not in the right format. Please send in an X.XXX format", versionSplit1.Length != 2 ? nameof(appVersion1) : nameof(appVersion2));
			}
			var major1 = int.Parse(versionSplit1[0]);
			var major2 = int.Parse(versionSplit2[0]);
			if (major1 != major2)
			{
				return major1.CompareTo(major2);
			}
			var decimal1 = int.Parse(versionSplit1[1]);
			var decimal2 = int.Parse(versionSplit2[1]);
			return decimal1.CompareTo(decimal2);
		}

		/// <summary>
		/// Returns a sign as CompareTo does. "x86_64" or "i386" as the first argument always counts
		/// as greater, whatever the second is.
		/// </summary>
		public static int CompareModelVersion(string modelVersion1, string modelVersion2)
		{
			//On the simulator, we see x86_64 and i386, we want them to be able to log in.
			if (modelVersion1 == "x86_64" || modelVersion1 == "i386")
			{
				return 1;
			}
			// The simulator shortcut looks only at the first argument, so any other string lacking
			// the "iPad" prefix on either side throws.
			if(!modelVersion1.StartsWith("iPad") || !modelVersion2.StartsWith("iPad"))
			{
				throw new ArgumentException("The model version is not in the right format. Please send in an iPadXX,XX format", !modelVersion1.StartsWith("iPad")?nameof(modelVersion1):nameof(modelVersion2));
			}
			// Dropping the four-letter prefix and splitting on the comma turns "iPad8,12" into 8
			// and 12. Compared with "iPad11,1", 8 is less than 11, so the result is negative.
			var modelSplit1 = modelVersion1.Substring(4).Split(',');
			var modelSplit2 = modelVersion2.Substring(4).Split(',');
			var modelMajor1 = int.Parse(modelSplit1[0], CultureInfo.InvariantCulture);
			var modelMajor2 = int.Parse(modelSplit2[0], CultureInfo.InvariantCulture);
			if (modelMajor1 != modelMajor2)
			{
				return modelMajor1.CompareTo(modelMajor2);
			}
			// A missing minor part counts as 0, so "iPad7" equals "iPad7,0".
			var modelMinor1 = modelSplit1.Length > 1 ? int.Parse(modelSplit1[1], CultureInfo.InvariantCulture) : 0;
			var modelMinor2 = modelSplit2.Length > 1 ? int.Parse(modelSplit2[1], CultureInfo.InvariantCulture) : 0;
			return modelMinor1.CompareTo(modelMinor2);
        }
	}
}
