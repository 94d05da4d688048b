using Obberio.Models;
using Peak.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UIUtilities;
using UIUtilities.Alerts;

namespace Obberio.Notification
{
    public class ConfirmationWithPasswordController : AlertController
    {
        protected BasicPasswordBox PasswordField { get; }
        protected StackPanel InnerContent { get; set; }
        private Action<User> ConfirmationCallback { get; }
        protected User User { get; set; }

        public ConfirmationWithPasswordController(string requestBy, Action<User> confirmationCallback) :
            this(Properties.Resources.SignatureRequestTitle, string.Format(Properties.Resources.SignatureRequestMessage, requestBy, Environment.NewLine),
                Fa.Solid.Pentosquare, confirmationCallback)
        {
        }

        public ConfirmationWithPasswordController(string title, string message, FontAwesomeIcon bigIcon,
            Action<User> confirmationCallback) :
            this(new AlertSettings(title, message, bigIcon) { HideModalAfterRightButtonClick = true, HideModalAfterLeftButtonClick = true },
            confirmationCallback)
        {
        }

        public ConfirmationWithPasswordController(AlertSettings alertSettings, Action<User> confirmationCallback) : base(alertSettings)
        {
            ConfirmationCallback = confirmationCallback;

            // this is where we are going to add the rest of our controls
            InnerContent = new StackPanel();
            InnerContent.Orientation = Orientation.Vertical;

            RowDefinitions.Insert(2, new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            this.AddChild(InnerContent, 2, 1, 1, 3);

            PasswordField = new BasicPasswordBox(Properties.Resources.Password);
            PasswordField.BorderBrush = System.Windows.Media.Brushes.Black;
            PasswordField.KeyDown += (sender, args) =>
            {
                if (args.Key == Key.Enter)
                {
                    HandleRightButtonTapped();
                }
            };

            PasswordField.TouchUp += (s, e) => TouchKeyboardManager.ResizeWindowBeforeShowingKeyboard();

            PasswordField.Margin = new Thickness(0, 0, 0, AlertSettings.SpaceBetween);
            InnerContent.Children.Add(PasswordField);

            Grid.SetRow(RightButton.Element, 3);
            Grid.SetRow(LeftButton.Element, 3);
            Grid.SetRow(SpaceBetweenButtons, 3);
            Grid.SetRowSpan(Icon, Grid.GetRowSpan(Icon) + 1);

            User = ApplicationProvider.Instance.CurrentWorkspaceManager.User;
        }

        public void FocusOnPasswordField() => PasswordField.Focus();

        protected override bool HandleRightButtonTapped()
        {
            if (!PasswordHash.ValidatePassword(PasswordField.Password, User.Password))
            {
                Alert.ShowOk(Properties.Resources.Error, Properties.Resources.InvalidPassword, true);
                return false;
            }
            
            base.HandleRightButtonTapped();
            ConfirmationCallback?.Execute(User);
            return true;
        }
    }
}
