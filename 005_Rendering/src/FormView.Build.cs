using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obberio.Models;
using Obberio.Rendering.ModelLinkers;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Editors;
using UIUtilities.TagComponents;

namespace Obberio.Rendering;

public partial class FormView
{
	#region - Form Building -

	private void BuildForm(
		User user,
		IEqualizedListProvider equalizedListProvider,
		Func<string, IEnumerable<string>> searchTerms,
		IAttachmentManager attachmentManager,
		IAutoincrementManager autoincrementManager,
		ILinkerFactory linkerFactory,
		bool canAddLink,
		bool canSeeLinkedDocument,
		bool validateRequirementOnOpen,
		bool canEditTag)
	{
		var sheet = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical, Background = Brushes.White };

		TopBar = BuildTopBar();
		sheet.Children.Add(TopBar);
		sheet.Children.Add(BuildHeader());
		sheet.Children.Add(BuildTags(searchTerms, canEditTag));

		var contentWidth = (float)Math.Max(UIConstants.GetFormViewWidth() - 2 * Constants.HorizontalMargin, 0);
		Renderer = new Renderer(FormModel, contentWidth, user, equalizedListProvider, attachmentManager, autoincrementManager, linkerFactory, canAddLink, canSeeLinkedDocument, ReadOnly);
		Renderer.HasDraftChangesInTable = HasDraftChanges;
		BindRendererEvents();
		sheet.Children.Add(Renderer.Render(validateRequirementOnOpen));

		sheet.Children.Add(BuildFooters());

		ScrollViewerContent = new Grid { Margin = new Thickness(10) };
		ScrollViewerContent.AddChild(sheet);
		Content = ScrollViewerContent;

		ScrollChanged += Renderer.RootView.HandleScrolled;
		SaveOtherAxisOffset += Renderer.RootView.HandleSaveOtherAxisOffset;
		OtherAxisScrolled += Renderer.RootView.HandleOtherAxisScrolled;
		ReleasedMouseCapture += Renderer.RootView.HandleReleaseMouseCapture;
		SizeChanged += AddVerticalScrollMargin;
		SizeChanged += ModifyFooterWidth;
	}

	private DockPanel BuildTopBar()
	{
		var topBar = new DockPanel
		{
			Height = Constants.TopBarHeight,
			LastChildFill = false,
			Background = new SolidColorBrush(FormModel.IsInNoProduction ? Constants.NoProductionColor : UIConstants.TopBarColor)
		};

		if (FormModel.IsInNoProduction)
		{
			var noProduction = new TextBlock
			{
				Text = Properties.Resources.NoProduction,
				Foreground = Brushes.White,
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(Constants.HorizontalMargin, 0, 0, 0)
			};
			topBar.AddChild(noProduction, Dock.Left);
		}

		return topBar;
	}

	private Grid BuildHeader()
	{
		var header = new Grid { Margin = new Thickness(Constants.HorizontalMargin, Constants.HorizontalMargin / 2d, Constants.HorizontalMargin, 0) };
		header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

		var titles = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
		NameLabel = new TextBlock
		{
			Text = FormModel.Name,
			FontSize = 28,
			FontWeight = FontWeights.SemiBold,
			TextWrapping = TextWrapping.Wrap,
			Foreground = Brushes.Black
		};
		NameLabelAutoWidthHandler = NameLabel.BindAutoMaxWidth(2 * Constants.HorizontalMargin + (Image == null ? 0 : Constants.ImageSize));
		titles.Children.Add(NameLabel);

		FormDateText = new TextBlock
		{
			FontSize = 18,
			Foreground = new SolidColorBrush(UIConstants.EditorValue.TextColor),
			Margin = new Thickness(0, 6, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Left
		};
		FormDateText.BindTapEvent(HandleFormDateClicked);
		UpdateFormDateLabel();
		titles.Children.Add(FormDateText);
		header.AddChild(titles, 0, 0);

		if (Image != null)
		{
			var logo = new Border { Width = Constants.ImageSize, Height = Constants.ImageSize, Background = Image, VerticalAlignment = VerticalAlignment.Top };
			header.AddChild(logo, 0, 1);
		}

		return header;
	}

	private Panel BuildTags(Func<string, IEnumerable<string>> searchTerms, bool canEditTag)
	{
		var canChangeTags = canEditTag && !ReadOnly;
		TagContainer = new TagContainerController(canChangeTags, canChangeTags, true) { SearchTerms = searchTerms };
		TagContainer.AddTags(FormModel.Tags);
		TagContainer.TagAdding += TagContainerOnTagAdded;
		TagContainer.TagRemoving += TagContainerOnTagRemoved;
		TagContainer.BeginEditing += HandleTagContainerBeginEditing;
		TagContainer.RemoveTagConfirmation += (tag, confirm, cancel) => Alert.ShowBlockingYesNo(Properties.Resources.RemoveTag, Properties.Resources.RemoveTagConfirmation, confirm, cancel);

		TagContainer.Panel.Margin = new Thickness(Constants.HorizontalMargin, Constants.TagTopMargin / 2d, Constants.HorizontalMargin, Constants.TagTopMargin / 2d);
		TagContainerAutoWidthHandler = TagContainer.Panel.BindAutoMaxWidth(2 * Constants.HorizontalMargin);
		return TagContainer.Panel;
	}

	private StackPanel BuildFooters()
	{
		var footers = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical, Margin = new Thickness(0, Constants.PaddingBetweenFooters, 0, Constants.PaddingBetweenFooters) };

		FooterContainer = new Grid { HorizontalAlignment = HorizontalAlignment.Center };
		FooterContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		FooterContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		FooterContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

		LeftFooter = CreateFooter(FormModel.FooterInformations?.LeftText, TextAlignment.Left, new Thickness(0, 0, Constants.PaddingBetweenFooters, 0));
		CenterFooter = CreateFooter(FormModel.FooterInformations?.MiddleText, TextAlignment.Center, new Thickness(0));
		RightFooter = CreateFooter(FormModel.FooterInformations?.RightText, TextAlignment.Right, new Thickness(Constants.PaddingBetweenFooters, 0, 0, 0));
		FooterContainer.AddChild(LeftFooter, 0, 0);
		FooterContainer.AddChild(CenterFooter, 0, 1);
		FooterContainer.AddChild(RightFooter, 0, 2);
		footers.Children.Add(FooterContainer);

		AiWarningFooter = CreateFooter(Properties.Resources.DocumentIncludeInfoByAi, TextAlignment.Center, new Thickness(Constants.HorizontalMargin, Constants.PaddingBetweenFooters, Constants.HorizontalMargin, 0));
		AiWarningFooter.Visibility = FormModel.IncludeAiWarning ? Visibility.Visible : Visibility.Collapsed;
		footers.Children.Add(AiWarningFooter);

		return footers;
	}

	private static TextBlock CreateFooter(string text, TextAlignment alignment, Thickness margin)
	{
		return new TextBlock
		{
			Text = text ?? string.Empty,
			FontSize = 14,
			Foreground = Brushes.Gray,
			TextAlignment = alignment,
			TextWrapping = TextWrapping.Wrap,
			Margin = margin
		};
	}

	private void BindRendererEvents()
	{
		Renderer.AddVerticalScrollOffset += AddVerticalScrollOffset;
		Renderer.LinkerValueChanged += HandleLinkerValueChanged;
		Renderer.LinkerValueChangedCancelled += HandleLinkerValueChangedCancelled;
		Renderer.LinkerValueChangedCrashed += HandleLinkerValueChangedCrashed;
		Renderer.LinkerInvalidImageName += HandleLinkerInvalidImageName;
		Renderer.LimitItemTapped += HandleLimitItemTapped;
		Renderer.RowGroupAdded += HandleRowGroupAdded;
		Renderer.RowGroupRemoved += HandleRowGroupRemoved;
		Renderer.RowAdded += HandleRowAdded;
		Renderer.RowRemoved += HandleRowRemoved;
		Renderer.AskForDeleteRowConfirmation += HandleAskForDeleteRowConfirmation;
		Renderer.TableFilled += HandleTableFilled;
		Renderer.SaveErasedRows += HandleSaveErasedRows;
		Renderer.HandleRendererErrors += HandleRendererError;
		Renderer.RequestPermissionToUnlockSignature += HandleRequestPermissionToUnlockSignature;
		Renderer.RequestPermissionToClearTable += HandleRequestPermissionToClearTable;
		Renderer.UserSignatureChanged += HandleShowUserSignatureChanged;
		Renderer.DynamicShowConfirm += DynamicShowConfirm;
		Renderer.FormModelVersionUpgraded += HandleFormModelVersionUpgraded;
		Renderer.LinkerAiDiscussionsChanged += AiDiscussionsChanged;
		Renderer.HandleVisualElementWasShownOrHidden += OnVisualElementWasShownOrHidden;
		Renderer.HandleVisualElementWasShownOrHidden += HandleVisualElementChanged;
	}

	#endregion
}
