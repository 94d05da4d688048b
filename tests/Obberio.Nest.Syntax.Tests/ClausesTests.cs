using Obberio.Models.Conditions;
using Obberio.Nest;

namespace Obberio.Nest.Syntax.Tests
{
    public class ClausesTests
    {
        private static string[] Words(string phrase) => phrase.Split(' ');

        [Theory]
        [InlineData("set 5 when Room temp is > 3")]
        [InlineData("mettre 5 quand Room temp est > 3")]
        [InlineData("hacer 5 cuando Room temp es > 3")]
        [InlineData("definir 5 quando Room temp é > 3")]
        public void SetParse_GivesValueTriggerAndCondition(string phrase)
        {
            var set = Set.Parse(Words(phrase));

            Assert.Equal("5", set.Value.Value);
            Assert.Equal("Room temp", set.Value.SetTriggerTarget);
            var greater = Assert.IsType<Greater>(Conditions.Parse(set.Leftover.ToArray()).Value);
            Assert.Equal(3m, greater.Value);
        }

        [Fact]
        public void SetParse_QuotedValueAndMissingWhen()
        {
            var quoted = Set.Parse(Words("set \"done when ready\" when A is 1"));
            Assert.Equal("done when ready", quoted.Value.Value);
            Assert.Equal("A", quoted.Value.SetTriggerTarget);

            var noWhen = Set.Parse(Words("set 5"));
            Assert.Null(noWhen.Value.SetTriggerTarget);
            Assert.Equal("5", noWhen.Value.Value);

            Assert.Null(Set.Parse(Words("copy 5 when A is 1")));
        }

        [Theory]
        [InlineData("hide when Status is closed", true)]
        [InlineData("cacher quand Status est closed", true)]
        [InlineData("ocultar cuando Status es closed", true)]
        [InlineData("afficher quand Status est closed", false)]
        [InlineData("mostrar cuando Status es closed", false)]
        [InlineData("exibir quando Status é closed", false)]
        public void HiddenParse_HideOrUnhide(string phrase, bool hide)
        {
            var hidden = Hidden.Parse(Words(phrase));

            Assert.Equal(hide, hidden.Value.Hide);
            Assert.Equal(!hide, hidden.Value.Unhide);
            Assert.Equal("Status", hidden.Value.Target);
            Assert.Equal(new[] { "closed" }, hidden.Leftover);
        }

        [Theory]
        [InlineData("copy Source field when Flag is checked")]
        [InlineData("copier Source field quand Flag est checked")]
        [InlineData("copiar Source field cuando Flag es checked")]
        public void CopyParse_GivesCopiedAndTrigger(string phrase)
        {
            var copy = Copy.Parse(Words(phrase));

            Assert.Equal("Source field", copy.Value.CopiedTarget);
            Assert.Equal("Flag", copy.Value.CopyTriggerTarget);
            Assert.Equal(new[] { "checked" }, copy.Leftover);
        }

        [Fact]
        public void TargetParse_SpanishNegationKeepsNoInCondition()
        {
            var target = Target.Parse(Words("Estado no está cerrado"));

            Assert.Equal("Estado", target.Value.Caption);
            Assert.Equal(Words("no está cerrado"), target.Leftover);
            var notEquals = Assert.IsType<NotEquals>(Conditions.Parse(target.Leftover.ToArray()).Value);
            Assert.Equal(new[] { "cerrado" }, notEquals.Values);
        }

        [Fact]
        public void TargetParse_QuotedCaptionAndNoTarget()
        {
            var quoted = Target.Parse(Words("\"Is it done\" is yes"));
            Assert.Equal("Is it done", quoted.Value.Caption);
            Assert.Equal(new[] { "yes" }, quoted.Leftover);

            var empty = Target.Parse(Words("is yes"));
            Assert.Null(empty.Value);
        }
    }
}
