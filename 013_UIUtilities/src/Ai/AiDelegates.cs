/*
 * Defines the callback shapes for asking the AI about images and prompts, and for turning each
 * prompt into a processed response.
 */
using Obberio.Models;

namespace UIUtilities.Ai
{
	public delegate Task<AiDiscussion[]> AskAiDelegate(Func<(IEnumerable<byte[]> images, string question)> getImagesData, IEnumerable<PromptAndDisplayQuestion> prompts, ProcessAiPromptDelegate process, bool addValidation = false, string? rowId = null);

	public delegate ProcessedAiResponse ProcessAiPromptDelegate(string prompt, string? rowId);
}
