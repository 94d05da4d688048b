/*
 * Immutable pair of a prompt and its display question, set only through the constructor, whose
 * parameter names match the properties for deserialization.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class PromptAndDisplayQuestion
    {
        public PromptAndDisplayQuestion(string prompt, string displayQuestion)
        {
            Prompt = prompt;
            DisplayQuestion = displayQuestion;
        }

        [JsonProperty(Order = 1)]
        public string Prompt { get; }

        [JsonProperty(Order = 2)]
        public string DisplayQuestion { get; }
    }
}
