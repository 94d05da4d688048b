/*
 * Builds a popover that hosts a date picker, a time picker or both. The constructor makes a dark
 * grid, optionally with a top bar holding NA and Done buttons, and wraps the grid in a Popover.
 * Derived controllers then call CreateDatePicker and/or CreateTimePicker, place the resulting
 * controls in grid rows and may call InitBottomBar. Edits in the calendar or time box are merged
 * into the shared CurrentDateTime and reported through DateChanged, while button taps and key
 * releases are only forwarded as events for the owner to act on. ShowRelativeTo opens the popover
 * at the current month, and on dismissal typed time text is committed before Dismissed is raised.
 */
using Peak.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Color = System.Windows.Media.Color;
using PopoverConstants = UIUtilities.Popover.Constants;
using Resources = UIUtilities.Properties.Resources;

namespace UIUtilities.Editors
{
    public class BaseDateTimePickerController
    {
        public BaseDateTimePickerController(Size contentSize, bool withTopAndBottomBar)
        {
            // Height is the content height plus two bar heights when bars are requested; for
            // example, a date picker with bars gets 330 + 2 × 35 = 400. Both bar heights are
            // reserved here even though only the top bar is created here, because the bottom one
            // comes later from InitBottomBar.
            Content = new Grid { Background = new SolidColorBrush(PopoverConstants.BrokenBlack), Width = contentSize.Width, Height = contentSize.Height + (withTopAndBottomBar ? Constants.BarHeight * 2 : 0) };
            // Key releases anywhere inside the grid bubble up to this handler and are re-raised as
            // KeyUp with only the key.
            Content.KeyUp += (o, keyEventArgs) => KeyUp.Execute(keyEventArgs.Key);
            Popover = new Popover(Content);
            Popover.Dismissed += () =>
            {
                // TimePicker is null in date-only controllers, hence the null check. Committing
                // first applies time text still being typed to the value before listeners see
                // Dismissed.
                TimePicker?.CommitInput();
                Dismissed?.Invoke();
            };

            // The top bar occupies row 0, so with bars every picker row moves down by one; derived
            // classes choose their row indexes from the same flag.
            if (withTopAndBottomBar)
            {
                Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.BarHeight) });
                // LastChildFill is off so the Done button, added last, docks right instead of
                // stretching over the space between the two buttons.
                var panel = new DockPanel { LastChildFill = false };
                Content.AddChild(panel, 0);
                NAButton = new BasicButton(UIUtilities.Properties.Resources.NA) { BackgroundColor = PopoverConstants.BrokenBlack };
                NAButton.Tapped += _ => NAClicked.Execute();
                NAButton.HorizontalAlignment = HorizontalAlignment.Stretch;
                NAButton.Margin = new Thickness(Constants.SideMargin, 0, 0, 0);
                panel.AddChild(NAButton.Element, Dock.Left);
                ConfirmButton = new BasicButton(UIUtilities.Properties.Resources.Done) { BackgroundColor = PopoverConstants.BrokenBlack };
                ConfirmButton.Tapped += _ => Confirm.Execute();
                ConfirmButton.HorizontalAlignment = HorizontalAlignment.Stretch;
                ConfirmButton.VerticalAlignment = VerticalAlignment.Stretch;
                ConfirmButton.HorizontalTextAlignment = HorizontalAlignment.Right;
                ConfirmButton.Margin = new Thickness(0, 0, Constants.SideMargin, 0);
                panel.AddChild(ConfirmButton.Element, Dock.Right);
            }

            // This Auto row holds the first picker control: row 1 with bars, row 0 without.
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        /// <summary>
        /// Shared working value: the calendar handler writes the day into it, the time handler
        /// writes the time into it, and DateChanged reports the merged result.
        /// </summary>
        public DateTimeOffset CurrentDateTime { get; set; }

        private Popover Popover { get; }

        /// <summary>
        /// These are raised only from bar buttons, so NAClicked and Confirm need the top bar, and
        /// NowButtonClicked and ClearButtonClicked need InitBottomBar.
        /// </summary>
        public event Action NAClicked;
        public event Action NowButtonClicked;
        public event Action ClearButtonClicked;

        public event Action Confirm;

        public event Action<DateTimeOffset> DateChanged;

        protected BasicButton ConfirmButton { get; }
        protected BasicButton NowButton { get; set; }
        protected BasicButton ClearButton { get; set; }
        protected BasicButton NAButton { get; }
        protected Calendar DatePicker { get; set; }
        protected TimePicker TimePicker { get; set; }
        protected Border TimeBorder { get; set; }
        protected Grid Content { get; }

        /// <summary>
        /// Each derived controller overrides this; the base auto-property is not connected to the
        /// pickers.
        /// </summary>
        public virtual DateTimeOffset Date { get; set; }

        /// <summary>
        /// Meaningful only with the top bar: without it NAButton is null, the getter returns false
        /// and the setter does nothing. Hidden rather than Collapsed keeps the button's space in
        /// the bar.
        /// </summary>
        public bool ShowNA
        {
            get => NAButton?.Visibility == Visibility.Visible;
            set
            {
                if (NAButton != null)
                {
                    NAButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        public bool ShowConfirm
        {
            get => ConfirmButton?.Visibility == Visibility.Visible;
            set
            {
                if (ConfirmButton != null)
                {
                    ConfirmButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// ClearButton exists only after InitBottomBar has run; before that the getter returns
        /// false and the setter is ignored.
        /// </summary>
        public bool ShowClear
        {
            get => ClearButton?.Visibility == Visibility.Visible;
            set
            {
                if (ClearButton != null)
                    ClearButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public event Action Dismissed;
        public event Action<Key> KeyUp;


        protected void CreateDatePicker()
        {
            // The 2× ScaleTransform is a render transform, so layout still reserves only DateWidth
            // × DateHeight. Its centre x of 180 is half of DateWidth, so the enlarged calendar
            // grows evenly to both sides.
            DatePicker = new Calendar
            {
                IsTodayHighlighted = false,
                BorderThickness = new Thickness(0, 0, 0, 0),
                Width = Constants.DateWidth,
                Height = Constants.DateHeight,
                RenderTransform = new ScaleTransform(2, 2, 180, 1),
            };
            DatePicker.SelectedDatesChanged += CalendarSelectedDatesChanged;
            // Day buttons get a hand cursor through this style, which is assigned as the
            // calendar's day-button style.
            Style cs = new Style();
            cs.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
            Style buttonStyle = cs;
            DatePicker.CalendarDayButtonStyle = buttonStyle;
        }

        protected void CreateTimePicker(double width, Thickness margin)
        {
            // The spinner and drop-down are hidden, so the time is edited only as text in the
            // localized custom format.
            TimePicker = new TimePicker
            {
                Format = DateTimeFormat.Custom,
                FormatString = LocalizationSystem.TimeFormat,
                Width = width,
                Height = Constants.TimeHeight,
                FontSize = Constants.TimeFontSize,
                TextAlignment = TextAlignment.Center,
                ShowButtonSpinner = false,
                ShowDropDownButton = false,
                BorderThickness = new Thickness(0, 0, 0, 0),
                BorderBrush = new SolidColorBrush(PopoverConstants.BrokenBlack),
            };
            TimePicker.ValueChanged += TimePickerValueChanged;
            TimePicker.TouchUp += (s, e) =>
            {
                TouchKeyboardManager.ResizeWindowBeforeShowingKeyboard();
            };
            // Derived controllers place this border, not the TimePicker itself, into the grid; the
            // border carries the size and the margin.
            TimeBorder = new Border
            {
                Width = width,
                Height = Constants.TimeHeight,
                BorderBrush = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(1, 1, 1, 1),
                Margin = margin,
                CornerRadius = new CornerRadius(2),
                Child = TimePicker
            };
        }

        /// <summary>
        /// Appends a new row but places the bar at rowIndex, so callers must pass the index the new
        /// row receives (DatePickerController passes 2 after rows 0 and 1). Both buttons share one
        /// grid cell and are kept apart only by alignment: Today on the left and Clear on the
        /// right, or Clear alone and centred.
        /// </summary>
        protected virtual void InitBottomBar(int rowIndex, bool shouldShowNowButton = true)
        {
            Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.BarHeight) });
            var panel = new Grid();
            Content.AddChild(panel, rowIndex);
            ClearButton = new BasicButton(Resources.Clear) { BackgroundColor = PopoverConstants.BrokenBlack };
            ClearButton.Tapped += _ => ClearButtonClicked.Execute();
            ClearButton.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(ClearButton.Element);
            if (shouldShowNowButton)
            {
                NowButton = new BasicButton(Resources.Today) { BackgroundColor = PopoverConstants.BrokenBlack };
                NowButton.Tapped += _ => NowButtonClicked.Execute();
                NowButton.HorizontalAlignment = HorizontalAlignment.Left;
                NowButton.Margin = new Thickness(Constants.SideMargin, 0, 0, 0);
                panel.Children.Add(NowButton.Element);
                ClearButton.HorizontalAlignment = HorizontalAlignment.Right;
                ClearButton.HorizontalTextAlignment = HorizontalAlignment.Right;
                ClearButton.Margin = new Thickness(0, 0, Constants.SideMargin, 0);
            }
            else
            {
                ClearButton.HorizontalAlignment = HorizontalAlignment.Center;
                ClearButton.HorizontalTextAlignment = HorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// CurrentDateTime is set before SelectedDate because changing the selection raises
        /// SelectedDatesChanged, whose handler keeps the time of CurrentDateTime. In the other
        /// order, the DateChanged raised from that handler would carry the old time. DisplayDate
        /// and Month mode bring the chosen month into view even if the user had navigated
        /// elsewhere.
        /// </summary>
        protected void SetAndSelectDate(DateTimeOffset value)
        {
            CurrentDateTime = value;
            DatePicker.SelectedDate = value.DateTime;
            DatePicker.DisplayDate = value.DateTime;
            DatePicker.DisplayMode = CalendarMode.Month;
            DatePicker.Focus();
        }

        /// <summary>
        /// Replaces only the day of CurrentDateTime and keeps its time; if it held 14:30:15, any
        /// picked day yields that day at 14:30:15. Building from a DateTime of unspecified kind
        /// gives the result the local offset and drops milliseconds. A cleared selection changes
        /// nothing.
        /// </summary>
        private void CalendarSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DatePicker.SelectedDate != null)
            {
                CurrentDateTime = new DateTimeOffset(new DateTime(DatePicker.SelectedDate.Value.Date.Year,
                                                                  DatePicker.SelectedDate.Value.Date.Month,
                                                                  DatePicker.SelectedDate.Value.Date.Day,
                                                                  CurrentDateTime.Hour, CurrentDateTime.Minute, CurrentDateTime.Second));
                DateChanged.Execute(CurrentDateTime);
            }
        }

        /// <summary>
        /// Mirrors the calendar handler: it keeps the year, month and day of CurrentDateTime and
        /// takes the hour, minute and second from the time box. An empty time box is ignored.
        /// </summary>
        private void TimePickerValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (TimePicker.Value.HasValue)
            {
                CurrentDateTime = new DateTimeOffset(new DateTime(CurrentDateTime.Year, CurrentDateTime.Month, CurrentDateTime.Day,
                                                                  TimePicker.Value.Value.Hour, TimePicker.Value.Value.Minute, TimePicker.Value.Value.Second));
                DateChanged.Execute(CurrentDateTime);
            }
        }

        /// <summary>
        /// The anchor rectangle is passed as a function so the popover can compute it itself.
        /// Before showing, the calendar is moved back to the month of CurrentDateTime.
        /// </summary>
        public void ShowRelativeTo(Func<Rect> recalculateSize)
        {
           
            if (DatePicker!=null)
            {
                DatePicker.DisplayDate = CurrentDateTime.DateTime;
                DatePicker.DisplayMode = CalendarMode.Month;
            }
           
           
            Popover.ShowRelativeTo(recalculateSize, PopoverPosition.Above, PopoverPosition.Left);
        }

        public void Dismiss()
        {
            Popover.Dismiss(true);
        }

        /// <summary>
        /// Pixel sizes shared by all pickers; DateWidth also sets the popover width of the
        /// controllers that have a calendar.
        /// </summary>
        protected static class Constants
        {
            public const int TimeHeight = 60;
            public const int TimeWidthSolo = 200;
            public const int TimeWidthWithDate = 354;
            public const int TimeFontSize = 35;
            public const int DateWidth = 360;
            public const int DateHeight = 330;
            public const int SideMargin = 10;
            public const int BarHeight = 35;

            public static readonly Thickness DateTimePickerMargin = new Thickness(2, 5, 2, 2);
            public static readonly Thickness TimePickerMargin = new Thickness(4, 7, 4, 4);
        }
    }
}
