/*
 * Records one exchange with an AI: the prompt, the question shown to the user, the response, and
 * flags for validity, a flagged prompt and errors. Newtonsoft writes the properties in their Order
 * values. InvalidatedTargets is written only when it holds entries, and
 * InvalidatedTargetsWhileAskingAi is never written. ResetResponse clears the outcome fields so
 * another response can be stored.
 */
using Newtonsoft.Json;

namespace Obberio.Models
{
    [method: JsonConstructor]
    public class AiDiscussion()
    {
        [JsonProperty(Order = 1)]
        public string? Prompt { get; set; }

        [JsonProperty(Order = 2)]
        public string? DisplayQuestion { get; set; }

        [JsonProperty(Order = 3)]
        public string? Response { get; set; }

        [JsonProperty(Order = 4)]
        public bool IsResponseValid { get; set; }

        [JsonProperty(Order = 5)]
        public bool IsPromptFlagged { get; set; }

        [JsonProperty(Order = 6)]
        public bool HasError { get; set; }

        [JsonIgnore]
        public bool HasInvalidatedTarget => InvalidatedTargets.Any();

        /// <summary>
        /// This follows Newtonsoft's ShouldSerialize&lt;Property&gt; naming convention, so an empty
        /// list is left out of the JSON. When that JSON is read back, the property keeps its empty
        /// initializer.
        /// </summary>
        public bool ShouldSerializeInvalidatedTargets() => InvalidatedTargets.Any();

        [JsonProperty(Order = 7)]
        public List<string> InvalidatedTargets { get; set; } = [];

        [JsonIgnore]
        public List<string> InvalidatedTargetsWhileAskingAi { get; set; } = [];

        public static class Constants
        {
            public const string GreenCheckmark = "✅";
            public const string RedXMark = "❌";
        }
    }

    public static class AiDiscussionExtensions
    {
        /// <summary>
        /// Does nothing on null. It clears only the response outcome and leaves Prompt,
        /// DisplayQuestion, IsPromptFlagged and InvalidatedTargetsWhileAskingAi as they are.
        /// </summary>
        public static void ResetResponse(this AiDiscussion? discussion)
        {
            if (discussion is null)
            {
                return;
            }

            discussion.IsResponseValid = false;
            discussion.HasError = false;
            discussion.InvalidatedTargets.Clear();
            discussion.Response = null;
        }
    }
}
