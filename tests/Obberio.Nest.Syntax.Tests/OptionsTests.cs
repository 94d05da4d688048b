using Obberio.Nest;

namespace Obberio.Nest.Syntax.Tests
{
    public class OptionsTests
    {
        private static string[] Words(string phrase) => phrase.Split(' ');

        [Theory]
        [InlineData("read only optional sticky ignore NA hidden [Zone A]")]
        [InlineData("lecture seule optionnel figé ignorer na cacher [Zone A]")]
        [InlineData("solo lectura opcional congelar ignorar na oculto [Zone A]")]
        [InlineData("readonly opcional fixo ignorena oculta [Zone A]")]
        public void ModifiersParse_AllModifiersAndTags(string rule)
        {
            var result = Modifiers.Parse(rule);

            var modifiers = result.Value;
            Assert.True(modifiers.ReadOnly && modifiers.Optional && modifiers.Sticky && modifiers.IgnoreNA && modifiers.Hidden);
            Assert.Equal(new[] { "Zone A" }, modifiers.Tags);
            Assert.Empty(result.Leftover);
        }

        [Fact]
        public void ModifiersParse_StopsAtHideWhenClause()
        {
            var result = Modifiers.Parse("optional hide when A is 1");

            Assert.True(result.Value.Optional);
            Assert.False(result.Value.Hidden);
            Assert.Equal(Words("hide when A is 1"), result.Leftover);
        }

        [Theory]
        [InlineData("fills grid from vertical set 1")]
        [InlineData("remplit tableau avec vertical set 1")]
        [InlineData("llenar tabla con vertical set 1")]
        [InlineData("preenche tabela de vertical set 1")]
        public void AutofillParse_GivesDimension(string phrase)
        {
            var result = Autofill.Parse(Words(phrase));

            Assert.Equal("vertical", result.Value);
            Assert.Equal(Words("set 1"), result.Leftover);
        }

        [Theory]
        [InlineData("increment by 5")]
        [InlineData("incrément par 5")]
        [InlineData("incremento por 5")]
        [InlineData("incrementado por 5")]
        public void AutoincrementIdUpdateParse_GivesStep(string phrase)
        {
            Assert.Equal("5", AutoincrementIdUpdate.Parse(Words(phrase)).Value);
        }

        [Fact]
        public void ListIdUpdateParse_GivesListAndTarget()
        {
            var result = ListIdUpdate.Parse(Words("updated by Site list with Site name is x"));

            Assert.Equal("Site list", result.Value.ListId);
            Assert.Equal("Site name", result.Value.Target);
            Assert.Equal(new[] { "x" }, result.Leftover);

            var noTarget = ListIdUpdate.Parse(Words("actualizado por Lista"));
            Assert.Equal("Lista", noTarget.Value.ListId);
            Assert.Null(noTarget.Value.Target);
        }

        [Fact]
        public void ListIdUpdateParse_WithNothingAfterWith_GivesListWithoutTarget()
        {
            var result = ListIdUpdate.Parse(Words("updated by Site list with"));

            Assert.Equal("Site list", result.Value.ListId);
            Assert.Null(result.Value.Target);
        }

        [Fact]
        public void ChartParse_ReadsParametersInAnyLanguage()
        {
            var chart = Chart.ParseChart("(x: Date y: Value mínimo: 0 maximum: 10 cible: 5)").Value;

            Assert.Equal("Date", chart.X);
            Assert.Equal("Value", chart.Y);
            Assert.Equal("0", chart.Min);
            Assert.Equal("10", chart.Max);
            Assert.Equal("5", chart.TargetLine);
            Assert.Null(chart.ErroneousParameter);
        }

        [Theory]
        [InlineData("(x: A x: B)", "X")]
        [InlineData("(y: A colour: red)", "UNKNOWN")]
        public void ChartParse_FlagsRepeatedOrUnknownParameter(string raw, string erroneous)
        {
            Assert.Equal(erroneous, Chart.ParseChart(raw).Value.ErroneousParameter);
        }

        [Fact]
        public void MetadataParse_KeepsNestedAndEscapedParentheses()
        {
            var result = Metadata.Parse(Words("metadata(code (a) \\) b) optional"));

            Assert.Equal("code (a) \\) b", result.Value.Data);
            Assert.Equal(new[] { "optional" }, result.Leftover);
        }

        [Fact]
        public void AiPromptParse_ReadsInstructionAndQuestionSections()
        {
            var note = "##instructions##\nSummarize && Translate\n##questions##\nSummary?";

            var result = AiPrompt.Parse(Words("AI Prompt optional"), note, 5);

            var prompts = result.Value.AiPrompts;
            Assert.Equal(2, prompts.Count);
            Assert.Equal(("Summarize", "Summary?"), (prompts[0].Prompt, prompts[0].DisplayQuestion));
            Assert.Equal(("Translate", "Translate"), (prompts[1].Prompt, prompts[1].DisplayQuestion));
            Assert.Equal(new[] { "optional" }, result.Leftover);
        }

        [Fact]
        public void AiPromptParse_TooManyOrNoSection()
        {
            var tooMany = AiPrompt.Parse(new[] { "commandeIA" }, "##commandes##\na && b", 1).Value;
            Assert.True(tooMany.HasTooManyInstructions);
            Assert.Single(tooMany.AiPrompts);

            var noSection = AiPrompt.Parse(new[] { "aiprompt" }, "just a note", 1).Value;
            Assert.False(noSection.StartsWithAnInstructionsDelimiter);
            Assert.False(noSection.HasInstructions);

            Assert.Null(AiPrompt.Parse(new[] { "prompt" }, "##prompt##\na", 1));
        }
    }
}
