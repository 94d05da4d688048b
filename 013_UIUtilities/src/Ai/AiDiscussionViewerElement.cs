/*
 * Shows one AI discussion as a vertical stack: the prompt row with an expand chevron, a separator,
 * then the response row beside a validation icon. Assigning AiDiscussion rebuilds the labels
 * through RefreshContent. The prompt starts clipped to 80 pixels; its SizeChanged handler shows
 * the chevron once the label reaches that height, and tapping the prompt row then switches between
 * clipped and full height.
 */
using Obberio.Models;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIUtilities.Ai
{
	public partial class AiDiscussionViewerElement : StackPanel
	{
		/// <summary>
		/// PromptHeightTrigger is both the collapsed prompt's MaxHeight and the height at which the
		/// chevron appears.
		/// </summary>
		public class Constants
		{
			public const double PromptSize = 24;
			public const double ResponseSize = 18;
			public const double PromptHeightTrigger = 80;
		}

		#region public objects
		private AiDiscussion? _aiDiscussion;
		public AiDiscussion? AiDiscussion
		{
			get => _aiDiscussion;
			set
			{
				_aiDiscussion = value;
				// Setting null leaves the previous content on screen, because RefreshContent
				// returns early on null.
				RefreshContent();
			}
		}
		#endregion

		#region private objects
		private Border ChevronLabel { get; } = null!;
		private Label PromptLabel { get; } = null!;
		private Label ResponseLabel { get; } = null!;
		private Border ValidationLabel { get; } = null!;
		#endregion
	}

	public partial class AiDiscussionViewerElement : StackPanel
	{
		public AiDiscussionViewerElement()
		{
			Orientation = Orientation.Vertical;
			HorizontalAlignment = HorizontalAlignment.Stretch;

			PromptLabel = new Label
			{
				Foreground = new SolidColorBrush(Colors.White),
				FontSize = Constants.PromptSize,
				MaxHeight = Constants.PromptHeightTrigger,
			};
			// The handler reads ChevronLabel when the event fires, by which time the constructor
			// has assigned it. A collapsed prompt cannot grow past MaxHeight 80, so reaching 80
			// marks text that is clipped or exactly fills the box. An expanded prompt stays at 80
			// or more, so its chevron stays visible for collapsing.
			PromptLabel.SizeChanged += (s, e) =>
			{
				ChevronLabel.Visibility = e.NewSize.Height >= Constants.PromptHeightTrigger ? Visibility.Visible : Visibility.Collapsed;
			};

			ChevronLabel = new Border
			{
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 7, 7, 0)
			};
			ChevronLabel.SetIcon(Fa.Solid.Chevronright, (float)Constants.PromptSize, Colors.White);
			ValidationLabel = new Border
			{
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 7, 7, 0)
			};

			ResponseLabel = new Label
			{
				Foreground = new SolidColorBrush(Colors.White),
				FontSize = Constants.ResponseSize,
			};

			Grid promptGrid = new Grid();
			promptGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
			promptGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			promptGrid.AddChild(ChevronLabel, 0, 0);
			promptGrid.AddChild(PromptLabel, 0, 1);
			promptGrid.BindTapEvent(OpenClosePromptLabel);

			Children.Add(promptGrid);
			Children.Add(new Separator());

			Grid responseGrid = new Grid();
			responseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
			responseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			responseGrid.AddChild(ValidationLabel, 0, 0);
			responseGrid.AddChild(ResponseLabel, 0, 1);

			Children.Add(responseGrid);
		}
	}

	public partial class AiDiscussionViewerElement
	{
		private void OpenClosePromptLabel()
		{
			if (ChevronLabel.Visibility == Visibility.Visible)
			{
				// The exact comparison with the constant tells the collapsed state apart from the
				// expanded one, where MaxHeight is double.MaxValue.
				if (PromptLabel.MaxHeight == Constants.PromptHeightTrigger)
				{
					PromptLabel.MaxHeight = double.MaxValue;
					ChevronLabel.SetIcon(Fa.Solid.Chevrondown, (float)Constants.PromptSize, Colors.White);
				}
				else
				{
					PromptLabel.MaxHeight = Constants.PromptHeightTrigger;
					ChevronLabel.SetIcon(Fa.Solid.Chevronright, (float)Constants.PromptSize, Colors.White);
				}
			}
		}

		public void RefreshContent()
		{
			if (AiDiscussion == null)
			{
				return;
			}

			PromptLabel.Content = new AccessText
			{
				Text = AiDiscussion.DisplayQuestion ?? AiDiscussion.Prompt,
				TextWrapping = TextWrapping.Wrap
			};

			// This uses the height from the last layout pass; the SizeChanged handler sets the
			// chevron again once the new text has been measured.
			if (PromptLabel.ActualHeight > 72)
			{
				ChevronLabel.Visibility = Visibility.Visible;
			}
			else
			{
				ChevronLabel.Visibility = Visibility.Collapsed;
			}

			if (AiDiscussion.Response == null)
			{
				ResponseLabel.Content = string.Empty;
			}
			else
			{
				//Remove Emojis from Response, if any
				string pattern = $@"({Regex.Escape("✅")}|{Regex.Escape("❌")})\s?";

				// The pattern drops each ✅ or ❌ together with at most one following whitespace
				// character, so "✅ Correct" becomes "Correct".
				ResponseLabel.Content = new AccessText
				{
					Text = Regex.Replace(
						AiDiscussion.Response,
						pattern,
						string.Empty
					),
					TextWrapping = TextWrapping.Wrap
				};
			}

			// An error outranks a flagged prompt, which outranks an invalid response. The icon and
			// the colour come from the same state, so they always agree.
			var state = AiValidationVisual.StateOf(AiDiscussion.HasError, AiDiscussion.IsPromptFlagged, AiDiscussion.IsResponseValid);
			ValidationLabel.SetIcon(
				AiValidationVisual.IconFor(state),
				(float)Constants.ResponseSize,
				AiValidationVisual.ColorFor(state)
			);
		}
	}
}
