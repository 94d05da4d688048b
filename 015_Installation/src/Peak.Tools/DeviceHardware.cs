/*
 * Gathers device details such as the operating system, architecture, machine name, hardware UUID,
 * touch support and versions into static properties, and manages a preferred MAC address kept
 * under HKLM\SOFTWARE\Paperless. InitDevice and InitVersions fill the properties. DeviceId
 * combines the UUID with the stored MAC address. SetupPreferredMacAddress picks the non-loopback
 * adapter with the highest reported speed and writes its address only when no value is stored yet.
 * ObtainPreferredMacAddress reads that value back, so InitDevice reports an empty MAC address
 * until setup has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Peak.Tools
{
    public class DeviceHardware
    {
        private const int SM_MAXIMUMTOUCHES = 95;

        public static string OsVersion { get; private set; }

        public static string HardwareVersion { get; private set; }

        public static string AppVersion { get; private set; }

        public static string BuildVersion { get; private set; }

        public static string DeviceName { get; private set; }

        public static string DeviceType { get; private set; }

        /// <summary>
        /// If UUID is "ABC" and the MAC is "001122334455", this gives "ABC_001122334455"; with no
        /// UUID it is the MAC alone.
        /// </summary>
        public static string DeviceId => (DeviceUUID == null ? string.Empty : DeviceUUID + "_") + DevicePreferredMacAddress;

        private static string DeviceUUID { get; set; }

        public static string DevicePreferredMacAddress { get; set; }

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Turns both a ManagementException for a missing property and a null value into null, so
        /// callers only need a null check.
        /// </summary>
        private static string TryGetProperty(ManagementObject managementObject, string propertyName)
        {
            object result;
            try
            {
                result = managementObject.GetPropertyValue(propertyName);
            }
            catch (ManagementException)
            {
                result = null;
            }
            if (result == null)
            {
                return null;
            }
            return result.ToString();
        }

        public static void InitDevice()
        {
            var searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
            // If WMI returns several instances, the last one sets these properties.
            foreach (ManagementObject mo in searcher.Get())
            {
                OsVersion = TryGetProperty(mo, "Caption");
                HardwareVersion = TryGetProperty(mo, "OSArchitecture");
                DeviceName = TryGetProperty(mo, "CSName");
            }

            string uuid = null;
            var c = new ManagementObjectSearcher("select * from Win32_ComputerSystemProduct");
            foreach (var managementBaseObject in c.Get())
            {
                var mo = (ManagementObject)managementBaseObject;
                uuid = TryGetProperty(mo, "UUID");
                // Keeps the first non-null UUID; if none is found, DeviceUUID stays null and
                // DeviceId omits its prefix.
                if (uuid != null) break;
            }
            DeviceUUID = uuid;
            DevicePreferredMacAddress = ObtainPreferredMacAddress();

            try
            {
                // Metric 95 reports the maximum number of touch points, and any value above zero
                // counts as a touchscreen.
                var isTouchScreen = GetSystemMetrics(SM_MAXIMUMTOUCHES) > 0;
                DeviceType = isTouchScreen ? "Touchscreen" : "PC";
            }
            catch (Exception)
            {
                // please don't remove this very specific string
                DeviceType = "undefined PC";
            }
        }

        /// <summary>
        /// Returns an empty string when the key or value is absent, and never null.
        /// </summary>
        public static string ObtainPreferredMacAddress()
        {
            const string RegKey = "DevicePreferredMacAddresses";
            const string RootSoftwarePath = @"SOFTWARE\Paperless";

            string result = string.Empty;
            var softwareKey = Registry.LocalMachine.OpenSubKey(RootSoftwarePath);

            if (softwareKey != null)
            {
                var preferredMacAddressKey = softwareKey.GetValue(RegKey);

                if (preferredMacAddressKey != null)
                {
                    result = preferredMacAddressKey.ToString();
                }

                softwareKey.Close();
            }

            return result;
        }

        public static void SetupPreferredMacAddress(bool shouldCleanUpOldPaperlessRegistries)
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(networkInterface => networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToList();

            const string RootSoftwareKey = @"SOFTWARE\Paperless";
            const string VirtualStoreSoftwareKey = @"SOFTWARE\Classes\VirtualStore\machine\software\wow6432node\Paperless";
            var preferredMacAddress = string.Empty;

            const string MacAdressRegKeyName = "DevicePreferredMacAddresses";

            if (shouldCleanUpOldPaperlessRegistries)
            {
                // This is for registry access or install/uninstall/update. Therefore, we want to do this in all user's registry space, since we don't know which user shall work with Paperless. Important: Administrator rights needed!

                var profileList = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
                // The ProfileList subkeys give the SIDs of known profiles;
                // Registry.Users.OpenSubKey returns null for a profile whose hive is not loaded,
                // and those are skipped.
                var userSids = Registry.LocalMachine.OpenSubKey(profileList, true).GetSubKeyNames();
                foreach (var sid in userSids)
                {
                    var userKey = Registry.Users.OpenSubKey(sid, true);
                    if (userKey != null)
                    {
                        var virtualStoreSoftwareKeyInstance = userKey.OpenSubKey(VirtualStoreSoftwareKey);
                        if (virtualStoreSoftwareKeyInstance != null)
                        {
                            userKey.DeleteSubKeyTree(VirtualStoreSoftwareKey);
                        }
                    }
                }
            }

            // The value is written only once: if the key already holds a value, nothing changes
            // and the existing address stays in place across reinstalls.
            var softwareKey = Registry.LocalMachine.OpenSubKey(RootSoftwareKey);

            if (softwareKey != null)
            {
                // If preferred MAC address registry does not exist, create, derive and implement it.
                if (softwareKey.GetValue(MacAdressRegKeyName) == null)
                {
                    preferredMacAddress = GetFastestMacAddress(networkInterfaces);
                    // The first handle is read-only, so the key is reopened with write access
                    // before SetValue.
                    softwareKey = Registry.LocalMachine.OpenSubKey(RootSoftwareKey, true);
                    softwareKey.SetValue(MacAdressRegKeyName, preferredMacAddress);
                }
            }
            else
            {
                preferredMacAddress = GetFastestMacAddress(networkInterfaces);
                softwareKey = Registry.LocalMachine.CreateSubKey(RootSoftwareKey);
                softwareKey.SetValue(MacAdressRegKeyName, preferredMacAddress);
            }

            softwareKey.Close();
        }

        /// <summary>
        /// Uses strict greater-than, so on equal speeds the earlier adapter wins; with no adapter
        /// passing the filter, an empty string is returned.
        /// </summary>
        private static string GetFastestMacAddress(List<NetworkInterface> networkInterfaces)
        {
            var defaultMacAddress = string.Empty;
            var highestSpeed = -1L;

            foreach (var networkInterface in networkInterfaces)
            {
                var macAddress = networkInterface.GetPhysicalAddress().ToString();

                // filter for network adapters that work AND have the fastest connection
                if (networkInterface.Speed > highestSpeed && !string.IsNullOrEmpty(macAddress) && macAddress.Length >= 12)
                {
                    highestSpeed = networkInterface.Speed;
                    defaultMacAddress = macAddress;
                }
            }

            return defaultMacAddress;
        }

        public static void InitVersions<T>()
        {
            // Assume Type is from the executable, so we can retrieve the version of this executable.
            var assembly = typeof(T).Assembly;
            // AppVersion takes the file's product version, which can differ from the assembly
            // version used below.
            AppVersion = FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
            var v = assembly.GetName().Version;
            BuildVersion = $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }
}
