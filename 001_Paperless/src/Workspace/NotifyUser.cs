/*
 * Builds a fixed-width form for sending a message about one form cell to another local user, and
 * saves it as a LimitNotification in that user's company database. The constructor stores the cell
 * context, builds the grid, fills the recipient list and preselects the last recipient used.
 * OnOpen is meant to run once the form is shown, to put the cursor where input is still missing.
 * Sending checks both fields and flashes a red border on any that is empty. It then resolves the
 * recipient again and saves the notification before raising NotificationSent.
 */
using System.Windows;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Editors;
using UIUtilities.Editors.Models;
using UIUtilities.ModelLinkers;
using Peak.Tools;
using Obberio.Models;
using Obberio.Models.Notifications;

namespace Obberio.Workspace;

public class NotifyUserController : Grid
{
	/// <summary>
	/// Pixel sizes and colours for the layout; EditorLineHeight also sets the grid row heights, so
	/// changing it resizes the form.
	/// </summary>
	public static class Constants
	{
		public const int ModalWidth = 500;
		public const int ModalHeight = 265;
		public const int TopBarHeight = 44;
		public const int ButtonMargins = 4;
		public const int SendButtonWidth = 100;
		public const int ButtonHeight = 36;
		public const int SendButtonX = 396;
		public const int ContentSideMargin = 20;
		public const int ContentTopMargin = 20;
		public const int MessageLabelTopMargin = 20;
		public const int MessageEditorTopMargin = 10;
		public const int MessageEditorBottomMargin = 20;
		public const int ToLabelRightMargin = 5;
		public const float ToLabelOffset = 10;
		public const float LabelLineHeight = 20;
		public const float EditorLineHeight = 40;
		public const float EditorMargin = 5;
		public const string Placeholder = "-";
		public const float WarningEdgesSize = 1;

		public static readonly Color RemoveButtonColor = Color.FromRgb(150, 150, 150);
		public static readonly Color EditableColor = Color.FromRgb(241, 244, 249);
	}

	#region Properties

	/// <summary>
	/// Raised only after a notification has been saved; it is not raised when validation fails or
	/// the recipient no longer exists.
	/// </summary>
	public Action? NotificationSent { get; set; }
	/// <summary>
	/// Not added to this grid; it is exposed so the code that hosts this form can place it.
	/// </summary>
	public BasicButton SendButton { get; private set; }
	private BasicButton RemoveMessageButton { get; set; }
	private Label ToLabel { get; set; }
	private ComboEditor RecipientEditor { get; set; }
	private Border RecipientWarning { get; set; }
	private Label MessageLabel { get; set; }
	private System.Windows.Controls.TextBox MessageEditor { get; set; }
	private Border MessageWarning { get; set; }
	/// <summary>
	/// Cell context given to the constructor and copied unchanged into each notification.
	/// </summary>
	private Target Target { get; set; }
	private string FormName { get; set; }
	private string CellCaption { get; set; }
	private string CellValue { get; set; }

	#endregion

	#region Construction and Destruction

	public void InitUIComponents()
	{
		// Four columns: side margin, a 30 px column for the "To" label, a star column for the
		// editors, and the opposite margin.
		ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ContentSideMargin, GridUnitType.Pixel) });
		ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Pixel) });
		ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ContentSideMargin, GridUnitType.Pixel) });

		// Five rows: top margin, 40 px recipient row, 40 px message-label row, a message row of 40
		// * 2 + 15 = 95 px, and bottom margin.
		RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.ContentTopMargin, GridUnitType.Pixel) });
		RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.EditorLineHeight, GridUnitType.Pixel) });
		RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.EditorLineHeight, GridUnitType.Pixel) });
		RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.EditorLineHeight * 2 + 15, GridUnitType.Pixel) });
		RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.ContentTopMargin, GridUnitType.Pixel) });

		Width = Constants.ModalWidth;
		Background = Brushes.White;

		SendButton = new BasicButton();
		SendButton.Caption = Properties.Resources.Send;
		SendButton.FontSize = 12;
		SendButton.Icon = Fa.Solid.Rss;
		SendButton.IconOffset = new System.Windows.Thickness(1, 0, 5, 0);
		SendButton.Padding = new System.Windows.Thickness(10);
		SendButton.Tapped += HandleSendButtonTapped;

		// B1 Row
		ToLabel = new Label();
		ToLabel.FontSize = 16;
		ToLabel.Content = Properties.Resources.To;
		ToLabel.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
		this.AddChild(ToLabel, 1, 1);

		RecipientEditor = new ComboEditor();
		RecipientEditor.FontSize = 16;
		RecipientEditor.ContentView.SetLeftMargin(2);
		RecipientEditor.BackgroundColor = Constants.EditableColor;
		RecipientEditor.ContentView.Height = Constants.EditorLineHeight;
		this.AddChild(RecipientEditor.MainView.FrameworkElement, 1, 2);

		// Hidden red outline placed in the same cell as the recipient editor; IsValid briefly
		// makes it visible.
		RecipientWarning = new Border();
		RecipientWarning.BorderThickness = new System.Windows.Thickness(Constants.WarningEdgesSize);
		RecipientWarning.BorderBrush = Brushes.Red;
		RecipientWarning.Opacity = 0;
		this.AddChild(RecipientWarning, 1, 2);

		// B2 Row
		MessageLabel = new Label();
		MessageLabel.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
		MessageLabel.FontSize = 16;
		MessageLabel.Content = Properties.Resources.Message;
		// Spans the label and editor columns so the caption is not squeezed into the 30 px column.
		this.AddChild(MessageLabel, 2, 1, 1, 2);

		MessageEditor = new System.Windows.Controls.TextBox();
		MessageEditor.FontSize = 16;
		MessageEditor.BorderThickness = new System.Windows.Thickness(0);
		MessageEditor.SetLeftMargin(Constants.EditorMargin);
		MessageEditor.Padding = new System.Windows.Thickness(Constants.EditorMargin);
		MessageEditor.AcceptsReturn = true;
		MessageEditor.TextWrapping = System.Windows.TextWrapping.Wrap;
		MessageEditor.TextChanged += HandleMessageChanged;
		MessageEditor.Background = new SolidColorBrush(Constants.EditableColor);
		this.AddChild(MessageEditor, 3, 1, 1, 2);

		// Overlays the message editor in the same cells, so a flash outlines the editor itself.
		MessageWarning = new Border();
		MessageWarning.BorderThickness = new System.Windows.Thickness(Constants.WarningEdgesSize);
		MessageWarning.BorderBrush = Brushes.Red;
		MessageWarning.Opacity = 0;
		this.AddChild(MessageWarning, 3, 1, 1, 2);

		// Cross button to clear the message
		RemoveMessageButton = new BasicButton();
		RemoveMessageButton.Icon = Fa.Solid.Xmark;
		RemoveMessageButton.Tapped += HandleRemoveMessageButtonTapped;
		RemoveMessageButton.BackgroundColor = System.Windows.Media.Colors.Transparent;
		RemoveMessageButton.ForegroundColor = Constants.RemoveButtonColor;
		RemoveMessageButton.Visibility = System.Windows.Visibility.Hidden;
		RemoveMessageButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
		RemoveMessageButton.Margin = new System.Windows.Thickness(0, 10, 0, 0);
		// Shares row 2 with the message label, aligned right, so the clear cross sits just above
		// the top-right corner of the editor.
		this.AddChild(RemoveMessageButton.Element, 2, 2);
	}

	private void HandleMessageChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
	{
		// Shows the clear button only while there is text, so clearing the text through the button
		// hides it again.
		RemoveMessageButton.Visibility = string.IsNullOrEmpty(MessageEditor.Text) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
	}

	#endregion

	#region Methods

	private void HandleRemoveMessageButtonTapped(BasicButton button)
	{
		MessageEditor.Text = string.Empty;
	}

	/// <summary>
	/// Opens the recipient list if no one is chosen; otherwise it focuses an empty message. It does
	/// nothing if both fields are already filled.
	/// </summary>
	public void OnOpen()
	{
		if (RecipientEditor.Value == null)
		{
			RecipientEditor.ShowPopover();
		}
		else if (string.IsNullOrEmpty(MessageEditor.Text))
		{
			MessageEditor.Focus();
		}
	}

	public void ClearRecipient()
	{
		RecipientEditor.Value = null;
	}

	/// <summary>
	/// Runs both checks even when the first fails, so both missing fields flash at the same time.
	/// Each flash sets opacity to 1 and then animates it back to 0 over 0.5.
	/// </summary>
	private bool IsValid()
	{
		var valid = true;

		if (RecipientEditor.Value == null)
		{
			var queue = new ActionQueue();
			queue.Enqueue(() => RecipientWarning.Opacity = 1);
			queue.EnqueueAnimateDouble(0.5, RecipientWarning, Border.OpacityProperty, 0);
			queue.Run();
			valid = false;
		}

		if (string.IsNullOrEmpty(MessageEditor.Text))
		{
			var queue = new ActionQueue();
			queue.Enqueue(() => MessageWarning.Opacity = 1);
			queue.EnqueueAnimateDouble(0.5, MessageWarning, Border.OpacityProperty, 0);
			queue.Run();
			valid = false;
		}

		return valid;
	}

	/// <summary>
	/// InitUIComponents must run first, because it creates RecipientEditor, which the following
	/// lines configure.
	/// </summary>
	public NotifyUserController(string formName, Target target, string cellCaption, string cellValue)
	{
		Target = target;
		FormName = formName;
		CellCaption = cellCaption;
		CellValue = cellValue;

		InitUIComponents();

		RecipientEditor.ModelLinker = new MemoryLinker<ComboModel>();
		RecipientEditor.Placeholder = Constants.Placeholder;
		RecipientEditor.ValueChanged += () =>
		{
			// Keeps the latest choice so the next form can preselect it; clearing the recipient
			// stores null.
			DatabaseInformations.LastUsedUserLinkIdNotification = RecipientEditor.Value?.First();
		};

		// Choices are keyed by user link id and shown sorted by full name.
		LocalUserManager.PeekUserLites()
			.OrderBy(u => u.FullName)
			.ForEach(u =>
			{
				RecipientEditor.AddChoice(u.LinkId, u.FullName);
			});

		if (!string.IsNullOrEmpty(DatabaseInformations.LastUsedUserLinkIdNotification))
		{
			// The stored id is only applied if that user is still among the choices, for example
			// not after the user is removed from the local list.
			if (RecipientEditor.ContainsChoice(DatabaseInformations.LastUsedUserLinkIdNotification))
			{
				RecipientEditor.Value = new ComboModel(new[] { DatabaseInformations.LastUsedUserLinkIdNotification });
			}
		}
	}

	private void HandleSendButtonTapped(BasicButton button)
	{
		HandleSendButtonTapped();
	}

	private void HandleSendButtonTapped()
	{
		if (!IsValid())
		{
			return;
		}

		// The null-forgiving operator is sound here because IsValid returned false when Value was
		// null. The user is looked up again because they may have been removed after the list was
		// filled.
		var user = LocalUserManager.PeekByUserLinkId(RecipientEditor.Value!.First());
		if (user == null)
		{
			Alert.ShowBlockingOK(Properties.Resources.NotificationError, Properties.Resources.NotificationUserHasBeenDeleted);
			return;
		}

		// The sender comes from the current workspace user. The date is taken now, when the button
		// is tapped.
		var notification = new LimitNotification
		{
			Id = Guid.NewGuid(),
			LinkId = user.LinkId,
			SendByUserLinkId = ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId,
			SendByFullName = ApplicationProvider.Instance.CurrentWorkspaceManager.User.FullName,
			SendDate = DateTimeOffset.Now,
			Message = MessageEditor.Text,
			FormName = FormName,
			Cell = Target,
			CellCaption = CellCaption,
			CellValue = CellValue,
		};

		// Saved to the database of the recipient's company (user.DatabaseId), not the current
		// workspace database.
		ParkHelper.Instance.GetLocalCompanyDatabase(user.DatabaseId).Save(notification);

		NotificationSent.Execute();
	}

	#endregion
}
