using System;
using System.Collections.Generic;
using System.Globalization;
using UIUtilities;
using UIUtilities.Editors.Models;

namespace UIUtilities.Tests
{
    public class FormattingTests
    {
        private static void InCulture(string name, Action action)
        {
            var previous = CultureInfo.CurrentCulture;
            var previousUi = CultureInfo.CurrentUICulture;
            Peak.Tools.LocalizationSystem.Language = name;
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
                CultureInfo.CurrentUICulture = previousUi;
            }
        }

        [Fact]
        public void ComboDisplayTextJoinsValuesWithAnd()
        {
            Assert.Equal("a, b and c", ComboFormatter.GetStringValue(new ComboModel(new[] { "a", "b", "c" })));
        }

        [Fact]
        public void ComboDisplayTextRules()
        {
            Assert.Equal("N/A", ComboFormatter.GetStringValue(new ComboModel(true)));
            Assert.Null(ComboFormatter.GetStringValue(null));
            Assert.Null(ComboFormatter.GetStringValue(new ComboModel(Array.Empty<string>())));
            Assert.Equal("other, a and b", ComboFormatter.GetStringValue(new ComboModel(new[] { "x" }, "other"), new List<string> { "a", "b" }));
            Assert.Equal("a", ComboFormatter.GetStringValue(new ComboModel(new[] { "a" })));
        }

        [Theory]
        [InlineData(2, 3, 0, true, "2 days 3 hours ")]
        [InlineData(1, 0, 1, true, "1 day 1 minute ")]
        [InlineData(0, 0, 0, true, "0 minute ")]
        [InlineData(-1, -2, 0, true, "-1 day 2 hours ")]
        [InlineData(0, 5, 0, false, "0 day ")]
        public void DurationText(int days, int hours, int minutes, bool withTime, string expected)
        {
            var span = new TimeSpan(days, hours, minutes, 0);
            Assert.Equal(expected, DateFormatter.GetTimeSpanDisplayedValue(span, withTime));
        }

        [Fact]
        public void JulianDateText()
        {
            var date = new DateTimeOffset(2024, 2, 5, 0, 0, 0, TimeSpan.Zero);
            Assert.Equal("24036", DateFormatter.GetFormattedJulianDateValue(date, true));
            Assert.Equal("036", DateFormatter.GetFormattedJulianDateValue(date, false));
        }

        [Fact]
        public void DateTextUsesTodayYesterdayAndLanguageFormats()
        {
            InCulture("en", () =>
            {
                var today = DateTime.Now.Date;
                Assert.Equal("Today", DateHelper.GetDateString(today, "Today", "Yesterday", "On"));
                Assert.Equal("Yesterday", DateHelper.GetDateString(today.AddDays(-1), "Today", "Yesterday", "On"));

                var old = new DateTime(2001, 3, 2);
                Assert.Equal("On March 2nd, 2001", DateHelper.GetDateString(old, "Today", "Yesterday", "On"));
                Assert.Equal("between the March 1st, 2001 and the April 3rd, 2001",
                    DateHelper.GetDateString(new DateTime(2001, 3, 1), new DateTime(2001, 4, 3), null, null, "On"));
            });

            InCulture("fr", () =>
            {
                Assert.Equal("Le 02-03-2001", DateHelper.GetDateString(new DateTime(2001, 3, 2), "Aujourd'hui", "Hier", "Le"));
                Assert.Equal("between the 01-03-2001 and the 03-04-2001",
                    DateHelper.GetDateString(new DateTime(2001, 3, 1), new DateTime(2001, 4, 3), null, null, "Le"));
            });
        }

        [Fact]
        public void LastUpdatedTextCountsAndReportsChanges()
        {
            Assert.True(DateHelper.GetLastUpdatedText(DateTime.Now.AddMinutes(-5), null, out var text, true));
            Assert.Equal("5 minutes ago", text);

            Assert.False(DateHelper.GetLastUpdatedText(DateTime.Now.AddMinutes(-5), text, out var unchanged, true));
            Assert.Null(unchanged);

            DateHelper.GetLastUpdatedText(DateTime.Now, null, out var justNow, true);
            Assert.Equal("just now", justNow);
            DateHelper.GetLastUpdatedText(DateTime.Now.AddDays(-3).AddHours(-1), null, out var days, true);
            Assert.Equal("3 days ago", days);
        }
    }
}
