/*
 * Shows a password input with gray placeholder text inside the rounded container from
 * BasicTextContainer. A PasswordBox and a TextBlock share the container's single grid cell. The
 * placeholder is attached after the field, so it is drawn over it. It is hidden by detaching it
 * from the grid and shown again by re-adding it. Focus entering the field hides the placeholder;
 * leaving it brings the placeholder back only when the password is empty or whitespace. Clicks on
 * the container or on the placeholder are sent on to the field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIUtilities
{
    public class BasicPasswordBox : BasicTextContainer
    {
        public BasicPasswordBox(string placeholder)
        {
            PasswordField = new PasswordBox()
            {
                FontSize = 20
            };
            // Selecting everything on focus means that typing replaces an existing password
            // instead of adding to it.
            PasswordField.GotFocus += (s, e) =>
            {
                HidePasswordPlaceholder();
                PasswordField.SelectAll();
            };
            PasswordField.LostFocus += (s, e) => { ShowPasswordPlaceholder(); };
            PasswordField.BorderThickness = new Thickness(0);
            PasswordField.VerticalContentAlignment = VerticalAlignment.Center;
            // Key presses in the inner field are passed to this container's OnKeyDown, so
            // overrides of that method see them.
            PasswordField.KeyDown += (sender, args) => OnKeyDown(args);
            Grid.AddChild(PasswordField);
            var mouseOverTrigger = new Trigger()
            {
                Property = IsMouseOverProperty,
                Setters = { new Setter(CursorProperty, Cursors.IBeam) },
                Value = true
            };
            PasswordPlaceholderBox = new TextBlock()
            {
                FontSize = 20,
                Style = new Style
                {
                    Triggers =
                    {
                        mouseOverTrigger
                    }
                }
            };
            PasswordPlaceholderBox.Text = placeholder;
            PasswordPlaceholderBox.Foreground = new SolidColorBrush(Colors.LightGray);
            PasswordPlaceholderBox.VerticalAlignment = VerticalAlignment.Center;
            // The placeholder lies over the field, so a click on it would land on the TextBlock;
            // this moves focus to the field instead.
            PasswordPlaceholderBox.PreviewMouseLeftButtonUp += (sender, e) => { PasswordField.Focus(); };
            Grid.AddChild(PasswordPlaceholderBox);
        }

        private PasswordBox PasswordField { get; }

        private TextBlock PasswordPlaceholderBox { get; }

        public string Password
        {
            get => PasswordField.Password;
            set
            {
                PasswordField.Password = value;
                // Tests the value stored after the assignment, so both null and a whitespace-only
                // password such as "  " leave the placeholder visible.
                if (string.IsNullOrWhiteSpace(PasswordField.Password))
                {
                    ShowPasswordPlaceholder();
                }
                else
                {
                    HidePasswordPlaceholder();
                }
            }
        }

        /// <summary>
        /// Keeps the field and the placeholder at the same size so the placeholder lines up with
        /// typed text.
        /// </summary>
        public double FontSize
        {
            get => PasswordField.FontSize;
            set
            {
                PasswordField.FontSize = value;
                PasswordPlaceholderBox.FontSize = value;
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            PasswordField.Focus();
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Does nothing unless the field already has focus; in that case it focuses the field again
        /// and makes sure the placeholder is detached.
        /// </summary>
        public void ReinitPasswordFocus()
        {
            if (PasswordField.IsFocused)
            {
                PasswordField.Focus();
                HidePasswordPlaceholder();
            }
        }

        public void Enable()
        {
            PasswordField.IsEnabled = true;
            IsEnabled = true;
        }

        public void Disable()
        {
            PasswordField.IsEnabled = false;
            IsEnabled = false;
        }

        /// <summary>
        /// The container is Focusable, so focus that lands on it, for example by tabbing, is handed
        /// on to the password field.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            PasswordField.Focus();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            ShowPasswordPlaceholder();
        }

        private void ShowPasswordPlaceholder()
        {
            // The Parent check stops the TextBlock being added a second time, since a WPF element
            // can have only one parent.
            if (string.IsNullOrWhiteSpace(PasswordField.Password) && PasswordPlaceholderBox.Parent == null)
            {
                Grid.Children.Add(PasswordPlaceholderBox);
            }
        }

        private void HidePasswordPlaceholder()
        {
            Grid.Children.Remove(PasswordPlaceholderBox);
        }
    }
}
