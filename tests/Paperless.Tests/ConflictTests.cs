using System.Reflection;
using Obberio.Models;
using Obberio.Models.Link;
using ParkFramework;
using ParkFramework.Models;
using PilgrimFramework;
using PilgrimFramework.Replication;
using PilgrimFramework.Tests;

namespace Obberio.Tests
{
    [Collection(LocalDatabasesCollection.Name)]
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

        [Fact]
        public void FormConflictKeepsTheLatestDateAndTheTagsAddedOnEachDevice()
        {
            var onFirstDevice = new FormModel { Id = "form1", FormDate = Start.AddDays(1), FormDateLastChanged = Start.AddMinutes(5) };
            onFirstDevice.Tags.Add("KITCHEN");
            onFirstDevice.TagsChanges["KITCHEN"] = Start.AddMinutes(1);
            var onSecondDevice = new FormModel { Id = "form1", FormDate = Start.AddDays(2), FormDateLastChanged = Start.AddMinutes(2) };
            onSecondDevice.Tags.Add("TRUCKS");
            onSecondDevice.TagsChanges["TRUCKS"] = Start.AddMinutes(3);

            var resolved = ConflictManager.HandleConflictForm(new[] { Conflicted(onFirstDevice, Start.AddMinutes(5)), Conflicted(onSecondDevice, Start.AddMinutes(6)) });

            Assert.Equal(Start.AddDays(1), resolved.Entity.FormDate);
            Assert.Equal(new[] { "TRUCKS", "KITCHEN" }, resolved.Entity.Tags);
        }

        [Fact]
        public void TemplateConflictKeepsTheLatestImportAndIgnoresTagsOfOlderImports()
        {
            var olderImport = new TemplateModel { LastImportedDate = Start };
            olderImport.Tags.Add("OLD");
            olderImport.TagsChanges["OLD"] = Start.AddMinutes(9);
            var latestImport = new TemplateModel { LastImportedDate = Start.AddMinutes(1) };
            latestImport.Tags.Add("NEW");
            latestImport.TagsChanges["NEW"] = Start.AddMinutes(1);
            var sameImportOtherDevice = new TemplateModel { LastImportedDate = Start.AddMinutes(1) };
            sameImportOtherDevice.Tags.Add("SAFETY");
            sameImportOtherDevice.TagsChanges["SAFETY"] = Start.AddMinutes(2);

            var resolved = ConflictManager.HandleConflictTemplates(new[]
            {
                Conflicted(olderImport, Start.AddMinutes(9)),
                Conflicted(latestImport, Start.AddMinutes(1)),
                Conflicted(sameImportOtherDevice, Start.AddMinutes(2))
            });

            Assert.Equal(new[] { "NEW", "SAFETY" }, resolved.Entity.Tags);
        }

        [Fact]
        public void UserConflictTakesEachFieldFromItsLatestChange()
        {
            var savedLast = new User { Id = "user1", Username = "jane", Password = "old", PasswordLastModified = Start, FullName = "Jane Doe", FullNameLastModified = Start.AddMinutes(3) };
            savedLast.Companies.Add(new User.Company { Id = "company1", Name = "First" });
            var savedFirst = new User { Id = "user1", Username = "jane", Password = "new", PasswordLastModified = Start.AddMinutes(2), FullName = "Jane", FullNameLastModified = Start.AddMinutes(1) };
            savedFirst.Companies.Add(new User.Company { Id = "company2", Name = "Second" });

            var resolved = ConflictManager.HandleConflictUser(new[] { Conflicted(savedFirst, Start.AddMinutes(2)), Conflicted(savedLast, Start.AddMinutes(3)) });

            Assert.Equal("new", resolved.Entity.Password);
            Assert.Equal("Jane Doe", resolved.Entity.FullName);
            Assert.Equal(new[] { "company1", "company2" }, resolved.Entity.Companies.Select(c => c.Id));
        }

        [Fact]
        public void LinkRevisionConflictKeepsEverySignerWithTheirFirstSignature()
        {
            var savedFirst = new LinkRevision();
            savedFirst.Signatures.Add(new LinkRevision.LinkSignature { UserLinkId = "jane", Date = Start.AddMinutes(1) });
            savedFirst.Signatures.Add(new LinkRevision.LinkSignature { UserLinkId = "john", Date = Start.AddMinutes(2) });
            var savedLast = new LinkRevision();
            savedLast.Signatures.Add(new LinkRevision.LinkSignature { UserLinkId = "jane", Date = Start.AddMinutes(4) });

            var resolved = ConflictManager.HandleConflictLinkRevisions(new[] { Conflicted(savedFirst, Start.AddMinutes(2)), Conflicted(savedLast, Start.AddMinutes(4)) });

            Assert.Equal(new[] { ("jane", Start.AddMinutes(1)), ("john", Start.AddMinutes(2)) }, resolved.Entity.Signatures.Select(s => (s.UserLinkId, s.Date)));
        }

        [Fact]
        public void ConflictInACompanyDatabaseIsMergedByTheProgramsRules()
        {
            LocalDatabasesCollection.UseTestFolder();
            var device = ParkHelper.Instance.GetLocalCompanyDatabase("company-" + Guid.NewGuid().ToString("N")[..8]);
            var otherDevice = ParkHelper.Instance.GetLocalCompanyDatabase("company-" + Guid.NewGuid().ToString("N")[..8]);
            device.Save(Tags("KITCHEN"));
            Replicate(Store(device).Push(Store(otherDevice)));

            device.Replace(device.Get<ExistingTags>(ExistingTags.UniqueId), Tags("KITCHEN", "SAFETY"));
            otherDevice.Replace(otherDevice.Get<ExistingTags>(ExistingTags.UniqueId), Tags("KITCHEN", "TRUCKS"));
            Replicate(Store(device).Pull(Store(otherDevice)));
            device.ConflictManager.ResolveAll();

            Assert.Equal(new[] { "KITCHEN", "SAFETY", "TRUCKS" }, device.Get<ExistingTags>(ExistingTags.UniqueId).Names);
        }

        private static ExistingTags Tags(params string[] names)
        {
            var tags = new ExistingTags();
            tags.AddOrUpdateTags(names);
            return tags;
        }

        private static IDatabase Store(IParkDB database)
        {
            return Pilgrim.GetDatabase(database.Name, Park.Databases.GetDatabaseFolderPath());
        }

        private static void Replicate(IReplicator replicator)
        {
            using (replicator)
            {
                replicator.RunOnce();
            }
        }

        private static ConflictedDocument<T> Conflicted<T>(T entity, DateTimeOffset savedDate) where T : class
        {
            return (ConflictedDocument<T>)Activator.CreateInstance(typeof(ConflictedDocument<T>), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { entity, savedDate, false, default(DateTimeOffset) }, null);
        }
    }
}
