/*
 * Runs a WPF login screen laid out as a Grid. A dimmed bottom band holds the username field,
 * password box and login button, a timer rotates the background images, and a progress bar with a
 * label replaces the credentials while a login is running. The constructor builds the layout,
 * subscribes to the LoginFlow events, collects the image paths and starts the slideshow timer. A
 * login starts from the button or the Enter key, goes through TryLoginTapped, which locks the
 * inputs, and on to LoginFlow. LoginFlow's success, failure, progress and state events come back
 * to handlers here, which restore or swap the UI. The image path array and its index are shared
 * between UpdateImages and the timer-driven image loading under UpdateImageLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using UIUtilities;
using UIUtilities.Workspace;
using Peak.Tools;
using Obberio.Models;

namespace Obberio
{
	public class LoginController : Grid, IDisposable
	{
		public static class Constants
		{
			/// <summary>
			/// Resource URI of the default logo, used as the first slideshow entry when the common
			/// images folder holds no usable image.
			/// </summary>
			public static readonly string LoginDefaultBackgroundPath = "Resources/PaperlessLogo.png".ToResourceUri();
			public const int DiaporamaInterval = 15000;
			public const int CornerRadius = 8;
			public const int UsernameWidth = 350;
			/// <summary>
			/// 350 - 2 * 10 = 330, so the text box fits inside the Border's padding on both sides.
			/// </summary>
			public const int UsernameInnerWidth = UsernameWidth - TextBoxPadding * 2;
			public const int PasswordWidth = 250;
			public const int CredentialsLineHeight = 48;
			/// <summary>
			/// Also added back into the list offset computed in
			/// AdjustLastUsernamesControllerOffsetY.
			/// </summary>
			public const int CredentialsLinePadding = 51;
			public const int TextBoxPadding = 10;
			public const int CredentialsFontSize = 20;
		}

		/// <summary>
		/// Raised only after LoginFlow reports success, once the slideshow timer has been stopped.
		/// </summary>
		public event Action<User, string, LoginEventArgs> LoginSuccessful;
		private PeakTimer DiaporamaTimer { get; set; }
		private LoginFlow LoginFlow { get; set; }
		/// <summary>
		/// Serializes UpdateImages and LoadCurrentBackgroundImage, which both read and write
		/// BackgroundImagePaths and BackgroundImageToDisplayIndex.
		/// </summary>
		private object UpdateImageLock { get; set; }
		private bool HasCommonLoginImage { get; set; }
		/// <summary>
		/// Lets UpdateImages detect that the first common image changed, so the slideshow can
		/// restart on it.
		/// </summary>
		private string PreviousFirstCommonImagePath { get; set; }
		private Rectangle BottomOverlay { get; set; }
		private Border UsernameBorderContainer { get; set; }
		private BasicTextBox UsernameTextField { get; set; }
		private TextListController LastUsedUsernamesController { get; set; }
		private BasicPasswordBox PasswordField { get; set; }
		private TextBlock AppVersion { get; set; }
		private BasicButton NewVersion { get; set; }
		private ProgressBar ProgressBar { get; set; }
		private Label LoadingLabel { get; set; }
		/// <summary>
		/// Highest progress value animated so far. It is reset to -1 for each attempt, so the first
		/// animated report of that attempt always animates.
		/// </summary>
		private double NextProgressBarValue { get; set; }
		/// <summary>
		/// Read by the fade-out callback, so the latest requested text is the one shown once the
		/// label reappears.
		/// </summary>
		private string NextLoadingLabelText { get; set; }
		private BasicButton LoginButton { get; set; }
		private LoginFlow.State LoginFlowState { get; set; }
		/// <summary>
		/// Guard against double submission, cleared by both the success and failure handlers.
		/// </summary>
		private bool IsTryingToLogin { get; set; }
		private string[] BackgroundImagePaths { get; set; }
		private int BackgroundImageToDisplayIndex { get; set; }
		/// <summary>
		/// URI of the image currently painted, used to skip reloading the same file.
		/// </summary>
		private Uri PreviousBackgroundImageUri { get; set; }

		#region UI
			private void InitLoginController()
			{
				SizeChanged += (s, e) => AdjustLastUsernamesControllerOffsetY();

				// The star columns on each side centre the fixed strip: username 350, gap 10,
				// password 250, gap 10, button 73.
				ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
				ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.UsernameWidth, GridUnitType.Pixel) });
				ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Pixel) });
				ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.PasswordWidth, GridUnitType.Pixel) });
				ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Pixel) });
				ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(73, GridUnitType.Pixel) });
				ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

				// The credentials sit in row 2, with a 51 pixel padding row above and below. The
				// star row 0 takes the rest of the height.
				RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
				RowDefinitions.Add(new RowDefinition() { Height = new GridLength(Constants.CredentialsLinePadding, GridUnitType.Pixel) });
				RowDefinitions.Add(new RowDefinition() { Height = new GridLength(Constants.CredentialsLineHeight, GridUnitType.Pixel) });
				RowDefinitions.Add(new RowDefinition() { Height = new GridLength(Constants.CredentialsLinePadding, GridUnitType.Pixel) });

				BottomOverlay = new Rectangle { Fill = new SolidColorBrush { Opacity = 0.4, Color = Colors.Black } };
				// Starts at row 1 and spans every row and column after it, darkening only the
				// bottom band behind the credentials.
				this.AddChild(BottomOverlay, 1, 0, RowDefinitions.Count, ColumnDefinitions.Count);

				UsernameBorderContainer = new Border()
				{
					Padding = new Thickness(Constants.TextBoxPadding),
					Background = new SolidColorBrush(Colors.White),
					BorderThickness = new Thickness(0),
					BorderBrush = new SolidColorBrush(Color.FromRgb(128, 128, 128)),
					CornerRadius = new CornerRadius(Constants.CornerRadius),
				};
				this.AddChild(UsernameBorderContainer, 2, 1);

				UsernameTextField = new BasicTextBox
				{
					TabShouldGoToNextElement = true,
					FontSize = Constants.CredentialsFontSize,
					PlaceholderText = Properties.Resources.Username,
					Text = SettingsManager.GetLastUsedUsername(),
					BorderThickness = new Thickness(0),
					VerticalContentAlignment = VerticalAlignment.Center,
					Width = Constants.UsernameInnerWidth
				};
				UsernameTextField.GotFocus += (sender, args) => HandleUsernameFieldGotFocus(sender, args);
				// Enter here moves focus to the password box instead of submitting.
				UsernameTextField.KeyDown += (sender, args) => { if (args.Key == Key.Enter) PasswordField.Focus(); };
				UsernameBorderContainer.Child = UsernameTextField;

				LastUsedUsernamesController = new TextListController { Width = UsernameBorderContainer.Width };
				LastUsedUsernamesController.CellSelected += (selectedModel) => HandleLastUsedUsernamesControllerCellSelected(selectedModel);
				// Placed in row 0 of the username column and spanning all rows. Its vertical
				// position comes from the render transform set in
				// AdjustLastUsernamesControllerOffsetY.
				this.AddChild(LastUsedUsernamesController, 0, 1, RowDefinitions.Count, 1);

				PasswordField = new BasicPasswordBox(Properties.Resources.Password)
				{
					Padding = new Thickness(Constants.TextBoxPadding),
					CornerRadius = new CornerRadius(Constants.CornerRadius),
					FontSize = Constants.CredentialsFontSize
				};
				PasswordField.GotFocus += (sender, args) => HandlePasswordFieldGotFocus();
				// Enter submits through the same guarded path as the button. The username list was
				// already hidden when the password box got focus.
				PasswordField.KeyDown += (sender, args) => { if (args.Key == Key.Enter) TryLoginTapped(); };
				PasswordField.TouchUp += (s, e) => TouchKeyboardManager.ResizeWindowBeforeShowingKeyboard();
				this.AddChild(PasswordField, 2, 3);

				AppVersion = new TextBlock
				{
					Foreground = new SolidColorBrush(Color.FromArgb(75, 255, 255, 255)),
					Text = $"{Properties.Resources.Version} {DeviceHardware.AppVersion} ({DeviceHardware.BuildVersion})",
					FontSize = 12,
					HorizontalAlignment = HorizontalAlignment.Right,
					VerticalAlignment = VerticalAlignment.Bottom,
					Margin = new Thickness(0, 0, 5, 5)
				};
				// int.MaxValue as the span stretches the label across every column of the last
				// row, so the right alignment puts it at the screen edge.
				this.AddChild(AppVersion, 3, 1, 1, int.MaxValue);

				NewVersion = new BasicButton(Properties.Resources.NewVersionAvailable)
				{
					ForegroundColor = Colors.White,
					BackgroundColor = Colors.Transparent,
					Icon = Fa.Solid.Download,
					FontSize = 12,
					HorizontalAlignment = HorizontalAlignment.Left,
					VerticalAlignment = VerticalAlignment.Bottom,
					Margin = new Thickness(5, 0, 0, 5),
					Visibility = Visibility.Collapsed
				};
				NewVersion.Element.Cursor = Cursors.Hand;
				NewVersion.Tapped += _ => NewVersionClicked.Execute();
				this.AddChild(NewVersion.Element, 3, 0, 1, int.MaxValue);

				LoginButton = new BasicButton();
				LoginButton.Tapped += _ => HandleLoginButtonTapped();
				LoginButton.Icon = Fa.Solid.Righttobracket;
				LoginButton.CornerRadius = new CornerRadius(Constants.CornerRadius);
				LoginButton.IconSize = 30;
				this.AddChild(LoginButton.Element, 2, 5);

				// Maximum 1 means progress is a fraction from 0 to 1. The bar and LoadingLabel are
				// only put into the grid by SetLoginFlowState.
				ProgressBar = new ProgressBar { Maximum = 1, BorderBrush = new SolidColorBrush(BasicButton.Constants.DefaultBackgroundColor), Foreground = new SolidColorBrush(BasicButton.Constants.DefaultBackgroundColor), Background = new SolidColorBrush(Colors.Transparent) };

				LoadingLabel = new Label { FontSize = 17, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, Foreground = new SolidColorBrush(BasicButton.Constants.DefaultCaptionColor) };

				// LoginFlow must already exist here, which is why the constructor creates it
				// before calling InitLoginController.
				LoginFlow.LoginSuccessful += HandleLoginSuccessful;
				LoginFlow.LoginFailed += HandleLoginFailed;
				LoginFlow.CloseKeyboard += Keyboard.ClearFocus;
				LoginFlow.ReportProgress += ReportProgress;
				LoginFlow.ChangeProgressBarState += SetLoginFlowState;
			}

			private void HandlePasswordFieldGotFocus()
			{
				HideLastUsernamesController();
			}

			private void HandleLoginButtonTapped()
			{
				HideLastUsernamesController();
				TryLoginTapped();
			}
		#endregion

		#region Handlers
			private void HandleLoginFailed()
			{
				// Cleared at once, before the posted re-enabling of the inputs runs.
				IsTryingToLogin = false;
				UIThreadHandler.Post(() =>
				{
					UsernameTextField.IsEnabled = true;
					PasswordField.Enable();
					PasswordField.ReinitPasswordFocus();
					LoginButton.HideActivity();
				});
			}

			private void HandleLoginSuccessful(User user, string companyId, LoginEventArgs attempt)
			{
				// Stopped before notifying subscribers. RestartDiaporama is the way to start it
				// again.
				DiaporamaTimer.Stop();
				LoginSuccessful.Execute(user, companyId, attempt);
				IsTryingToLogin = false;
			}

			public void ClearPassword()
			{
				PasswordField.Password = string.Empty;
				PasswordField.ReinitPasswordFocus();
			}

			public void RestartDiaporama()
			{
				// A new index is picked first, then the image is shown immediately instead of
				// waiting one timer interval.
				ReinitializeDiaporamaIndex();
				LoadCurrentBackgroundImage(animated: false);
				DiaporamaTimer.Start();
			}

			/// <summary>
			/// Loads next image in the background image list given by BackgroundImagePaths.
			/// Takes BackgroundImageToDisplayIndex to select the image to load and then increments BackgroundImageToDisplayIndex to take the roundrobin style before being changed
			/// </summary>
			private void LoadCurrentBackgroundImage(bool animated)
			{
				// Wraps around: with 3 paths, index 2 gives 0.
				int getNextBackgroundImageIndex() { return (BackgroundImageToDisplayIndex + 1) % BackgroundImagePaths.Length; }

				lock (UpdateImageLock)
				{
					if (BackgroundImageToDisplayIndex > BackgroundImagePaths.Length)
						BackgroundImageToDisplayIndex = 0;

					// When the chosen image is already painted, it is not reloaded and only the
					// index advances. With a single path, the timer therefore never reloads
					// anything.
					if (new Uri(BackgroundImagePaths[BackgroundImageToDisplayIndex]) == PreviousBackgroundImageUri && Background != null)
					{
						BackgroundImageToDisplayIndex = getNextBackgroundImageIndex();
						return;
					}

					PreviousBackgroundImageUri = new Uri(BackgroundImagePaths[BackgroundImageToDisplayIndex]);
					// BitmapCacheOption.OnLoad decodes the whole file at creation, so the file is
					// not held open afterwards.
					var frame = BitmapFrame.Create(new Uri(BackgroundImagePaths[BackgroundImageToDisplayIndex]), BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
					// The Width and Height tested below are those of the frame returned by the
					// helper.
					frame = JpegOrientationHelper.GetRotatedBitmap(frame);

					// Index 0, the common image or the default logo, always fills the control.
					// Other images fill only when larger than the control in either dimension;
					// otherwise they keep their native size. For example, an 800x600 image on a
					// 1920x1080 control gets Stretch.None.
					Stretch stretch = BackgroundImageToDisplayIndex == 0
						? Stretch.UniformToFill
						: frame.Width > ActualWidth || frame.Height > ActualHeight
							? Stretch.UniformToFill
							: Stretch.None;

					Background = new ImageBrush { Stretch = stretch, ImageSource = frame };
					BackgroundImageToDisplayIndex = getNextBackgroundImageIndex();
				}
			}

			public void SetLoginFlowState(LoginFlow.State state)
			{
				// A repeated state is ignored, which keeps the swap below from removing or adding
				// the same children twice.
				if (state == LoginFlowState)
					return;

				LoginFlowState = state;
				bool progressBar = state == LoginFlow.State.ProgressBar;
				UIThreadHandler.Post(() =>
				{
					if (progressBar)
					{
						// The credentials and version text are swapped for the bar and label, both
						// in row 2 across columns 1 to 5, so the label sits over the bar.
						Children.Remove(UsernameBorderContainer);
						Children.Remove(PasswordField);
						Children.Remove(LoginButton.Element);
						Children.Remove(AppVersion);

						this.AddChild(ProgressBar, 2, 1, 1, 5);
						this.AddChild(LoadingLabel, 2, 1, 1, 5);
					}
					else
					{
						Children.Remove(ProgressBar);
						Children.Remove(LoadingLabel);

						Children.Add(UsernameBorderContainer);
						Children.Add(PasswordField);
						Children.Add(LoginButton.Element);
						Children.Add(AppVersion);

						// Re-enabled here because TryLoginTapped disabled these inputs when the
						// attempt started.
						UsernameTextField.IsEnabled = true;
						PasswordField.Enable();
						LoginButton.HideActivity();
					}
				});
			}

			public void ReportProgress(float progress, bool animated)
			{
				ReportProgress(progress, animated, null);
			}

			public void ReportProgress(float progress, bool animated, string text)
			{
				UIThreadHandler.Post(() =>
				{
					// Animates only forward. After the reset to -1, an animated 0.3 animates, but
					// a later animated 0.2 falls through and sets the value directly, as
					// non-animated reports do.
					if (animated && progress > NextProgressBarValue)
					{
						NextProgressBarValue = progress;
						WpfAnimation.AnimateDouble(0.2, ProgressBar, RangeBase.ValueProperty, progress);

						// Leaves the label alone when no text is given or when it already shows
						// this text.
						if ((string)LoadingLabel.Content == text || text == null)
							return;

						NextLoadingLabelText = text;
						// Fades the label out, swaps in NextLoadingLabelText, then fades it back
						// in.
						WpfAnimation.AnimateVisibility(0.1, LoadingLabel, Visibility.Collapsed, () =>
						{
							LoadingLabel.Content = NextLoadingLabelText;
							WpfAnimation.AnimateVisibility(0.1, LoadingLabel, Visibility.Visible);
						});
						return;
					}

					ProgressBar.Value = progress;

					if (text != null)
						LoadingLabel.Content = text;
				});
			}

			public void ShowNewVersionAvailable()
			{
				NewVersion.Visibility = Visibility.Visible;
			}

			public event Action NewVersionClicked;

			/// <summary>
			/// Handles login button event, there is a guard for avoiding double logins that can occur if the user spams the button
			/// </summary>
			private void TryLoginTapped()
			{
				// Ignores further taps while an attempt is running, until LoginFlow reports
				// success or failure.
				if (IsTryingToLogin)
					return;

				IsTryingToLogin = true;
				UsernameTextField.IsEnabled = false;
				PasswordField.Disable();
				LoginButton.ShowActivity();
				TouchKeyboardManager.HideOnScreenKeyboard();
				TryLogin(UsernameTextField.Text, PasswordField.Password);
			}

			public void TryLogin()
			{
				// Unlike TryLoginTapped, this public entry trims the username. It does not check
				// or set IsTryingToLogin and does not disable the inputs.
				TrimUsernameTextField();
				TryLogin(UsernameTextField.Text, PasswordField.Password);
			}

			public void TryLogin(string username, string password)
			{
				// Resets the progress state so each attempt starts animating from scratch and the
				// label starts empty.
				NextProgressBarValue = -1;
				LoadingLabel.Content = NextLoadingLabelText = null;
				LoginFlow.TryLogin(username, password);
			}

			private void HandleLastUsedUsernamesControllerCellSelected(string selectedUsername)
			{
				UsernameTextField.Text = selectedUsername;
				PasswordField.Focus();
			}

			private void HandleUsernameFieldGotFocus(object sender, EventArgs e)
			{
				// Removes the name already typed, then shows the rest in reverse of the stored
				// order, with 45 pixels per row. For example, 3 names give a height of 135.
				List<string> lastUsernames = SettingsManager.GetLastUsedUsernames();

				lastUsernames.Remove(UsernameTextField.Text);
				// With nothing left to offer, the list is not shown.
				if (lastUsernames.Count == 0)
					return;

				lastUsernames.Reverse();
				LastUsedUsernamesController.Populate(lastUsernames);

				int height = lastUsernames.Count * 45;
				LastUsedUsernamesController.Height = height;

				AdjustLastUsernamesControllerOffsetY();
				ShowLastUsernamesController();
			}

			private void ShowLastUsernamesController()
			{
				if (LastUsedUsernamesController.Visibility == Visibility.Collapsed)
					LastUsedUsernamesController.Visibility = Visibility.Visible;

				// Only the bottom corners stay rounded and a 2 pixel top border appears, so the
				// box visually joins the list above it.
				UsernameBorderContainer.CornerRadius = new CornerRadius(0, 0, 8, 8);
				UsernameBorderContainer.BorderThickness = new Thickness(0, 2, 0, 0);
			}

			private void HideLastUsernamesController()
			{
				if (LastUsedUsernamesController.Visibility == Visibility.Visible)
					LastUsedUsernamesController.Visibility = Visibility.Collapsed;

				UsernameBorderContainer.CornerRadius = new CornerRadius(8);
				UsernameBorderContainer.BorderThickness = new Thickness(0);
			}

			private void AdjustLastUsernamesControllerOffsetY()
			{
				// This is the offset between the center of the window and the bottom of the username textbox

				double distanceBetweenCenterAndBottom = ActualHeight / 2 - BottomOverlay.ActualHeight - LastUsedUsernamesController.Height / 2 + Constants.CredentialsLinePadding;
				LastUsedUsernamesController.RenderTransform = new TranslateTransform(0, distanceBetweenCenterAndBottom);
			}

			public void Dispose()
			{
				// Only the timer is released here.
				DiaporamaTimer.SafeDispose();
			}
		#endregion

		#region LoginController
			public LoginController()
			{
				// Created first, because UpdateImages and the timer callback both lock on it.
				UpdateImageLock = new();

				// The timer callback posts the image change to the UI thread, because it replaces
				// the Grid's Background.
				DiaporamaTimer = new PeakTimer(LoginController.Constants.DiaporamaInterval, () => UIThreadHandler.Post(() => LoadCurrentBackgroundImage(animated: true)), true);
				LoginFlow = new LoginFlow(500f, 600f, nestUserSelectsCompany: false);
				InitLoginController();

				// UpdateImages fills BackgroundImagePaths before the first load indexes into it.
				UpdateImages();
				LoadCurrentBackgroundImage(false);
				DiaporamaTimer.Start();
			}
		#endregion

		#region BackgroundImages
			public void UpdateImages()
			{
				string[] postLoginImagesPaths = new string[0];

				string postLoginImagesFolder = FolderConstants.LoginImages;
				if (Directory.Exists(postLoginImagesFolder))
					postLoginImagesPaths = Directory.EnumerateFiles(postLoginImagesFolder).Where(f => Media.IsImage(f) && new FileInfo(f).Length > 0).ToArray();

				string commonImagesFolder = FolderConstants.CommonLoginImages;
				HasCommonLoginImage = false;
				string firstCommonImagePath = LoginController.Constants.LoginDefaultBackgroundPath;
				bool isNewCommonImage = false;
				if (Directory.Exists(commonImagesFolder))
				{
					// Only the first usable image in the common folder is used.
					string firstImage = Directory.EnumerateFiles(commonImagesFolder).FirstOrDefault(f => Media.IsImage(f) && new FileInfo(f).Length > 0);

					if (firstImage != null)
					{
						firstCommonImagePath = firstImage;
						HasCommonLoginImage = true;

						if (firstImage != PreviousFirstCommonImagePath)
							isNewCommonImage = true;

						PreviousFirstCommonImagePath = firstImage;
					}
				}

				lock (UpdateImageLock)
				{
					var oldCount = BackgroundImagePaths == null ? 0 : BackgroundImagePaths.Length;
					// Union puts the common image or default logo first and drops duplicates, so
					// index 0 is always that image.
					BackgroundImagePaths = new[] { firstCommonImagePath }.Union(postLoginImagesPaths).ToArray();
					int newCount = BackgroundImagePaths.Length;
					// The slideshow index is reset only when the first common image changed or the
					// number of images changed. Otherwise the rotation continues where it was.
					if (isNewCommonImage || oldCount != newCount)
						ReinitializeDiaporamaIndex();
				}
			}

			private void ReinitializeDiaporamaIndex()
			{
				// With a common image the slideshow starts on it. Otherwise it starts on a random
				// image anywhere in the list.
				BackgroundImageToDisplayIndex = HasCommonLoginImage ? 0 : new Random().Next(BackgroundImagePaths.Length);
			}
		#endregion

		#region Logic
			private void TrimUsernameTextField()
			{
				UsernameTextField.Text = UsernameTextField.Text.Trim();
			}
		#endregion
	}
}
