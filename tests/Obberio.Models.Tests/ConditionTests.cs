using Obberio.Models;
using Obberio.Models.Conditions;
using EqualsCondition = Obberio.Models.Conditions.Equals;

namespace Obberio.Models.Tests
{
    public class ConditionTests
    {
        private class Values : Validator.IValueGetter
        {
            private readonly Dictionary<string, string> _values;

            public Values(params (string Id, string Value)[] values)
            {
                _values = values.ToDictionary(v => v.Id, v => v.Value);
            }

            public string GetStringValueOf(string id) => id != null && _values.TryGetValue(id, out var value) ? value : null;
        }

        private static bool? Run(ICondition condition, string value, bool isRequirement = false, params (string, string)[] others)
        {
            var values = new Values(others.Append(("f", value)).ToArray());
            return condition.TryExecute(values, "f", isRequirement, out var result) ? result : null;
        }

        [Fact]
        public void Greater_ComparesFieldValue()
        {
            Assert.True(Run(new Greater { Value = 5 }, "6"));
            Assert.False(Run(new Greater { Value = 5 }, "4.5"));
        }

        [Fact]
        public void OrEqualUnset_IsStrictOnlyForRequirements()
        {
            Assert.True(Run(new Greater { Value = 5 }, "5"));
            Assert.False(Run(new Greater { Value = 5 }, "5", isRequirement: true));
            Assert.False(Run(new Lesser { Value = 5, OrEqual = false }, "5"));
            Assert.True(Run(new Lesser { Value = 5 }, "5"));
            Assert.False(Run(new Lesser { Value = 5 }, "5", isRequirement: true));
        }

        [Fact]
        public void Durations_ComparedInSeconds()
        {
            Assert.True(Run(new Lesser { Value = 900, OrEqual = true }, "00:15:00"));
            Assert.False(Run(new Greater { Value = 900, OrEqual = false }, "00:15:00"));
            Assert.True(Run(new Between { Min = 60, Max = 120 }, "00:01:30"));
        }

        [Fact]
        public void NotAnswered_IsUndetermined()
        {
            Assert.Null(Run(new Greater { Value = 1 }, "NaN"));
            Assert.Null(Run(new Lesser { Value = 1 }, "NaN"));
            Assert.Null(Run(new Between { Min = 1, Max = 2 }, "NaN"));
            Assert.Null(Run(new NotBetween { Min = 1, Max = 2 }, "NaN"));
        }

        [Fact]
        public void ValuesFromOtherFields()
        {
            Assert.True(Run(new Greater { ValueFrom = "g" }, "4", false, ("g", "3")));
            Assert.Null(Run(new Greater { ValueFrom = "g" }, "4"));
            Assert.True(Run(new EqualsCondition { ValuesFrom = new[] { "g" } }, "abc", false, ("g", "abc")));
            Assert.True(Run(new Between { MinFrom = "min", MaxFrom = "max" }, "3", false, ("max", "5")));
            Assert.True(Run(new Greater { ExecuteOn = "other", Value = 1 }, "0", false, ("other", "2")));
        }

        [Fact]
        public void PhotoCount_ComparedAsNumberOfImages()
        {
            Assert.True(Run(new Greater { Value = 1.5m, OrEqual = false }, "a.jpg + b.png"));
            Assert.True(Run(new EqualsCondition { Values = new[] { "2" } }, "a.jpg + b.png + c.pdf"));
            Assert.False(Run(new Lesser { Value = 2, OrEqual = false }, "a.jpg + b.png"));
        }

        [Fact]
        public void Equals_UnquotesValues_AndNegationsInvert()
        {
            Assert.True(Run(new EqualsCondition { Values = new[] { "\"is red\"" } }, "is red"));
            Assert.False(Run(new NotEquals { Values = new[] { "x", "y" } }, "y"));
            Assert.True(Run(new NotEquals { Values = new[] { "x" } }, null));
        }

        [Fact]
        public void Between_BoundsInclusive_NotBetweenInverts()
        {
            Assert.True(Run(new Between { Min = 1, Max = 5 }, "5"));
            Assert.False(Run(new Between { Min = 1, Max = 5 }, "6"));
            Assert.True(Run(new NotBetween { Min = 1, Max = 5 }, "6"));
            Assert.Null(Run(new Between { Min = 1, Max = 5 }, "text"));
        }
    }
}
