using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using UIUtilities.Editors.Models;

namespace UIUtilities.Tests
{
    public class ValueModelTests
    {
        [Fact]
        public void ComboModelsWithSameValuesInAnyOrderAreEqualAndHashAlike()
        {
            var first = new ComboModel(new List<string> { "a", "b" });
            var second = new ComboModel(new[] { "b", "a" });

            Assert.Equal(first, second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
            Assert.Single(new HashSet<ComboModel> { first, second });
        }

        [Fact]
        public void ComboModelEqualityRules()
        {
            Assert.NotEqual(new ComboModel(new[] { "a" }), new ComboModel(new[] { "a" }, "custom"));
            Assert.NotEqual(new ComboModel(true), new ComboModel(Array.Empty<string>()));
            Assert.NotEqual(new ComboModel(new[] { "a", "a" }), new ComboModel(new[] { "a", "b" }));
            Assert.Equal(new ComboModel(true), new ComboModel(true));
        }

        [Fact]
        public void NotApplicableDatesAndDurationsCompareAndRefuseCasts()
        {
            var date = new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.Zero);
            Assert.Equal(new DateTimeNA(date), (DateTimeNA)date);
            Assert.NotEqual(new DateTimeNA(true), new DateTimeNA(date));
            Assert.Throws<InvalidCastException>(() => (DateTimeOffset)new DateTimeNA(true));

            Assert.Equal(new TimeSpanNA(TimeSpan.FromHours(2)), (TimeSpanNA)TimeSpan.FromHours(2));
            Assert.NotEqual(new TimeSpanNA(true), new TimeSpanNA(TimeSpan.Zero));
            Assert.Throws<InvalidCastException>(() => (TimeSpan)new TimeSpanNA(true));
        }

        [Fact]
        public void ListComboModelRoundTripsThroughJson()
        {
            var model = new ListComboModel { ListId = "list", Key = "k1", Display = "First" };
            var json = JsonConvert.SerializeObject(model);

            Assert.Equal("{\"ListId\":\"list\",\"Key\":\"k1\",\"Display\":\"First\"}", json);
            Assert.Equal(model, JsonConvert.DeserializeObject<ListComboModel>(json));
        }

        [Fact]
        public void SignatureModelRoundTripsThroughJsonAndComparesStrokes()
        {
            var model = new SignatureModel
            {
                UserLinkId = "user",
                Color = new SerializableColor { Red = 10, Green = 20, Blue = 30, Alpha = 255 },
                Size = new SizeF(200, 100),
                Lines = new List<List<PointF>> { new() { new PointF(1, 2), new PointF(3.5f, 4) }, new() { new PointF(5, 6) } }
            };

            var copy = JsonConvert.DeserializeObject<SignatureModel>(JsonConvert.SerializeObject(model));

            Assert.Equal(model, copy);
            Assert.Equal(model.GetHashCode(), copy.GetHashCode());
            Assert.Equal(new SizeF(200, 100), copy.Size);

            copy.Lines[1][0] = new PointF(5, 7);
            Assert.NotEqual(model, copy);
            copy.Lines[1][0] = new PointF(5, 6);
            copy.Color.Blue = 31;
            Assert.NotEqual(model, copy);
        }
    }
}
