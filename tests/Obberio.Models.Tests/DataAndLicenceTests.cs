using Obberio.Models.Criteria;
using Obberio.Models.Document;
using Obberio.Web.Models.Folder;
using Range = Obberio.Models.Criteria.Criterias.Range;

namespace Obberio.Models.Tests
{
    public class DataAndLicenceTests
    {
        [Fact]
        public void Data_ValuesByTarget()
        {
            var data = new Data();
            var row = Data.Row.Create(new Dictionary<string, string> { ["c1"] = "a" });
            data.Tables["t"] = new Data.Table { row };

            data[new Target("f1")] = "x";
            data[new Target("t", row.Id, "c2")] = "y";
            data[new Target("t", row.Id, "c1")] = "";

            Assert.Equal("x", data[new Target("f1")]);
            Assert.Equal("y", row.Cells["c2"]);
            Assert.False(row.Cells.ContainsKey("c1"));
            Assert.Null(data[new Target("other", row.Id, "c1")]);
            Assert.Throws<ArgumentException>(() => data[new Target("t", row.Id)]);
            Assert.Throws<InvalidOperationException>(() => data[new Target("other", row.Id, "c1")] = "z");
        }

        [Fact]
        public void Table_RowGroupsFlattenAndFindParents()
        {
            var r1 = Data.Row.Create(new Dictionary<string, string> { ["c"] = "1" });
            var r2 = Data.Row.Create(new Dictionary<string, string> { ["c"] = "2" });
            var inner = new Data.RowGroup { Id = Guid.NewGuid(), Caption = "inner" };
            inner.Add(r1);
            inner.Add(r2);
            var outer = new Data.RowGroup { Id = Guid.NewGuid(), Caption = "outer" };
            outer.Add(inner);
            var table = new Data.Table { outer };

            Assert.Equal(new[] { r1.Id, r2.Id }, table.Rows.Select(r => r.Id));
            Assert.Equal(1, table.IndexOfRowId(r2.Id));
            Assert.Same(inner, table.GetRowGroupOf(r1.Id));
            Assert.Same(outer, table.GetRowGroupOf(inner.Id));
            Assert.Same(inner, table.GetFirstMatchingRowGroupByCaption("inner"));
            Assert.Equal(new[] { "1", "2" }, table.GetColumnValues("c"));

            table.Remove(r1.Id);
            table.Remove(r2.Id);
            Assert.Empty(table);
        }

        [Fact]
        public void Target_EqualityIsSymmetric()
        {
            var rowId = Guid.NewGuid();
            var field = new Target("c1");
            var cell = new Target("t", rowId, "c1");
            var table = new Target { TableId = "t" };
            var comparer = TargetEqualityComparer.Instance;

            Assert.False(comparer.Equals(field, cell));
            Assert.False(comparer.Equals(cell, field));
            Assert.False(comparer.Equals(table, cell));
            Assert.True(comparer.Equals(cell, new Target("t", rowId, "c1")));
            Assert.True(comparer.Equals(cell, Target.Convert(Target.Convert(cell))));
        }

        [Fact]
        public void FoldersHierarchy_PathsCreatedAndLookedUp()
        {
            var hierarchy = new FoldersHierarchy();

            var created = hierarchy.GetFolderFromPath("./Sites/North");
            var north = created.Peek();
            north.Results.Add(new FoldersHierarchy.Result { Id = Guid.NewGuid(), Name = "weekly" });

            Assert.Equal(3, created.Count);
            Assert.Same(north, hierarchy.GetFolderFromPath("Sites\\North").Peek());
            Assert.Same(north, hierarchy.GetFolderOfResult(north.Results[0].Id));
            Assert.Equal(Path.Combine("Sites", "North"), north.Path);
            Assert.Same(north, hierarchy.GetFolder(north.Id, false));

            hierarchy.RootFolder.SubFolders[0].Deleted = true;
            Assert.Null(hierarchy.GetFolder(north.Id, false));
            Assert.NotNull(hierarchy.GetResult(north.Results[0].Id, out var hasDeletedParent));
            Assert.True(hasDeletedParent);
            Assert.False(hierarchy.HasElements());
        }

        [Fact]
        public void DeviceLicense_DevicesOverLimitRemoved()
        {
            var license = new DeviceLicense { MaximumLicensesNumber = 2 };
            foreach (var device in new[] { "a", "b", "c", "d" })
            {
                license.Devices.Add(device);
            }
            license.DevicesChanges["a"] = new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);
            license.DevicesChanges["b"] = new DateTimeOffset(2025, 1, 3, 0, 0, 0, TimeSpan.Zero);
            license.DevicesChanges["c"] = new DateTimeOffset(2025, 1, 2, 0, 0, 0, TimeSpan.Zero);

            license.RemoveLicensesOverLimit();

            Assert.Equal(new[] { "a", "c", "d" }, license.Devices);
        }

        [Theory]
        [InlineData("2.100", "1.200", 1)]
        [InlineData("1.200", "1.35", 1)]
        [InlineData("1.2", "1.2", 0)]
        [InlineData("0.999", "1.000", -1)]
        public void DeviceProperties_CompareVersion(string first, string second, int expected)
        {
            Assert.Equal(expected, Math.Sign(DeviceProperties.CompareVersion(first, second)));
        }

        [Fact]
        public void DeviceProperties_CompareModelVersionAndFormats()
        {
            Assert.True(DeviceProperties.CompareModelVersion("iPad13,1", "iPad8,1") > 0);
            Assert.True(DeviceProperties.CompareModelVersion("iPad8,11", "iPad8,2") > 0);
            Assert.Equal(1, DeviceProperties.CompareModelVersion("x86_64", "iPad99,1"));
            Assert.Throws<ArgumentException>(() => DeviceProperties.CompareVersion("2", "1.1"));
            Assert.Throws<ArgumentException>(() => DeviceProperties.CompareModelVersion("iPhone1,1", "iPad8,1"));
        }

        [Fact]
        public void Criterias_RangesFromDatesAndSuggestions()
        {
            var criterias = new Criterias
            {
                RangeDate = new Range(new DateTime(2025, 1, 1), new DateTime(2025, 1, 31)),
                DateSuggests = new[]
                {
                    new DateSuggest { Type = DateSuggestType.Day, Add = -1 },
                    new DateSuggest { Type = DateSuggestType.Week, Add = 0 },
                    new DateSuggest { Type = DateSuggestType.Month, Exact = "3" },
                    new DateSuggest { Type = DateSuggestType.MonthYear, Exact = "2024-02" },
                    new DateSuggest { Type = DateSuggestType.Year, Exact = "2023" },
                }
            };

            var ranges = criterias.GetRanges(new DateTime(2025, 6, 5, 14, 0, 0), 2024).Select(r => (r.StartDate, r.EndDate)).ToArray();

            Assert.Equal(new (DateTime?, DateTime?)[]
            {
                (new DateTime(2025, 1, 1), new DateTime(2025, 2, 1)),
                (new DateTime(2025, 6, 4), new DateTime(2025, 6, 5)),
                (new DateTime(2025, 6, 1), new DateTime(2025, 6, 8)),
                (new DateTime(2024, 3, 1), new DateTime(2024, 4, 1)),
                (new DateTime(2025, 3, 1), new DateTime(2025, 4, 1)),
                (new DateTime(2024, 2, 1), new DateTime(2024, 3, 1)),
                (new DateTime(2023, 1, 1), new DateTime(2024, 1, 1)),
            }, ranges);
            Assert.Equal(3, criterias.GetRanges().Count());
        }

        [Fact]
        public void SharedCriterias_ExpireAfterDateOrDefaultPeriod()
        {
            Assert.True(new SharedCriterias { SharedDate = DateTimeOffset.Now.AddDays(-22) }.IsExpired);
            Assert.False(new SharedCriterias { SharedDate = DateTimeOffset.Now.AddDays(-20) }.IsExpired);
            Assert.False(new SharedCriterias { SharedDate = DateTimeOffset.Now.AddDays(-30), ExpiryDate = DateTimeOffset.Now.AddDays(1) }.IsExpired);
            Assert.True(new SharedCriterias { SharedDate = DateTimeOffset.Now, ExpiryDate = DateTimeOffset.Now.AddMinutes(-1) }.IsExpired);

            var duplicated = new Criterias { Names = new[] { "a", "a" }, Tags = new[] { "t", "t", "u" } };
            duplicated.RemoveDuplicate();
            Assert.Equal(new[] { "a" }, duplicated.Names);
            Assert.Equal(new[] { "t", "u" }, duplicated.Tags);
        }

        [Fact]
        public void Lexicon_ComparesLexiconsWithoutTranslation()
        {
            var first = new Lexicon();
            first.SetSupportedLanguages(new[] { "en" });
            var second = new Lexicon();
            second.SetSupportedLanguages(new[] { "Défaut", "fr", "xx" });

            Assert.Null(first.SupportedLanguages);
            Assert.Equal(new[] { "default", "fr" }, second.SupportedLanguages);
            Assert.True(LexiconEqualityComparer.Instance.Equals(first, new Lexicon()));
            Assert.False(LexiconEqualityComparer.Instance.Equals(first, second));
            Assert.Equal(LexiconEqualityComparer.Instance.GetHashCode(first), LexiconEqualityComparer.Instance.GetHashCode(new Lexicon()));
        }

        [Fact]
        public void SsoProfiles_AdditionalDiscoveryBaseAddresses()
        {
            var okta = SsoProviderProfile.For(SsoProvider.Okta);

            Assert.Equal(new[] { "https://example.okta.com/oauth2" }, okta.AdditionalDiscoveryBaseAddresses("https://example.okta.com/oauth2/default"));
            Assert.Empty(okta.AdditionalDiscoveryBaseAddresses("not a url"));
        }
    }
}
