using UIUtilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using UIUtilities.Workspace;


namespace Obberio.Workspace
{
    /// <summary>
    /// A tile within a workspace that gives the user a timed chance to undo an action.
    /// </summary>
    public class UndoCard : Card
    {
        public UndoCard() : base(false)
        {
            Background = new SolidColorBrush()
            {
                Opacity = 0.25,
                Color = Colors.Black
            };

            #region Header

            ActionIcon = new Border()
            {
                Opacity = 0.3,
            };
            ActionIcon.SetIcon(Fa.Solid.Boxarchive, 270, Color.FromRgb(200, 200, 200));
            this.AddChild(ActionIcon);

            #endregion

            #region Container

            UndoContainer = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Width = 150
            };

            this.AddChild(UndoContainer);

            UndoText = new Label()
            {
                Content = Properties.Resources.Undo,
                FontSize = 35,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            UndoContainer.Children.Add(UndoText);

            // Right alignment makes the bar shrink toward its right edge as its width drops. It
            // starts hidden but still takes up its height in the panel.
            CountdownBar = new Border()
            {
                Height = UndoConstants.CountdownBarHeight,
                Width = UndoContainer.Width,
                Background = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Right,
                Visibility = Visibility.Hidden
            };
            UndoContainer.Children.Add(CountdownBar);

            #endregion
        }

        #region Private Properties

        /// <summary>
        /// Action icon shown when the card is displayed.
        /// </summary>
        private Border ActionIcon { get; set; }

        /// <summary>
        /// Bar used to indicate to user that time is running out.
        /// </summary>
        private Border CountdownBar { get; set; }

        /// <summary>
        /// Panel holding undo text and countdown bar.
        /// </summary>
        private StackPanel UndoContainer { get; set; }

        /// <summary>
        /// Label shown displaying the word 'Undo'.
        /// </summary>
        private Label UndoText { get; set; }

        #endregion

        #region Public Methods

        public override void Refresh()
        {
            //Nothing currently to refresh
        }

        /// <summary>
        /// Show the countdown bar at full width
        /// </summary>
        public void ShowTextAndCountdown()
        {
            // Restores the full width before showing, so each countdown starts from the full 150
            // pixels rather than wherever the last run left the bar.
            CountdownBar.Width = UndoContainer.Width;
            WpfAnimation.AnimateVisibility(0.3, CountdownBar, Visibility.Visible);
        }

        /// <summary>
        /// Animate the countdown bar before functionality is performed
        /// </summary>
        public void DoCountdownAnimation()
        {
            // Shrinks the bar from the container width to zero over the countdown duration. For
            // example, 150 pixels over 4 seconds is 37.5 pixels per second.
            WpfAnimation.AnimateDouble(UndoConstants.CountdownDuration, 0.3, CountdownBar, Border.WidthProperty, 0);
        }

        /// <summary>
        /// Stop animating  countdown bar and reset it to ensure it does not pop up next time replacing text ends
        /// </summary>
        public void ResetCountdown()
        {
            //Get rid of the width animation so that the bar doesn't pop back to previous width when hidden
            CountdownBar.BeginAnimation(Border.WidthProperty, null);
            // Hidden rather than Collapsed keeps the bar's height reserved in the panel, so the
            // Undo text does not shift when the bar appears or disappears.
            CountdownBar.Visibility = Visibility.Hidden;
        }

        #endregion

        #region Public Classes

        public static class UndoConstants
        {
            //How long (in seconds) it should take for the countdown bar to fill and completely shrink itself
            public const float CountdownDuration = 4;

            //height of the countdown bar in pixels
            public const float CountdownBarHeight = 8;
        }
    
        #endregion
    }
}
