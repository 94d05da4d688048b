using Obberio.Models.Conditions;
using Obberio.Nest;
using EqualsCondition = Obberio.Models.Conditions.Equals;

namespace Obberio.Nest.Syntax.Tests
{
    public class ConditionsTests
    {
        private static string[] Words(string phrase) => phrase.Split(' ');

        [Fact]
        public void Parse_GreaterThan_GivesConditionAndLeftover()
        {
            var result = Conditions.Parse(Words("> 5 set 3 when B is 2"));

            var greater = Assert.IsType<Greater>(result.Value);
            Assert.Equal(5m, greater.Value);
            Assert.False(greater.OrEqual);
            Assert.Equal(Words("set 3 when B is 2"), result.Leftover);
        }

        [Theory]
        [InlineData("greater than or equal to 5 x")]
        [InlineData("plus grand que ou égal à 5 x")]
        [InlineData("plus grand ou égal à 5 x")]
        [InlineData("plus grand ou égal a 5 x")]
        [InlineData("mayor o igual que 5 x")]
        [InlineData("maior ou igual que 5 x")]
        [InlineData("≥ 5 x")]
        public void Parse_GreaterOrEqual_InEachLanguage(string phrase)
        {
            var result = Conditions.Parse(Words(phrase));

            var greater = Assert.IsType<Greater>(result.Value);
            Assert.Equal(5m, greater.Value);
            Assert.True(greater.OrEqual);
            Assert.Equal(new[] { "x" }, result.Leftover);
        }

        [Theory]
        [InlineData("lesser than 3", false)]
        [InlineData("plus petit que 3", false)]
        [InlineData("menor que 3", false)]
        [InlineData("menor ou igual que 3", true)]
        [InlineData("<= 3", true)]
        public void Parse_Lesser_InEachLanguage(string phrase, bool orEqual)
        {
            var lesser = Assert.IsType<Lesser>(Conditions.Parse(Words(phrase)).Value);

            Assert.Equal(3m, lesser.Value);
            Assert.Equal(orEqual, lesser.OrEqual);
        }

        [Theory]
        [InlineData("Between 1 And 5")]
        [InlineData("entre 1 et 5")]
        [InlineData("entre 1 y 5")]
        [InlineData("entre 1 e 5")]
        public void Parse_Between_InEachLanguage(string phrase)
        {
            var between = Assert.IsType<Between>(Conditions.Parse(Words(phrase)).Value);

            Assert.Equal(1m, between.Min);
            Assert.Equal(5m, between.Max);
        }

        [Fact]
        public void Parse_Between_StopsAtNextClauseAndReadsFieldsAndDurations()
        {
            var result = Conditions.Parse(Words("between Min field and 01:30:00 hide when X is 1"));

            var between = Assert.IsType<Between>(result.Value);
            Assert.Equal("Min field", between.MinFrom);
            Assert.Equal(5400m, between.Max);
            Assert.Equal(Words("hide when X is 1"), result.Leftover);
        }

        [Fact]
        public void Parse_ComparisonWithoutNumber_ReadsOtherField()
        {
            var greater = Assert.IsType<Greater>(Conditions.Parse(Words("> Other field")).Value);

            Assert.Null(greater.Value);
            Assert.Equal("Other field", greater.ValueFrom);
        }

        [Theory]
        [InlineData("N/A")]
        [InlineData("non applicable")]
        [InlineData("no aplicable")]
        [InlineData("não aplicável")]
        public void Parse_NotApplicable_GivesEqualsOnNaValues(string phrase)
        {
            var equals = Assert.IsType<EqualsCondition>(Conditions.Parse(Words(phrase)).Value);

            Assert.Equal(new[] { "NA", "N/A", "NaN" }, equals.Values);
        }

        [Theory]
        [InlineData("not > 5", typeof(Lesser))]
        [InlineData("pas < 5", typeof(Greater))]
        [InlineData("no está 5", typeof(NotEquals))]
        [InlineData("não es between 1 and 5", typeof(NotBetween))]
        public void Parse_Negation_InvertsCondition(string phrase, Type expected)
        {
            Assert.IsType(expected, Conditions.Parse(Words(phrase)).Value);
        }

        [Theory]
        [InlineData("modified")]
        [InlineData("modifié")]
        [InlineData("modificado")]
        public void Parse_Modified(string phrase)
        {
            Assert.IsType<Conditions.Modified>(Conditions.Parse(Words(phrase)).Value);
        }

        [Fact]
        public void Parse_PlainValue_StopsAtNextClause()
        {
            var result = Conditions.Parse(Words("\"is red\" value set 1 when B is 2"));

            var equals = Assert.IsType<EqualsCondition>(result.Value);
            Assert.Equal(new[] { "\"is red\" value" }, equals.Values);
            Assert.Equal(Words("set 1 when B is 2"), result.Leftover);
        }
    }
}
