/*
 * Defines two license types, each of which fixes its own constant Id in its constructor. They
 * share a base that holds a license cap and a device map. Both of those are written to JSON in a
 * set order, while the Id is left out.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class License : LicenseBase
    {
        /// <summary>
        /// Every License instance gets this Id from its constructor. The protected setter keeps
        /// callers outside the hierarchy from changing it.
        /// </summary>
        public static readonly Guid IpadLicenseId = new Guid("10d181c7-5b80-4183-b0aa-82e7cffc3f96");

        public License()
        {
            Id = IpadLicenseId;
        }
    }

    public class LicenseWindows : LicenseBase
    {
        public static readonly Guid LicenseId = new Guid("10d181c7-ad03-49a2-bf60-404714ead1e8");

        public LicenseWindows()
        {
            Id = LicenseId;
        }
    }

    public abstract class LicenseBase
    {
        protected LicenseBase()
        {
            // The device map is created here because the property has no setter, so it is never
            // null after construction.
            Devices = new Dictionary<string, string>();
        }

        [JsonProperty(Order = 1)]
        public int MaximumLicensesNumber { get; set; }

        [JsonProperty(Order = 2)]
        public Dictionary<string, string> Devices { get; }

        /// <summary>
        /// Id of license that should be serialize separately then other configuration
        /// </summary>
        [JsonIgnore]
        public Guid Id { get; protected set; }
    }
}
