using Obberio.Models;
using Peak.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UIUtilities;
using UIUtilities.Alerts;

namespace Obberio.Notification
{
    public class ConfirmationWithPasswordAndUserPermissionsController : ConfirmationWithPasswordController
    {
        public ConfirmationWithPasswordAndUserPermissionsController(AlertSettings alertSettings, Action<User, string> confirmationCallback, bool withReason = false,
            UserPermissions? requiredPermissions = null) : base(alertSettings, null)
        {
            ConfirmationCallback = confirmationCallback;
            RequiredPermissions = requiredPermissions;
            WithReason = withReason;

            InnerContent.Children.Clear();

            if (WithReason) 
            {
                ReasonLabel = new TextBlock()
                {
                    TextWrapping = TextWrapping.Wrap,
                    Width = Constants.LabelsWidth,
                    FontSize = Constants.LabelFontSize,
                    Text = Properties.Resources.ReasonLabel
                };

                InnerContent.Children.Add(ReasonLabel);

                ReasonTextBorder = new Border
                {
                    BorderBrush = Brushes.Red,
                    BorderThickness = new Thickness(3),
                    Visibility = Visibility.Hidden
                };

                ReasonText = new TextBoxWithPlaceholder(Properties.Resources.Reason);
                ReasonText.TextBox.KeyDown += (sender, args) =>
                {
                    if (ReasonTextBorder.Visibility != Visibility.Visible) 
                    { 
                        return;
                    }

                    ReasonText.BorderThickness = new Thickness(1);
                    ReasonTextBorder.Visibility = Visibility.Hidden;
                };

                Grid grid = new Grid { Margin = new Thickness(0, 5, 0, 10) };
                grid.AddChild(ReasonText);
                grid.AddChild(ReasonTextBorder);
                InnerContent.Children.Add(grid);
            }

            if (RequiredPermissions != null)
            {
                UsernameField = new BasicUsernameBox(Properties.Resources.Username);
                UsernameField.BorderBrush = Brushes.Black;
                UsernameField.KeyDown += (sender, args) =>
                {
                    if (args.Key == Key.Enter)
                    {
                        PasswordField.Focus();
                    }
                };             

                UsernameField.PreviewKeyDown += (sender, args) =>
                {
                    if (args.Key == Key.Tab)
                    {
                        PasswordField.Focus();
                    }
                };

                UsernameField.Margin = new Thickness(0, 0, 0, AlertSettings.SpaceBetween);
                InnerContent.Children.Add(UsernameField);
                if (ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions.HasPermissions(RequiredPermissions.Value))
                {
                    UsernameField.Username = ApplicationProvider.Instance.CurrentWorkspaceManager.User.Username;                
                }
            }

            PasswordField.Margin = new Thickness(0, 0, 0, AlertSettings.SpaceBetween);
            InnerContent.Children.Add(PasswordField);
        }

        private BasicUsernameBox UsernameField { get; }
        private UserPermissions? RequiredPermissions { get; }
        public bool WithReason { get; }
        private TextBlock? ReasonLabel { get; }
        private TextBoxWithPlaceholder ReasonText { get; }
        private Border ReasonTextBorder { get; }
        public string Reason => ReasonText.TextBox.Text;

        private Action<User, string> ConfirmationCallback { get; }

        public void FocusOnReasonField() => ReasonText?.Focus();

        protected override bool HandleRightButtonTapped() 
        {
            bool verifyPasswordAndReason()
            {
                if (WithReason && ReasonText != null && ReasonText.TextBox.Text.Trim().Length < Constants.MinReasonLength) 
                { 
                    Alert.ShowOk(Properties.Resources.Error, String.Format(Properties.Resources.ReasonDoesNotHaveMinimalContent,Constants.MinReasonLength), true);
                    ReasonText.BorderThickness = new Thickness(0);
                    ReasonTextBorder.Visibility = Visibility.Visible;
                    return false;
                }
                
                if(base.HandleRightButtonTapped())
                { 
                    ConfirmationCallback?.Execute(User, WithReason ? ReasonText.TextBox.Text : String.Empty);
                    return true;
                }
                return false;
            }
            
            if (RequiredPermissions == null)
            {
                return verifyPasswordAndReason();
            }
            User = LocalUserManager.Peek(UsernameField.Username.Trim());
            if (User != null)
            {
                if (User.Permissions.HasPermissions(RequiredPermissions.Value))
                {
                    return verifyPasswordAndReason();
                }
                Alert.ShowOk(Properties.Resources.Error, Properties.Resources.UserDoesNotHaveNecessaryPermissions, true);
                return false;

            }
            Alert.ShowOk(Properties.Resources.Error, Properties.Resources.BadUsernameOrPassword, true);
            return false;
        }

        public static class Constants
        {
            public const double LabelsWidth = 490;
            public const double LabelFontSize = 18;
            public const int MinReasonLength = 5;
        }
    }
}
