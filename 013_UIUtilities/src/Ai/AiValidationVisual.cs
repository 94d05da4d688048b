using Peak.Tools;
#if WINDOWS
using System.Windows.Media;
#endif

namespace UIUtilities.Ai
{
	public enum AiValidationState { Error, Flagged, Valid, Invalid }

	/// <summary>
	/// Shared color and icon mapping for AI validation state, so the viewer element and
	/// the summary button stay in agreement.
	/// </summary>
	public static class AiValidationVisual
	{
		public static AiValidationState StateOf(bool hasError, bool isFlagged, bool isValid)
		{
			if (hasError) return AiValidationState.Error;
			if (isFlagged) return AiValidationState.Flagged;
			if (isValid.Not()) return AiValidationState.Invalid;
			return AiValidationState.Valid;
		}

		public static FontAwesomeIcon IconFor(AiValidationState state) => state switch
		{
			AiValidationState.Error => Fa.Solid.Circleexclamation,
			AiValidationState.Flagged => Fa.Solid.Triangleexclamation,
			AiValidationState.Valid => Fa.Solid.Circlecheck,
			_ => Fa.Solid.Circlexmark
		};

#if WINDOWS
		public static Color ColorFor(AiValidationState state) => state switch
		{
			AiValidationState.Error or AiValidationState.Flagged => UIConstants.StateConstants.WarningColor,
			AiValidationState.Valid => UIConstants.StateConstants.ValidColor,
			_ => UIConstants.StateConstants.InvalidColor
		};
#endif
	}
}
