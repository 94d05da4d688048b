/*
 * Builds a white modal alert as a WPF grid with an optional large icon on the left, a scrollable
 * message, and up to two buttons in a row below the message. All layout is done in the constructor
 * from an AlertSettings instance, which stays available for later reads. Button taps call virtual
 * handlers. Each handler shows a busy indicator only when someone subscribes to the matching
 * event, then posts that event's execution through UIThreadHandler. It can also hide the modal
 * container afterwards, depending on the settings flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Peak.Tools;

namespace UIUtilities.Alerts
{
    public class AlertController : Grid, IDisposable
    {
        public AlertController(string title, string message, FontAwesomeIcon bigIcon) : this(new AlertSettings(title, message, bigIcon))
        {
        }

        public AlertController(AlertSettings settings) : base()
        {
            Background = new SolidColorBrush(Colors.White);
            AlertSettings = settings;

            // With no big icon, the first column shrinks to the normal margin (SpaceBetween, 20
            // pixels by default). Otherwise it is a fixed 125 pixels wide to hold the icon.
            var firstColumnWidth = settings.BigIcon == null ? settings.SpaceBetween : 125;
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(firstColumnWidth, GridUnitType.Pixel) });
            // The five columns are: icon or margin, left button (auto width), a star column that
            // absorbs the remaining width, right button (auto width), and the right margin.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(settings.SpaceBetween, GridUnitType.Pixel) });

            // The four rows are: message (auto height), spacing, a fixed 40-pixel button row, and
            // bottom spacing.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(settings.SpaceBetween, GridUnitType.Pixel) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Pixel) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(settings.SpaceBetween, GridUnitType.Pixel) });

            ScrollMessageText = new DraggableScrollViewer(Orientation.Vertical)
            {
                MaxHeight = 350
            };

            // The message scroll viewer spans the three middle columns, so its width runs from the
            // left button's column to the right button's column.
            this.AddChild(ScrollMessageText, 0, 1, 1, 3);

            MessageText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = settings.Message
            };

            // Bolding runs only for a non-null, non-empty TextInBold array. For example, an empty
            // array leaves the text plain.
            if (settings.TextInBold != null && settings.TextInBold.Length > 0)
            {
                MessageText.BoldText(settings.TextInBold);
            }

            MessageText.VerticalAlignment = VerticalAlignment.Center;
            MessageText.HorizontalAlignment = HorizontalAlignment.Left;
            MessageText.TextAlignment = TextAlignment.Justify;
            MessageText.FontSize = settings.MessageFontSize;
            MessageText.MaxWidth = settings.MessageMaxWidth;
            MessageText.Margin = new Thickness(0, settings.SpaceBetween, 0, 0);

            ScrollMessageText.Content = MessageText;

            // Show shadow when the number of letters is over 560
            if (settings.Message.Length > 560)
            {
                // The shadow is added to the same cell after the scroll viewer, so it is drawn on
                // top of the message.
                var shadow = new VerticalShadowForScrollView(ScrollMessageText, 50, 50, "WhiteShadow");
                this.AddChild(shadow, 0, 1, 1, 3);
            }

            LeftButton = new BasicButton(settings.LeftButtonText);
            LeftButton.Icon = settings.LeftButtonIcon;
            LeftButton.BackgroundColor = settings.LeftBackgroundColor;
            LeftButton.Tapped += _ => HandleLeftButtonTapped();
            LeftButton.Padding = new Thickness(40, 0, 40, 0);
            LeftButton.FontSize = settings.TextButtonFontSize;
            LeftButton.IconOffset = settings.IconButtonOffset;

            this.AddChild(LeftButton.Element, 2, 1, 1, 1);

            // An empty border with a minimum width of SpaceBetween keeps the two buttons apart
            // inside the stretching middle column.
            SpaceBetweenButtons = new()
            {
                MinWidth = settings.SpaceBetween
            };
            this.AddChild(SpaceBetweenButtons, 2, 2);
            RightButton = new BasicButton(settings.RightButtonText);
            RightButton.Icon = settings.RightButtonIcon;
            RightButton.BackgroundColor = settings.RightBackgroundColor;
            RightButton.Tapped += _ => HandleRightButtonTapped();
            RightButton.Padding = new Thickness(40, 0, 40, 0);
            RightButton.FontSize = settings.TextButtonFontSize;
            RightButton.IconOffset = settings.IconButtonOffset;

            this.AddChild(RightButton.Element, 2, 3, 1, 1);
            
            // Visibility.Hidden still reserves the button's layout space, so the remaining button
            // keeps its column position.
            if (!settings.ShowLeftButton)
            {
                LeftButton.Visibility = Visibility.Hidden;
            }

            if (!settings.ShowRightButton)
            {
                RightButton.Visibility = Visibility.Hidden;
            }

            Icon = new Decorator();
            
            if (settings.BigIcon != null)
            {
                Icon.SetIcon(settings.BigIcon, settings.BigIconSize, Colors.Black, iconOffset: settings.BigIconOffset);
            }
            
            Icon.VerticalAlignment = VerticalAlignment.Center;
            this.AddChild(Icon, 0, 0, 4, 1);

        }

        /// <summary>
        /// These parts are protected so that derived alerts can restyle them or use them from
        /// overridden tap handlers.
        /// </summary>
        protected TextBlock MessageText { get; }
        
        protected DraggableScrollViewer ScrollMessageText { get; }

        protected BasicButton LeftButton { get; }

        protected BasicButton RightButton { get; }

        protected Decorator Icon { get; }

        protected Border SpaceBetweenButtons { get; }

        /// <summary>
        /// The activity indicator appears only when a handler is subscribed. The event runs through
        /// UIThreadHandler.PostAsync, and only on success does it hide the modal, when
        /// HideModalAfterRightButtonClick is set. The handler always returns true.
        /// </summary>
        protected virtual bool HandleRightButtonTapped()
        {
            if (RightButtonTapped != null)
            {
                RightButton.ShowActivity();
            }
            
            Action lastUIAction = AlertSettings.HideModalAfterRightButtonClick ? ModalManagement.ModalContainer.Instance.HideModal : null;

            // Execute action
            _ = UIThreadHandler.PostAsync
            (
                action: async () => RightButtonTapped.Execute(),
                onSuccess: lastUIAction
            );

            return true;
        }

        /// <summary>
        /// This mirrors HandleRightButtonTapped for the left button and uses
        /// HideModalAfterLeftButtonClick to decide whether the modal closes.
        /// </summary>
        protected virtual bool HandleLeftButtonTapped()
        {
            if (LeftButtonTapped != null)
            {
                LeftButton.ShowActivity();
            }
            
            Action lastUIAction = AlertSettings.HideModalAfterLeftButtonClick ? ModalManagement.ModalContainer.Instance.HideModal : null;

            // Execute action
            _ = UIThreadHandler.PostAsync
            (
                action: async () => LeftButtonTapped.Execute(),
                onSuccess: lastUIAction
            );

            return true;
        }

        /// <summary>
        /// These events are raised from the tap handlers rather than directly, so subscribers run
        /// after the button shows its busy state.
        /// </summary>
        public event Action RightButtonTapped;

        public event Action LeftButtonTapped;

        /// <summary>
        /// This is assigned in the constructor. The handlers read the hide-after-click flags from
        /// it at tap time, so changing them later affects later taps.
        /// </summary>
        public AlertSettings AlertSettings { get; set; }

        public void Dispose()
        {
            
        }
    }
}
