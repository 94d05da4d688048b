/*
 * Shows a form model as a vertically oriented scrollable view. The constructors collect services
 * and flags, load an optional logo brush and pass everything to BuildForm. Later members such as
 * Validate, Dispose and the date handlers dereference Renderer, the labels and the tag container
 * without null checks, so those must exist before the members run. The private handler methods
 * mostly re-raise renderer, table and tag notifications through the public events, so a host
 * subscribes to those events. The form date is edited through a picker created on first use, whose
 * changes are written straight into FormModel and raised as FormDateChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Obberio.Models;
using static Obberio.Models.Data;
using Obberio.Models.Document;
using Obberio.Models.VisualElements;
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Editors;
using UIUtilities.Limit;
using UIUtilities.TagComponents;

namespace Obberio.Rendering;

public partial class FormView: DraggableScrollViewer, IDisposable
{
	/// <summary>
	/// Passes no search-terms function and turns off read-only, opening validation and tag editing,
	/// while keeping relative dates on.
	/// </summary>
	public FormView(
		FormModel formModel,
		User user,
		IEqualizedListProvider equalizedListProvider,
		IAttachmentManager attachmentManager,
		IAutoincrementManager autoincrementManager,
		Obberio.Rendering.ModelLinkers.ILinkerFactory linkerFactory,
		bool canAddLink,
		bool canSeeLinkedDocument)
		: this(formModel, user, equalizedListProvider, null, attachmentManager, autoincrementManager, linkerFactory, canAddLink, canSeeLinkedDocument, false, false, false, true)
	{ 
	}

	/// <summary>
	/// Creates a new LinkerFactory, then chains to the main constructor with the given flags.
	/// </summary>
	public FormView(
		FormModel formModel,
		User user,
		IEqualizedListProvider equalizedListProvider,
		Func<string, IEnumerable<string>> searchTerms,
		IAttachmentManager attachmentManager,
		IAutoincrementManager autoincrementManager,
		bool canAddLink,
		bool canSeeLinkedDocument,
		bool readOnly,
		bool validateRequirementOnOpen,
		bool canEditTag,
		bool canShowRelativeDate,
		bool shouldTriggerHiddenChangerActions = false)
		: this(formModel, user, equalizedListProvider, searchTerms, attachmentManager, autoincrementManager, new LinkerFactory(), canAddLink, canSeeLinkedDocument, readOnly, validateRequirementOnOpen, canEditTag, canShowRelativeDate)
	{
	}

	public FormView(
		FormModel formModel,
		User user,
		IEqualizedListProvider equalizedListProvider,
		Func<string, IEnumerable<string>> searchTerms,
		IAttachmentManager attachmentManager,
		IAutoincrementManager autoincrementManager,
		Obberio.Rendering.ModelLinkers.ILinkerFactory linkerFactory,
		bool canAddLink,
		bool canSeeLinkedDocument,
		bool readOnly,
		bool validateRequirementOnOpen,
		bool canEditTag,
		bool canShowRelativeDate)
		: base(System.Windows.Controls.Orientation.Vertical)
	{
		// FormModel, CanShowRelativeDate and ReadOnly are assigned before BuildForm runs, so they
		// are already set when it is called.
		FormModel = formModel;
		CanShowRelativeDate = canShowRelativeDate;

		// LogoFolderPath is static and shared by every instance, so it must be set before
		// construction for a logo to appear.
		if (!string.IsNullOrEmpty(LogoFolderPath) && Directory.Exists(LogoFolderPath))
		{
			// Takes the first file in the folder that passes the image check; non-image files are
			// skipped, and an empty folder leaves Image unset.
			var logoFile = Directory.GetFiles(LogoFolderPath).FirstOrDefault(Peak.Tools.Media.IsImage);
			if (!string.IsNullOrEmpty(logoFile))
			{
				var bitmap = new BitmapImage(new Uri(logoFile));
				var brush = new ImageBrush();

				// Uniform stretch keeps the logo's aspect ratio inside whatever area the brush
				// fills.
				brush.Stretch = Stretch.Uniform;
				brush.ImageSource = bitmap;

				Image = brush;
			}
		}

		ReadOnly = readOnly;
		BuildForm(user, equalizedListProvider, searchTerms, attachmentManager, autoincrementManager, linkerFactory, canAddLink, canSeeLinkedDocument, validateRequirementOnOpen, canEditTag);
	}

	#region - Callbacks -

	/// <summary>
	/// The events below are raised by the forwarding methods in the last region.
	/// </summary>
	public event Action<ILinker> LinkerValueChanged;
	public event Action<ILinker> LinkerValueChangedCancelled; 
	public event Action<ILinker, string, string> LinkerValueChangedCrashed; 
	public event Action<string, string> LinkerInvalidImageName;
	public event Action<ILinker> LinkerEditingEnded;
	public event Action<Target, Action<bool>, LimitAction, string> LimitItemTapped;
	public event Action<string> HandleRendererErrors;
	public event Action<bool, bool, Action<string>, Action, string> RequestPermissionToUnlockSignature; 
	public event Action<Action<string>, Action> RequestPermissionToClearTable; 
	public event Action<Action<string>, Action> AskForDeleteRowConfirmation;
	public event Action<User> UserSignatureChanged;
	public event Action<string, string> RowGroupAdded;
	public event Action<string, string> RowGroupRemoved;
	public event Action<Guid, string, Dictionary<string, string>, bool> RowAdded;
	public event Action<Row, string, RowGroup, string, bool, bool> RowRemoved;
	public event Action<string> TableFilled;
	public event Action<string> SaveErasedRows;
	public event Action<DateTimeOffset> FormDateChanged;
	public event Action<string> FormModelVersionUpgraded;
	public event Action<ILinker> LinkerAiDiscussionsChanged;
	public event Action HandleVisualElementVisibilityChanged;
	public event Action<Target, bool> HandleVisualElementWasShownOrHidden;
	public event Action<string> TagAdded;
	public event Action<string> TagRemoved;

	#endregion

	#region - Constants -
	
	/// <summary>
	/// Layout sizes shared by the form's drawing code.
	/// </summary>
	public static class Constants
	{
		public const int PaddingBetweenFooters = 10;
		public const int HorizontalMargin = 32;
		public const double FormViewHeight = 1315;
		public const double TopBarHeight = 33;
		public const double TagTopMargin = 35;
		public const double ImageSize = 140;
		public const float EmptyMarginBottomOfForm = 450;
		public static readonly System.Windows.Media.Color NoProductionColor = System.Windows.Media.Color.FromRgb(169, 169, 169);
	}

	#endregion
	
	#region - Properties -
	
	/// <summary>
	/// Static, so one logo folder applies to all form views.
	/// </summary>
	public static string LogoFolderPath { get; set; }
	public Func<string, bool> HasDraftChangesInTable { get; set; }
	private ImageBrush Image { get; set; }
	public FormModel FormModel { get; private set; }
	public Renderer Renderer { get; private set; }
	private HighlightManager HighlightManager { get; } = new HighlightManager();
	public DockPanel TopBar { get; private set; }
	private BaseDateTimePickerController DatePicker { get; set; }
	private TagContainerController TagContainer { get; set; }
	private SizeChangedEventHandler TagContainerAutoWidthHandler { get; set; }
	private TextBlock FormDateText { get; set; }
	private bool CanShowRelativeDate { get; set; }
	private SizeChangedEventHandler NameLabelAutoWidthHandler { get; set; }
	private bool ReadOnly { get; set; }
	private Grid FooterContainer { get; set; }
	private TextBlock NameLabel { get; set; }
	private TextBlock LeftFooter { get; set; }
	private TextBlock CenterFooter { get; set; }
	private TextBlock RightFooter { get; set; }
	private TextBlock AiWarningFooter { get; set; }
	private Grid ScrollViewerContent { get; set; }

	#endregion
	
	#region - Private Methods -

	/// <summary>
	/// Gives the content a 450 bottom margin when the new height is exactly 684, and 10 otherwise;
	/// the margin is only reassigned when it changes, which avoids another layout pass.
	/// </summary>
	private void AddVerticalScrollMargin(object e, SizeChangedEventArgs args)
	{
		float margin = args.NewSize.Height == 684 ? Constants.EmptyMarginBottomOfForm : 10f;
		if (margin != this.ScrollViewerContent.Margin.Bottom)
			this.ScrollViewerContent.Margin = new Thickness(10, 10, 10, margin);
	}

	/// <summary>
	/// Shows the translated form name when the language is not the default and a translation
	/// exists. Otherwise it falls back to FormModel.Name, and flags a missing translation only when
	/// validation was requested for a non-default language.
	/// </summary>
	public void TranslateFormName(string language, bool shouldValidateMissingTranslation = false)
	{
		if (!Models.Document.Lexicon.IsNullOrDefaultLanguage(language) && FormModel.FormNameTranslations != null && FormModel.FormNameTranslations.TryGetValue(language, out var translatedName))
		{
			NameLabel.Text = translatedName;
			HighlightManager.Remove(HighlightManager.Constants.MissingTranslationHighlightType);
		}
		else
		{
			NameLabel.Text = FormModel.Name;

			if(Models.Document.Lexicon.IsNullOrDefaultLanguage(language) || !shouldValidateMissingTranslation)
				HighlightManager.Remove(HighlightManager.Constants.MissingTranslationHighlightType);
			else
			{
				// The highlight turns the label to the missing-translation brush, and its cancel
				// action restores black when the highlight is removed.
				var action = new Action(() => NameLabel.Foreground = UIUtilities.HighlightManager.Constants.MissingTranslationBrush);
				var cancelAction = new Action(() => NameLabel.Foreground = Brushes.Black);
				HighlightManager.TryAdd(new Highlight(action, cancelAction, HighlightManager.Constants.MissingTranslationHighlightType));
			}	
		}
	}
	
	/// <summary>
	/// Clears the missing-translation highlight, the root view's indicators and each linker's
	/// validity state, in that order.
	/// </summary>
	public void HideInvalidityIndicators()
	{
		HighlightManager.Remove(HighlightManager.Constants.MissingTranslationHighlightType);
		
		Renderer.RootView.HideInvalidityIndicators();
		foreach (var linker in Renderer.AllLinkers) 
			linker.ResetValidity();
	}
	
	/// <summary>
	/// Every linker runs its own validation first so its indicators update. The returned value
	/// comes from Validator on the whole model.
	/// </summary>
	public bool Validate()
	{
		foreach (var linker in Renderer.AllLinkers) 
			linker.Validate(false, true);
		return Validator.Instance.IsValid(FormModel);
	}

	/// <summary>
	/// Does nothing on read-only forms. The picker is built once, so its handlers are subscribed
	/// once and its initial date is read only at creation.
	/// </summary>
	private void HandleFormDateTapped()
	{
		if (ReadOnly)
			return;
		
		if (DatePicker == null)
		{
			// A date-and-time picker is used only when the model's form date carries a time,
			// otherwise a date-only picker.
			DatePicker = FormModel.FormDateHasTime ? new DateTimePickerController(true) : new DatePickerController(true);
			DatePicker.ShowNA = false;
			DatePicker.ShowClear = false;
			DatePicker.ShowConfirm = false;
			DatePicker.NowButtonClicked += DatePickerNowClicked;
			DatePicker.DateChanged += DatePickerOnDateChanged;
			DatePicker.KeyUp += DatePickerKeyUp;
			DatePicker.Date = FormModel.FormDate;
		}

		TagContainer.OnResignEdition();
		FormDateText.PointToMainWindow();
		// The anchor rectangle is passed as a function, so the position is worked out from the
		// label's current location when the picker shows.
		DatePicker.ShowRelativeTo(() => new Rect(FormDateText.PointToMainWindow(), FormDateText.DesiredSize));
	}
	
	private void DatePickerNowClicked() => DatePicker.Date = DateTimeOffset.Now;

	private void DatePickerKeyUp(Key key)
	{
		if(key.Equals(Key.Enter))
			DatePicker.Dismiss();
	}
	
	/// <summary>
	/// Reads CurrentDateTime from the picker instead of the argument, then normalizes it to the
	/// model's date-or-time setting. It stores the result together with a last-changed stamp,
	/// refreshes the label and raises the normalized value.
	/// </summary>
	private void DatePickerOnDateChanged(System.DateTimeOffset dateTimeOffset)
	{
		var normalizedDate = DatePicker.CurrentDateTime.Normalize(FormModel.FormDateHasTime);
		FormModel.FormDate = normalizedDate;
		FormModel.FormDateLastChanged = DateTimeOffset.Now;
		UpdateFormDateLabel();
		FormDateChanged.Execute(normalizedDate);
	}

	/// <summary>
	/// With relative dates on, the localized Today and Yesterday strings are passed in; otherwise
	/// only the plain date format is used.
	/// </summary>
	public void UpdateFormDateLabel()
	{
		if (CanShowRelativeDate)
			FormDateText.Text = UIUtilities.DateHelper.GetDateString(FormModel.FormDate.DateTime, Properties.Resources.Today, Properties.Resources.Yesterday, string.Empty, FormModel.FormDateHasTime);
		else
			FormDateText.Text = UIUtilities.DateHelper.GetDateString(FormModel.FormDate.DateTime, string.Empty, FormModel.FormDateHasTime);
	}

	/// <summary>
	/// Clears keyboard focus and closes the picker if it was ever created, so the date and tag
	/// editors are not both open.
	/// </summary>
	private void HandleTagContainerBeginEditing(TagContainerController obj)
	{
		FirstResponder.Current = null;
		DatePicker?.Dismiss();
	}

	private void DynamicShowConfirm(string message, Action confirmAction)
	{
		Alert.ShowBlockingYesNo(Properties.Resources.Warning, message, confirmAction, MessageBoxImage.Warning);
	}

	/// <summary>
	/// Keeps a 32 margin on each side and splits the rest, less two paddings, into three columns.
	/// Example: a width of 1000 gives a container of 936 and columns of (936 - 20) / 3 ≈ 305.3.
	/// </summary>
	private void ModifyFooterWidth(object o, SizeChangedEventArgs args)
	{
		FooterContainer.Width = args.NewSize.Width - 2 * 32;

		var availableWidth = (FooterContainer.Width - Constants.PaddingBetweenFooters * 2) / 3;

		/* We measure to check if the client string
		exceeds the available space in its column */
		var leftTextWidth = Math.Ceiling(LeftFooter.Text.MeasureString((int)LeftFooter.FontSize).Width);
		var centerTextWidth = Math.Ceiling(CenterFooter.Text.MeasureString((int)CenterFooter.FontSize).Width);
		var rightTextWidth = Math.Ceiling(RightFooter.Text.MeasureString((int)RightFooter.FontSize).Width);

		// Equal thirds apply when all three texts fit, or when the center and at least one side
		// both overflow.
		if ((leftTextWidth >= availableWidth || rightTextWidth >= availableWidth) && centerTextWidth >= availableWidth ||
		    leftTextWidth < availableWidth && centerTextWidth < availableWidth && rightTextWidth < availableWidth)
		{
			LeftFooter.Width = CenterFooter.Width = RightFooter.Width = availableWidth;
		}
		else if (centerTextWidth >= availableWidth)
		{
			// Here only the center overflows, so both sides shrink to the wider side text and the
			// center takes the rest. Example: sides of 200 and 150 give outer widths of 200 and a
			// center of 936 - 20 - 400 = 516.
			var outerSideWidth = Math.Max(leftTextWidth, rightTextWidth);

			LeftFooter.Width = RightFooter.Width = outerSideWidth;
			CenterFooter.Width = FooterContainer.Width - Constants.PaddingBetweenFooters * 2 - (2 * outerSideWidth);
		}
		else
		{
			// Here the center fits but a side overflows, so the center's spare space is split
			// between the sides and the total stays at three columns. Example: a center of 100
			// gives sides of 305.3 + 102.7 = 408.
			CenterFooter.Width = centerTextWidth;

			var newWidth = availableWidth + (availableWidth - centerTextWidth) / 2;
			LeftFooter.Width = RightFooter.Width = newWidth;
		}
	}
	
	/// <summary>
	/// Scrolls by a relative amount with a duration argument proportional to the distance. Example:
	/// an offset of 500 gives 0.5 and a target 500 below the current offset.
	/// </summary>
	private void AddVerticalScrollOffset(double offset, Action callback) =>
		AnimateVerticalOffset(Math.Abs(offset / 1000), offset + VerticalOffset, callback);

	#endregion
	
	#region - Public Methods -

	public List<QuickLinkInfo> GetQuickLinkInfos()
	{
		// The predicate tells the root view whether a table id belongs to a hidden visual element.
		return Renderer.RootView.GetQuickLinkInfos(tableId => FormModel.VisualElements.Any(visualElement => visualElement.Value.Id == tableId && visualElement.Value.IsHidden));
	}

	public bool HasVisibleHeadersOrTableRowgroups()
	{
		return Renderer.RootView.HasVisibleHeadersOrTableRowgroups(tableId => FormModel.VisualElements.Any(visualElement => visualElement.Value.Id == tableId && visualElement.Value.IsHidden));
	}

	/// <summary>
	/// Measures the element's position and the current offset right away, then animates at
	/// background priority. Example: y 800, offset 200 and height 600 give 800 + 200 - 300 + 40 =
	/// 740.
	/// </summary>
	public void ScrollToElement(UIElement element)
	{
		var transform = element.TransformToVisual(this);
		var positionInScrollViewer = transform.Transform(new Point(0, 0));
		var verticalOffset = VerticalOffset;

		UIThreadHandler.Post(() =>
		{
			AnimateVerticalOffset(0.5, positionInScrollViewer.Y + verticalOffset - (ActualHeight / 2) + 40, EasingFunctions.EaseInOut, null);
		}, DispatcherPriority.Background);
	}

	public void AnimateScrollToTop()
	{
		UIThreadHandler.Post(() =>
		{
			AnimateVerticalOffset(0.5, 0, EasingFunctions.EaseInOut, null);
		}, DispatcherPriority.Background);
	}

	public void ResignTagContainer()
	{
		TagContainer.OnResignEdition();
	}
	
	/// <summary>
	/// Unbinds the auto-width handlers before the renderer is disposed and cleared. Members that
	/// use Renderer must not be called afterwards.
	/// </summary>
	public void Dispose()
	{
		NameLabelAutoWidthHandler.UnbindAutoSize();
		TagContainerAutoWidthHandler.UnbindAutoSize();
		Renderer.SafeDispose();
		Renderer = null;
	}

	#endregion
	
	#region - Callback Calls -
	
	private void HandleFormDateClicked(MouseButtonEventArgs e) => HandleFormDateTapped();
	
	private void TagContainerOnTagAdded(string tag) => TagAdded.Execute(tag);

	private void TagContainerOnTagRemoved(string tag) => TagRemoved.Execute(tag);

	private void HandleLinkerValueChanged(ILinker linker) => LinkerValueChanged.Execute(linker);

	private void HandleLinkerValueChangedCancelled(ILinker linker) => LinkerValueChangedCancelled.Execute(linker);

	private void HandleLinkerValueChangedCrashed(ILinker linker, string value, string sourceCaption) => LinkerValueChangedCrashed.Execute(linker, value, sourceCaption);

	/// <summary>
	/// The linker argument is dropped; only the image and column names are raised.
	/// </summary>
	private void HandleLinkerInvalidImageName(ILinker linker, string imageName, string columnName) => LinkerInvalidImageName.Execute(imageName, columnName);
	
	private void HandleRowGroupAdded(string tableId, string caption) => RowGroupAdded.Execute(tableId, caption);

	private void HandleRowGroupRemoved(string tableId, string caption) => RowGroupRemoved.Execute(tableId, caption);

	private void HandleRowAdded(Guid rowId, string tableId, Dictionary<string, string> cells, bool fromTableFiller) => RowAdded.Execute(rowId, tableId, cells, fromTableFiller);
	
	/// <summary>
	/// Focus is reset before the event is raised, so handlers do not see a focused element from the
	/// removed row.
	/// </summary>
	private void HandleRowRemoved(Row row, string tableId, RowGroup rowGroup, string reason, bool fromTableFiller, bool hadChanges)
	{
		ResetFocusedElement();
		RowRemoved.Execute(row, tableId, rowGroup, reason, fromTableFiller, hadChanges);
	}
	
	/// <summary>
	/// Unlike the refilled variant below, this also raises the visibility-changed event, because
	/// filling a table can change what is shown.
	/// </summary>
	private void HandleTableFilled(string tableId)
	{
		TableFilled.Execute(tableId);
		HandleVisualElementVisibilityChanged.Execute();
	}

	private void HandleAskForDeleteRowConfirmation(Action<string> reasonModalCallback, Action displaySimpleYesNoModal) => AskForDeleteRowConfirmation.Execute(reasonModalCallback, displaySimpleYesNoModal);
	
	private void HandleTableFilledRefilledVersion(string tableId) => TableFilled.Execute(tableId);

	private void HandleSaveErasedRows(string trigger) => SaveErasedRows.Execute(trigger);

	private void HandleLimitItemTapped(Target target, Action<bool> callback, LimitAction action, string shownValue) => LimitItemTapped.Execute(target, callback, action, shownValue);

	private void HandleRendererError(string message) => HandleRendererErrors.Execute(message);

	private void HandleRequestPermissionToUnlockSignature(bool isUserSignatureOwnerAndCanEdit, bool isFilledAndSavedUserSignature, Action<string> positiveCallback, Action negativeCallback, string editorCaption) => RequestPermissionToUnlockSignature.Execute(isUserSignatureOwnerAndCanEdit, isFilledAndSavedUserSignature, positiveCallback, negativeCallback, editorCaption);

	private void HandleRequestPermissionToClearTable(Action<string> positiveCallback, Action negativeCallback) => RequestPermissionToClearTable.Execute(positiveCallback, negativeCallback);

	private void HandleShowUserSignatureChanged(User userTosave) => UserSignatureChanged.Execute(userTosave);

	/// <summary>
	/// Delegates to the host-supplied HasDraftChangesInTable function.
	/// </summary>
	private bool HasDraftChanges(string id) => HasDraftChangesInTable.Execute(id);

	private void HandleFormModelVersionUpgraded(string formModelVersionToSave) => FormModelVersionUpgraded.Execute(formModelVersionToSave);

	private void AiDiscussionsChanged(ILinker linker) => LinkerAiDiscussionsChanged.Execute(linker);

	private void OnVisualElementWasShownOrHidden(Target target, bool isHidden) => HandleVisualElementWasShownOrHidden.Execute(target, isHidden);

	/// <summary>
	/// Ignores both arguments and raises only the general visibility-changed event.
	/// </summary>
	private void HandleVisualElementChanged(Target target, bool isHidden) => HandleVisualElementVisibilityChanged.Execute();
	#endregion
}
