/*
 * Shows an overlay text box of a modal, sized from a bound element plus margins, with a "Done"
 * button above a scrollable, word-wrapping TextBox and top and bottom scroll shadows. ShowModal
 * colours the text and cursor for read-only or editable mode, places the modal relative to the
 * bound element and shows it through the shared ModalContainer. Once showing has finished,
 * editable text gets keyboard focus. Confirm and DarkForegroundPressed are raised for the owner,
 * which reads Text and decides what to do. IsShown is set when showing starts and cleared only
 * after a completed hide.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Peak.Tools;

namespace UIUtilities.Editors
{
    public class MemoPopupBox : Border
    {
        #region Constants

        /// <summary>
        /// Hides any inherited Constants class so the layout values below are used.
        /// </summary>
        private new static class Constants
        {
            public const float TopBarHeight = 35;
            public const float TopBarHorizontalPadding = 7;
            public const int BarButtonItemFontSize = 17;
            public const int TextFontSize = 16;
            public const float TextViewOuterMargins = 50f;
            public const int ShadowHeight = 20;
            public const int ShadowHeightOffset = 1;
            public const int TextViewBorderWidth = 2;
        }

        #endregion

        public event Action Confirm;
        public event Action DarkForegroundPressed;
        private ModalManagement.Modal Modal { get; }
        private ScrollViewer ScrollView { get; }
        private TextBox TextView { get; }
        private VerticalShadowForScrollView Shadows { get; }
        private StackPanel Panel { get; }
        private BasicButton ConfirmButton { get; }
        private FrameworkElement BoundToElement { get; }
        /// <summary>
        /// Set true as soon as ShowModal runs and set false only in the HideModal completion
        /// callback.
        /// </summary>
        public bool IsShown { get; private set; }
        public bool ReadOnly { get => TextView.IsReadOnly; set => TextView.IsReadOnly = value; }

        #region Ctor

        /// <summary>
        /// Sizes the box from the bound element's current ActualHeight and ActualWidth, so the
        /// element must already be laid out to get a useful size.
        /// </summary>
        public MemoPopupBox(FrameworkElement boundToElement) : this(boundToElement, boundToElement.ActualHeight, boundToElement.ActualWidth)
        {
        }

        public MemoPopupBox(FrameworkElement boundToElement, double height, double width)
        {
            if (boundToElement == null)
            {
                throw new ArgumentNullException("boundToElement");
            }

            BoundToElement = boundToElement;

            // Adds the 50-unit margin on each side: an element 200 high and 300 wide gives a box
            // 300 high and 400 wide.
            Height = height + Constants.TextViewOuterMargins * 2;
            Width = width + Constants.TextViewOuterMargins * 2;
            Background = Brushes.Black;
            CornerRadius = new CornerRadius(5);

            // Top panel
            Panel = new StackPanel { };

            ConfirmButton = new BasicButton(Properties.Resources.Done);
            ConfirmButton.BackgroundColor = Colors.Transparent;
            ConfirmButton.IconSize = Constants.BarButtonItemFontSize;
            // The button raises the Confirm event; it does not change the text itself.
            ConfirmButton.Tapped += (BasicButton _) => Confirm.Execute();
            ConfirmButton.Margin = new Thickness(0, Constants.TopBarHorizontalPadding, Constants.TopBarHorizontalPadding - 1, Constants.TopBarHorizontalPadding);
            ConfirmButton.HorizontalTextAlignment = HorizontalAlignment.Right;
            ConfirmButton.VerticalAlignment = VerticalAlignment.Top;

            // ScrollView view containing a TextBox and 2 overlays with a Shadows to tell user they may scroll
            TextView = new TextBox();
            TextView.Background = Brushes.White;
            TextView.FontSize = Constants.TextFontSize;
            // Keeps the TextBox 12 units narrower than the box so it fits inside the border.
            TextView.MaxWidth = Width - 12;
            TextView.Padding = new Thickness(Constants.TextViewBorderWidth);
            TextView.TextWrapping = TextWrapping.Wrap;
            TextView.VerticalAlignment = VerticalAlignment.Bottom;

            ScrollView = new ScrollViewer();
            ScrollView.Content = TextView;
            // Leaves room for the top bar, its padding and the border: with Height 300 the scroll
            // area is 300 - 35 - 6 - 2 = 257.
            ScrollView.Height = Height - Constants.TopBarHeight - (Constants.TopBarHorizontalPadding - 1) - Constants.TextViewBorderWidth;
            ScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            ScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            // The TextBox is at least as tall as the scroll area, so short text still fills the
            // white area and the box stays clickable over its whole height.
            TextView.MinHeight = ScrollView.Height;

            Shadows = new VerticalShadowForScrollView(ScrollView, Constants.ShadowHeight, Constants.ShadowHeight);

            Grid grid = new Grid();
            grid.Children.Add(ScrollView);
            // The shadows go in the same grid cell as the scroll viewer, so they draw over the
            // text's top and bottom edges.
            grid.AddChild(Shadows, 0, 0);

            // Add all panels
            Panel.Children.Add(ConfirmButton.Element);
            Panel.Children.Add(grid);
            Child = Panel;

            Modal = new ModalManagement.Modal(this);
            Modal.IsRelativePosition = true;
            // Focus is deferred until showing has finished, because focusing earlier could act on
            // a box that is not yet displayed.
            Modal.FinishedShowing += ShowingEnded;
            Modal.OnDarkForegroundTapped += () => DarkForegroundPressed.Execute();
        }

        #endregion

        #region Public Methods

        public string Text
        {
            get
            {
                return TextView.Text;
            }

            set
            {
                TextView.Text = value;
                // Shadow visibility depends on whether the content overflows, so it is recomputed
                // whenever the text is replaced.
                Shadows.UpdateShadowVisibility();
            }
        }

        public void ShowModal()
        {
            if (ReadOnly)
            {
                TextView.Foreground = new SolidColorBrush(UIConstants.EditorValue.ReadonlyTextColor);
                TextView.Cursor = Cursors.Arrow;
            }
            else
            {
                TextView.Foreground = new SolidColorBrush(UIConstants.EditorValue.TextColor);
                TextView.Cursor = Cursors.IBeam;
            }
            // The offset is set just before showing, so the modal follows the bound element's
            // position at that moment.
            Modal.SetOffsetRelativeToElement(BoundToElement);
            IsShown = true;
            ModalManagement.ModalContainer.Instance.ShowModal(Modal);
        }

        public void HideModal()
        {
            // Hides only when this modal is the one on top; otherwise nothing happens and IsShown
            // stays true.
            if (ModalManagement.ModalContainer.Instance.CurrentModal != Modal)
            {
                return;
            }
            ModalManagement.ModalContainer.Instance.HideModal(() =>
                {
                    // Focus is removed only after the hide completes, so the hidden TextBox cannot
                    // take keyboard input.
                    TextView.Focusable = false;
                    IsShown = false;
                });
        }

        private void ShowingEnded()
        {
            // Read-only text is not focused, so no caret appears and the text cannot be changed.
            if (!ReadOnly)
            {
                TextView.Focusable = true;
                TextView.Focus();
            }
        }

        #endregion
    }
}
