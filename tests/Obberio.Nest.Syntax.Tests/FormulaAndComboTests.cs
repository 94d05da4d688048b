using Obberio.Models.EditorElements;
using Obberio.Nest;

namespace Obberio.Nest.Syntax.Tests
{
    public class FormulaAndComboTests
    {
        private static string[] Words(string phrase) => phrase.Split(' ');

        [Fact]
        public void Formula_TakenAndCaptionsReplacedByIds()
        {
            var result = Arithmetics.Parse(Words("(Unit price * (Qty + 1)) optional"));
            var idMap = new Dictionary<string, string> { ["Unit price"] = "field1", ["Qty"] = "field2", ["price"] = "wrong" };

            var formula = Arithmetics.ReplaceIDs(result.Value, idMap);

            Assert.Equal(new[] { "optional" }, result.Leftover);
            Assert.Equal("( field1 * ( field2 + 1 ) )", string.Join(" ", formula.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        }

        [Theory]
        [InlineData("rounddown2 (a + b) x")]
        [InlineData("arrondisup (a + b) x")]
        public void FormulaParse_RoundFormWithoutParenthesisKeepsReading(string phrase)
        {
            var result = Arithmetics.Parse(Words(phrase));

            Assert.Equal(phrase.Substring(0, phrase.Length - 2), result.Value);
            Assert.Equal(new[] { "x" }, result.Leftover);
        }

        [Fact]
        public void ReplaceIDs_PrefersColumnOfCurrentTable()
        {
            var idMap = new Dictionary<string, string> { ["Table1_Price"] = "t1c1", ["Table2_Price"] = "t2c1" };

            Assert.Contains("t2c1", ArithmeticsReplace(idMap, "Table2"));
            Assert.Contains("t1c1", ArithmeticsReplace(idMap, "Table1"));
        }

        private static string ArithmeticsReplace(Dictionary<string, string> idMap, string table)
            => Arithmetics.ReplaceIDs("(Price * 2)", idMap, table);

        [Fact]
        public void ComboParse_MapsChoicesAndCustomInput()
        {
            var combo = new Combo();
            combo.Choices.Add("k1", "Red");
            combo.Choices.Add("k2", "Light blue");
            combo.Choices.Add("k3", "a + b");

            ComboHelper.Parse("red + \"a + b\" + Light Blue + something else", combo, out var keys, out var customInput);

            Assert.Equal(new[] { "k1", "k3", "k2" }, keys);
            Assert.Equal("something else", customInput);
        }
    }
}
