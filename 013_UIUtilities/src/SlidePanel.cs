/*
 * Builds a bottom-anchored panel that grows from a collapsed to an expanded height to reveal a
 * column of buttons. Tapping the caret zone calls Tapped, which runs Open or Close depending on
 * IsOpen, and both can animate or switch at once. The grid has a shadow row, a caret row filling
 * the rest of the collapsed height, and a star row that receives any height above that. With
 * collapsed 60 and expanded 350, the first rows are 10.5 and 49.5, and the star row is 0 closed
 * and 290 open.
 */
#nullable enable
using Peak.Tools;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UIUtilities
{
    public class SlidePanel : Grid
    {
        public static class Constants
        {
            public const string Name = "Slider";
            public const int ArrowSize = 20;
            public const double AnimationTime = 0.25;
            public const double ShadowHeight = 10.5;
        }

        public event Action? OnOpen;

        private double CollapsedHeight { get; }
        private double ExpandedHeight { get; }

        /// <summary>
        /// In animated mode this changes only when the animation's completion callback runs, so
        /// during an animation Tapped still sees the old value.
        /// </summary>
        public bool IsOpen { get; private set; }

        private Image TopShadow { get; }
        private Border InteractZone { get; }

        /// <summary>
        /// The caret is whatever SetIcon placed as the zone's child. Flipping its vertical scale
        /// between 1 and -1 turns it upside down while open.
        /// </summary>
        private UIElement CaretIcon => InteractZone.Child;
        private Border ButtonBorder { get; set; }
        private StackPanel ButtonPanel { get; }

        public SlidePanel(double width, double collapsedHeight, double expandedHeight)
        {
            Width = width;
            // The panel starts collapsed, matching IsOpen being false.
            Height = CollapsedHeight = collapsedHeight;
            ExpandedHeight = expandedHeight;

            Name = Constants.Name;
            VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            RowDefinitions.Add(new() { Height = new(Constants.ShadowHeight)});
            // Together the first two rows take exactly the collapsed height, leaving the star row
            // empty until Height grows.
            RowDefinitions.Add(new() { Height = new(collapsedHeight - Constants.ShadowHeight) });
            RowDefinitions.Add(new() { Height = new(1, GridUnitType.Star) });

            //shadow top
            TopShadow = new Image()
            {
                Source = new BitmapImage(new Uri("Images/BlackShadow_BottomToTop.png".ToResourceUri(typeof(SlidePanel).Assembly.GetName().Name))),
                Stretch = Stretch.Fill,
                Visibility = Visibility.Hidden
            };
            this.AddChild(TopShadow, 0);

            //draggable button with icon
            InteractZone = new Border()
            {
                Background = Brushes.Transparent
            };
            InteractZone.BindTapEvent(Tapped);
            InteractZone.Cursor = System.Windows.Input.Cursors.Hand;
            InteractZone.Padding = new() { Top = 6 };
            InteractZone.SetIcon(Fa.Solid.Caretup, Constants.ArrowSize, Colors.Black);
            this.AddChild(InteractZone, row: 1, rowSpan: 5); //largest span to keep the UI element on top, since the buttonpanel can become larger than the spans

            //animated caret icon
            CaretIcon.RenderTransform = new ScaleTransform(1, 1);
            // Scaling around the center makes the flip happen in place rather than about the top
            // edge.
            CaretIcon.RenderTransformOrigin = new(0.5, 0.5);

            //buttons border & panel
            ButtonBorder = new Border() { Background = Brushes.White, Margin = new(0, -10, 0, 0), Height = 290 };
            // The negative top margin pulls the white border 10 units up into the caret row.
            this.AddChild(ButtonBorder, row: 2, rowSpan: 4);

            ButtonPanel = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            ButtonBorder.Child = ButtonPanel;
        }

        public bool ContainsClick(MouseEventArgs e)
        {
            // The top shadow counts only while open, since it is hidden otherwise.
            return InteractZone.Contains(e) || ButtonBorder.Contains(e) || (IsOpen && TopShadow.Contains(e));
        }

        public void AddContentButton(BasicButton button)
        {
            // An element that already has a parent is skipped, since a WPF panel throws when given
            // a child that has one.
            if (button.Element.Parent == null)
            {
                ButtonPanel.Children.Add(button.Element);
            }
        }

        public void RemoveButtons()
        {
            ButtonPanel.Children.Clear();
        }

        private void Tapped()
        {
            if (IsOpen)
            {
                Close(true);
            }
            else
            {
                Open(true);
            }
        }

        public void Open(bool animated)
        {
            // OnOpen is raised before any visual change and on every call, even if the panel is
            // already open.
            OnOpen?.Invoke();

            TopShadow.Visibility = Visibility.Visible;
            InteractZone.Background = Brushes.White;

            if (animated)
            {
                // Caret flip, height growth and padding change all run for AnimationTime. Only the
                // padding animation sets IsOpen when it finishes.
                WpfAnimation.ScaleToY(Constants.AnimationTime, Constants.AnimationTime, CaretIcon, -1);
                WpfAnimation.AnimateDouble(Constants.AnimationTime, this, HeightProperty, ExpandedHeight, EasingFunctions.Sine);
                WpfAnimation.AnimateThickness(Constants.AnimationTime, InteractZone, Border.PaddingProperty, new Thickness { Bottom = 6 }, () => IsOpen = true);
            }
            else
            {
                CaretIcon.RenderTransform = new ScaleTransform(1, -1);
                InteractZone.Padding = new() { Bottom = 6 };
                Height = ExpandedHeight;

                IsOpen = true;
            }
        }

        public void Close(bool animated)
        {
            if (animated)
            {
                WpfAnimation.ScaleToY(Constants.AnimationTime, Constants.AnimationTime, CaretIcon, 1);
                WpfAnimation.AnimateDouble(Constants.AnimationTime, this, HeightProperty, CollapsedHeight, EasingFunctions.Sine);
                // Background and shadow stay until the shrink finishes, then are removed together
                // with setting IsOpen to false.
                WpfAnimation.AnimateThickness(Constants.AnimationTime, InteractZone, Border.PaddingProperty, new Thickness { Top = 6 }, () =>
                {
                    InteractZone.Background = Brushes.Transparent;
                    TopShadow.Visibility = Visibility.Hidden;

                    IsOpen = false;
                });
            }
            else
            {
                // The instant path applies at once the same end state the animated path reaches.
                CaretIcon.RenderTransform = new ScaleTransform(1, 1);
                InteractZone.Padding = new() { Top = 6 };
                Height = CollapsedHeight;
                InteractZone.Background = Brushes.Transparent;
                TopShadow.Visibility = Visibility.Hidden;

                IsOpen = false;
            }
        }
    }
}
