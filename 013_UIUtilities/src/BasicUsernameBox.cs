/*
 * Username input built from a BasicTextBox inside the rounded container, using the text box's own
 * placeholder and no border. Clicks and focus on the container are sent on to the text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UIUtilities
{
    public class BasicUsernameBox : BasicTextContainer
    {
        public BasicUsernameBox(string placeholder)
        {
            UsernameField = new BasicTextBox
            {
                TabShouldGoToNextElement = true,
                FontSize = 20,
                PlaceholderText = placeholder,
                BorderThickness = new Thickness(0),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            // Passes the inner box's key presses to this container's OnKeyDown.
            UsernameField.KeyDown += (sender, args) => OnKeyDown(args);
            Grid.AddChild(UsernameField);
        }

        private BasicTextBox UsernameField { get; }

        public string Username
        {
            get => UsernameField.Text;
            set => UsernameField.Text = value;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            UsernameField.Focus();
            // A click anywhere on the container focuses the field and then calls MoveCaretToEnd on
            // it.
            UsernameField.MoveCaretToEnd();
            base.OnMouseDown(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            UsernameField.Focus();
        }
    }
}
