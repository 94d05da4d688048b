/*
 * Shows the AI results for a form row as a header strip above an expandable list. The header holds
 * an ask button that raises AskTapped, a toggle icon with a status badge for all discussions
 * together, and a warning text. Below it, a scrollable panel lists one AiDiscussionViewerElement
 * per discussion. Assigning AiDiscussions rebuilds that list and the badge and stops the ask
 * button's activity indicator. ShowHideResponse opens or closes the panel together with the
 * warning. Both CanUseImageValidation and a refresh set the first column's width, so whichever
 * runs last decides whether the ask button takes space.
 */
using Obberio.Models;
using Peak.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIUtilities.Ai
{
	public partial class AiDiscussionsViewer : Grid
	{
		/// <summary>
		/// Sizes for the toggle's comment icon, the info letter drawn over it, and the status
		/// badge.
		/// </summary>
		public class Constants
		{
			public const float IconSize = 36;
			public const float AiDiscussionLetterIIconSize = 18;
			public const float AiDiscussionStatusIconSize = 18;
		}

		#region public objects
		public event Action? AskTapped;

		private Func<bool>? _canUseImageValidation;
		public Func<bool>? CanUseImageValidation
		{
			get => _canUseImageValidation;
			set
			{
				_canUseImageValidation = value;
				// When image validation is unavailable, the ask button is hidden and its column is
				// cut to zero width. When it is allowed, the button comes back only if discussions
				// are already loaded; otherwise visibility and width stay as they were.
				if (!_canUseImageValidation.Execute())
				{
					AskAiButton.Visibility = Visibility.Collapsed;
					FirstColumn.Width = new GridLength(0, GridUnitType.Pixel);
				}
				else if (AiDiscussions != null && AiDiscussions.Any())
				{
					AskAiButton.Visibility = Visibility.Visible;
					FirstColumn.Width = new GridLength(100, GridUnitType.Pixel);
				}
			}
		}

		private IReadOnlyCollection<AiDiscussion>? _aiDiscussions = null;

		public IReadOnlyCollection<AiDiscussion>? AiDiscussions
		{
			get => _aiDiscussions;
			set
			{
				_aiDiscussions = value;
				RefreshContent();
			}
		}
		#endregion

		#region private objects
		private ColumnDefinition FirstColumn { get; } = null!;
		private BasicButton AskAiButton { get; } = null!;
		private Grid ToggleAiResponseButton { get; } = null!;
		private Border AiResponseStatusIcon { get; } = null!;
		private Border WarningLabel { get; } = null!;
		private Border AiResponseContainer { get; } = null!;
		private StackPanel AiResponseContent { get; } = null!;
		#endregion
	}

	public partial class AiDiscussionsViewer : Grid
	{
		public AiDiscussionsViewer()
		{
			// Row 0 is the 80-pixel header strip; row 1 takes the remaining height for the
			// response panel.
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Pixel) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// This is kept as a field so the ask button's column can later be set to 0 or 100
			// pixels.
			FirstColumn = new ColumnDefinition { Width = new GridLength(100, GridUnitType.Pixel) };
			ColumnDefinitions.Add(FirstColumn);

			// The remaining columns give 100 pixels to the toggle, 800 to the warning text, and a
			// star column that fills the rest.
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Pixel) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(800, GridUnitType.Pixel) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			AskAiButton = new BasicButton
			{
				BackgroundColor = Colors.Transparent,
				IconSize = 36,
				Margin = new Thickness(0, 16, 0, 0),
				IconImage = new Image
				{
					Width = 36,
					Height = 36,
					Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/Stars.png".ToResourceUri()))
				}
			};
			AskAiButton.Tapped += _ => AskTapped.Execute();

			ToggleAiResponseButton = new Grid
			{
				Margin = new Thickness(0, 10, 0, 0),
				Width = 65,
				Height = 65,
				Cursor = System.Windows.Input.Cursors.Hand
			};

			ToggleAiResponseButton.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			ToggleAiResponseButton.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36, GridUnitType.Pixel) });
			ToggleAiResponseButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			ToggleAiResponseButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36, GridUnitType.Pixel) });
			// The whole grid is the tap target. Its 36-pixel last row and column give the status
			// badge a bottom-right cell over the icons.
			ToggleAiResponseButton.BindTapEvent(ShowHideResponse);

			AiResponseStatusIcon = new Border();
			Border toggleAiResponseButtonBackground = new Border();
			Border toggleAiResponseButtonLetterI = new Border();
			toggleAiResponseButtonBackground.SetIcon(Fa.Solid.Comment, Constants.IconSize, Colors.White);
			toggleAiResponseButtonLetterI.SetIcon(Fa.Solid.Info, Constants.AiDiscussionLetterIIconSize, Colors.Blue);
			ToggleAiResponseButton.AddChild(toggleAiResponseButtonBackground, 0, 0, 2, 2, 1);
			ToggleAiResponseButton.AddChild(toggleAiResponseButtonLetterI, 0, 0, 2, 2, 2);
			ToggleAiResponseButton.AddChild(AiResponseStatusIcon, 1, 1, 3);

			WarningLabel = new Border
			{
				Child = new TextBlock
				{
					Text = Properties.Resources.AiDiscussionImportantInfo,
					TextWrapping = TextWrapping.Wrap,
					Foreground = new SolidColorBrush(Colors.Red),
					FontSize = 18,
					TextAlignment = TextAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center
				},
				Background = new SolidColorBrush(Colors.Black) { Opacity = 0.8 },
				Visibility = Visibility.Hidden
			};

			AiResponseContent = new StackPanel
			{
				Orientation = Orientation.Vertical
			};

			DraggableScrollViewer aiResponseContentScrollViewer = new DraggableScrollViewer
			{
				Content = AiResponseContent,
			};

			AiResponseContainer = new Border
			{
				Padding = new Thickness(10),
				Background = new SolidColorBrush(Colors.Black) { Opacity = 0.8 },
				Child = aiResponseContentScrollViewer,
				Visibility = Visibility.Collapsed
			};

			this.AddChild(AskAiButton.Element, 0, 0);
			this.AddChild(WarningLabel, 0, 2);
			this.AddChild(ToggleAiResponseButton, 0, 1);
			// The response panel spans all four columns of the lower row, so it does not narrow
			// when the first column shrinks.
			this.AddChild(AiResponseContainer, 1, 0, 1, 4);
		}
	}

	public partial class AiDiscussionsViewer
	{
		private void RefreshContent()
		{
			// Every assignment, including null, clears the old elements and stops any pending
			// activity indicator before the new content is built.
			AiResponseContent.Children.Clear();
			HideActivity();

			// With nothing to show, the panel, toggle and warning collapse, but the ask column is
			// restored to 100 pixels.
			if (AiDiscussions == null || AiDiscussions.Any() == false)
			{
				AiResponseContainer.Visibility = Visibility.Collapsed;
				ToggleAiResponseButton.Visibility = Visibility.Collapsed;
				WarningLabel.Visibility = Visibility.Collapsed;
				FirstColumn.Width = new GridLength(100, GridUnitType.Pixel);
				return;
			}

			ToggleAiResponseButton.Visibility = Visibility.Visible;

			// The ask column stays open only when some discussion has an error. When all
			// discussions are error-free, it collapses to zero width.
			if (AiDiscussions.Any(answer => answer.HasError))
			{
				FirstColumn.Width = new GridLength(100, GridUnitType.Pixel);
			}
			else
			{
				FirstColumn.Width = new GridLength(0, GridUnitType.Pixel);
			}

			foreach (var aiDiscussion in AiDiscussions)
			{
				AiDiscussionViewerElement element = new AiDiscussionViewerElement
				{
					AiDiscussion = aiDiscussion,
					Margin = new Thickness(0, 0, 0, 68),
				};

				AiResponseContent.Children.Add(element);
			}

			// The badge sums up all discussions. Any error gives Error; otherwise any flagged
			// prompt gives Flagged; otherwise the result is Valid only if every response is valid.
			// For example, three discussions with no error or flag and one invalid response give
			// Invalid.
			var state = AiValidationVisual.StateOf(
				AiDiscussions.Any(p => p.HasError),
				AiDiscussions.Any(p => p.IsPromptFlagged),
				AiDiscussions.All(p => p.IsResponseValid));
			AiResponseStatusIcon.SetIcon(
				AiValidationVisual.IconFor(state),
				Constants.AiDiscussionStatusIconSize,
				AiValidationVisual.ColorFor(state)
			);
		}

		public void ShowHideResponse()
		{
			// Opening needs at least one discussion, so a tap with an empty list does nothing;
			// closing works in every case.
			if (AiResponseContainer.Visibility == Visibility.Visible)
			{
				HideResponse();
				return;
			}
			else
			{
				if (AiDiscussions != null && AiDiscussions.Any())
				{
					ShowResponse();
				}
			}
		}

		public void ShowResponse()
		{
			AiResponseContainer.Visibility = Visibility.Visible;
			ShowWarning();
		}

		public void ShowWarning()
		{
			AskAiButton.HideActivity();
			WarningLabel.Visibility = Visibility.Visible;
		}

		public void HideResponse()
		{
			AiResponseContainer.Visibility = Visibility.Collapsed;
			WarningLabel.Visibility = Visibility.Collapsed;
		}

		public void ShowActivity() => AskAiButton.ShowActivity();
		public void HideActivity() => AskAiButton.HideActivity();
	}
}
