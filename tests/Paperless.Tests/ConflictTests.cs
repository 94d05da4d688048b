using System.Reflection;
using Obberio.Models;
using ParkFramework.Models;

namespace Obberio.Tests
{
    public class ConflictTests
    {
        private static readonly DateTimeOffset Start = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

        [Fact]
        public void DeviceLicenseConflictKeepsEveryDeviceChangeAndTrimsToTheLimit()
        {
            var onFirstDevice = new DeviceLicense { Id = DeviceLicense.WindowsLicenseId, MaximumLicensesNumber = 2 };
            onFirstDevice.Devices.Add("device-a");
            onFirstDevice.DevicesChanges["device-a"] = Start.AddMinutes(1);
            onFirstDevice.Devices.Add("device-b");
            onFirstDevice.DevicesChanges["device-b"] = Start.AddMinutes(2);

            var onSecondDevice = new DeviceLicense { Id = DeviceLicense.WindowsLicenseId, MaximumLicensesNumber = 2 };
            onSecondDevice.Devices.Add("device-a");
            onSecondDevice.DevicesChanges["device-a"] = Start.AddMinutes(1);
            onSecondDevice.Devices.Add("device-c");
            onSecondDevice.DevicesChanges["device-c"] = Start.AddMinutes(3);

            var resolved = ConflictManager.HandleConflictDeviceLicense(new[]
            {
                Conflicted(onFirstDevice, Start.AddMinutes(2)),
                Conflicted(onSecondDevice, Start.AddMinutes(3))
            });

            Assert.Equal(new[] { "device-a", "device-b", "device-c" }, resolved.Entity.DevicesChanges.Keys);
            Assert.Equal(new[] { "device-a", "device-b" }, resolved.Entity.Devices);
        }

        [Fact]
        public void ExistingTagsConflictKeepsTheTagsOfEveryRevision()
        {
            var first = new ExistingTags();
            first.AddOrUpdateTags("KITCHEN", "SAFETY");
            var second = new ExistingTags();
            second.AddOrUpdateTags("SAFETY", "TRUCKS");

            var resolved = ConflictManager.HandleConflictExistingTags(new[] { Conflicted(first, Start), Conflicted(second, Start.AddMinutes(1)) });

            Assert.Equal(new[] { "KITCHEN", "SAFETY", "TRUCKS" }, resolved.Entity.Names);
        }

        private static ConflictedDocument<T> Conflicted<T>(T entity, DateTimeOffset savedDate) where T : class
        {
            return (ConflictedDocument<T>)Activator.CreateInstance(typeof(ConflictedDocument<T>), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { entity, savedDate, false, default(DateTimeOffset) }, null);
        }
    }
}
