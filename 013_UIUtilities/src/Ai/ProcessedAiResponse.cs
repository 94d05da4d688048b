/*
 * Holds the result of processing one prompt. HasError depends only on whether Error holds text.
 */
using Peak.Tools;

namespace UIUtilities.Ai
{
	public class ProcessedAiResponse
	{
		public string? ProcessedPrompt { get; set; } = null;
		public string? Error { get; set; } = null;
		public List<string> CaptionsOfTargetsWithoutData { get; set; } = new List<string>();
		public List<byte[]> ExtractedImages { get; set; } = new List<byte[]>();
		public bool HasError => Error.IsNullOrEmpty().Not();
	}
}
