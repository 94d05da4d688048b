using Obberio.AI;
using Obberio.Models;
using PaperlessWeb;
using Peak.Tools;
using UIUtilities.Ai;

namespace Obberio.Tests
{
    [Collection(ConfigurationCollection.Name)]
    public sealed class AiClientTests : IDisposable
    {
        private readonly PaperlessWebServer web = new PaperlessWebServer();

        public AiClientTests()
        {
            PeakConstants.CurrentConfiguration = new LocalConfiguration(web.Uri);
            web.AddUser("jane", "secret", "{}");
            web.AddAiAnswer("How many pumps are on [photo]?", "Three");
            web.AddAiAnswer("Is the valve closed?", "Yes");
        }

        [Fact]
        public async Task PromptsAreAnsweredByTheWebSite()
        {
            var client = NewClient("secret");

            var answers = await client.AskQuestionsToAiAsync(() => (new[] { new byte[] { 1, 2, 3 } }, null),
                new[] { new PromptAndDisplayQuestion("How many pumps are on {Photo}?", "Pumps"), new PromptAndDisplayQuestion("Is the valve closed?", null) },
                (prompt, rowId) => new ProcessedAiResponse { ProcessedPrompt = prompt.Replace("{Photo}", "[photo]") });

            Assert.Equal(new[] { "Three", "Yes" }, answers.Select(a => a.Response));
            Assert.Equal(new[] { "Pumps", "Is the valve closed?" }, answers.Select(a => a.DisplayQuestion));
            Assert.All(answers, a => Assert.False(a.HasError));
        }

        [Theory]
        [InlineData("secret", "What is the serial number?")]
        [InlineData("wrong", "Is the valve closed?")]
        public async Task UnansweredOrRefusedPromptsGiveAnError(string password, string prompt)
        {
            var answers = await NewClient(password).AskQuestionsToAiAsync(() => (null, null),
                new[] { new PromptAndDisplayQuestion(prompt, null) }, (p, rowId) => new ProcessedAiResponse { ProcessedPrompt = p });

            Assert.True(answers.Single().HasError);
            Assert.Equal(Properties.Resources.AIUnableToAnswer, answers.Single().Response);
        }

        [Fact]
        public async Task PromptsWithEmptyTargetsAreNotSent()
        {
            var answers = await NewClient("secret").AskQuestionsToAiAsync(() => (null, null),
                new[] { new PromptAndDisplayQuestion("Is the valve closed?", null) },
                (p, rowId) => new ProcessedAiResponse { ProcessedPrompt = p, CaptionsOfTargetsWithoutData = { "Valve photo" } });

            Assert.True(answers.Single().HasError);
            Assert.Contains("• Valve photo", answers.Single().Response);
        }

        public void Dispose()
        {
            web.Dispose();
        }

        private static AiClient NewClient(string password)
        {
            var client = AiClient.Instance;
            client.CanUseAi = () => true;
            client.Credentials = new StaticCredentials("jane", password);
            client.CompanyId = "company1";
            return client;
        }
    }
}
