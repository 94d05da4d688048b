/*
 * Builds a white grid form where the user plans an item's due date and time, an optional reminder
 * and, when the constructor allows it, a repeat rule. It converts between the editors and
 * DateTime?, Reminder and Repeat values. Callers load and read state through the DueDate, Reminder
 * and Repeat properties. Their setters fill the editors and show or hide the dependent rows, while
 * the value-changed and tap handlers keep that visibility in step as the user edits. The reminder
 * and repeat rows appear only once a due date exists, and clearing the due date wipes and hides
 * them. CanUnflip checks for half-filled or inconsistent input and flashes a border on each
 * offending editor.
 */
using FormCard;
using Peak.Tools;
using Obberio.Models.Planification;
using Obberio.Properties;
using System;
using System.Linq;
using UIUtilities;
using UIUtilities.Containers;
using UIUtilities.Editors;
using UIUtilities.Editors.Models;
using UIUtilities.ModelLinkers;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Grid = System.Windows.Controls.Grid;
using GridLength = System.Windows.GridLength;
using GridUnitType = System.Windows.GridUnitType;
using Panel = System.Windows.Controls.Panel;
using RowDefinition = System.Windows.Controls.RowDefinition;
using ColumnDefinition = System.Windows.Controls.ColumnDefinition;
using TextBlock = System.Windows.Controls.TextBlock;
using Orientation = System.Windows.Controls.Orientation;
using StackPanel = System.Windows.Controls.StackPanel;
using TextAlignment = System.Windows.TextAlignment;
using Thickness = System.Windows.Thickness;
using Visibility = System.Windows.Visibility;
using Border = System.Windows.Controls.Border;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace Obberio.Workspace
{
    /// <summary>
    /// Lays its content on eight auto-height rows over three columns: a fixed left margin of
    /// Constants.Border, a star column for labels and editors, and a fixed column of
    /// Constants.RemoveAllButtonSize for the clear buttons. From the top, the rows hold the header,
    /// the due label, the due editors, the reminder label, the reminder editors, the repeat label
    /// and the repeat choice. The last row is shared by the custom, weekday and end-of-month
    /// controls, which the repeat handlers reveal one at a time.
    /// </summary>
    public class PlanificationView : Grid
    {
        /// <summary>
        /// Sizes are in WPF device-independent units, and several are reused for unrelated
        /// dimensions, so changing one can resize more than its name suggests.
        /// </summary>
        public static class Constants
        {
            public static readonly Color EditableColor = Color.FromRgb(241, 244, 249);
            /// <summary>
            /// Alpha 190 of 255 makes the clear-button icons a slightly translucent black.
            /// </summary>
            public static readonly Color RemoveButtonColor = Color.FromArgb(190, 0, 0, 0);
            public static readonly Color NoRepeaterColor = Color.FromArgb(190, 130, 130, 130);
            public const int CaptionFont = 16;
            public const int BigImpactCaptionFont = 24;
            public const int DueTimeWidth = 85;
            public const int DueDateWidth = 165;
            /// <summary>
            /// Fixed height given to the whole grid in InitPlanificationView; the eight auto rows
            /// are laid out inside it.
            /// </summary>
            public const float Height = 415;
            public const float Width = 316;
            public const float Border = 20;
            /// <summary>
            /// Height of every editor row and also the width of the two integer editors, which
            /// makes those editors 40 by 40 squares.
            /// </summary>
            public const float LineHeight = 40;
            /// <summary>
            /// Width of the third grid column, and the base for the two unit pickers, whose width
            /// is 3.5 × 40 = 140.
            /// </summary>
            public const float RemoveAllButtonSize = 40;
            public const float EditorMargin = 5;
            /// <summary>
            /// Thickness of the border that an editor flashes when CanUnflip or the end-of-month
            /// toggle marks it.
            /// </summary>
            public const float WarningEdgesSize = 1;
            /// <summary>
            /// These keys are the stored choice values of RepeatEditor. The Repeat getter, the
            /// Repeat setter and HandleRepeatValueChanged all compare against these same constants,
            /// so each key must stay identical everywhere.
            /// </summary>
            public const string RepeatDailyKey = "daily";
            public const string RepeatWeeklyKey = "weekly";
            public const string RepeatMontlyKey = "montly";
            public const string RepeatYearlyKey = "yearly";
            public const string RepeatCustomKey = "custom";
            /// <summary>
            /// Placeholder text given to every editor.
            /// </summary>
            public const string Placeholder = "-";
        }

        /// <summary>
        /// The labels are created in InitPlanificationView, so they are null until it has run; the
        /// constructor calls it as its last step.
        /// </summary>
        public PeakLabel DueForLabel { get; set; }
        public PeakLabel RemindMeLabel { get; set; }
        public PeakLabel RepeatLabel { get; set; }
        /// <summary>
        /// Created only when the view cannot have a repeater and null otherwise, which is why the
        /// show and hide helpers branch on CanHaveRepeater before touching it.
        /// </summary>
        public PeakLabel RepeaterExternalWarning { get; set; }
        /// <summary>
        /// Colored band, 50 units high, across the top row.
        /// </summary>
        public Border BlueHeader { get; set; }

        /// <summary>
        /// Creates and wires every editor first, then calls InitPlanificationView to lay them out,
        /// because that method reads and sizes them. When canHaveRepeater is false, the repeat
        /// picker, the custom editors, the weekday selector, the end-of-month button and the
        /// remove-repeat button are never created and stay null. Every later use of them is
        /// therefore guarded by CanHaveRepeater.
        /// </summary>
        public PlanificationView(bool canHaveRepeater)
        {
            ActivityOverlay = new ActivityOverlay();
            CanHaveRepeater = canHaveRepeater;

            DueTimeEditor = new TimeEditor();
            DueTimeEditor.HorizontalMargin = Constants.EditorMargin;
            DueTimeEditor.BackgroundColor = Constants.EditableColor;
            DueTimeEditor.ModelLinker = new MemoryLinker<DateTimeNA>();
            // Both due editors report changes. Each handler fills the other half with the current
            // moment, so the DueDate getter, which needs both halves, does not stay null.
            DueTimeEditor.ValueChanged += HandleTimePickerValueChanged;
            DueTimeEditor.Placeholder = Constants.Placeholder;
            DueTimeEditor.ShowNA = false;

            DueDateEditor = new DateEditor();
            DueDateEditor.HorizontalMargin = Constants.EditorMargin;
            DueDateEditor.ModelLinker = new MemoryLinker<DateTimeNA>();
            DueDateEditor.BackgroundColor = Constants.EditableColor;
            DueDateEditor.ValueChanged += HandleDatePickerValueChanged;
            DueDateEditor.Placeholder = Constants.Placeholder;
            DueDateEditor.ShowNA = false;

            RemoveAllButton = new BasicButton();
            RemoveAllButton.Icon = Fa.Solid.Xmark;
            // Hidden until a due date exists; the DueDate setter and the picker handlers reveal
            // it.
            RemoveAllButton.View.Hidden = true;
            RemoveAllButton.IconSize = 20;
            RemoveAllButton.Tapped += HandleClearAllTapped;

            ReminderTimeEditor = new IntEditor();
            ReminderTimeEditor.HorizontalMargin = Constants.EditorMargin;
            ReminderTimeEditor.ModelLinker = new MemoryLinker<int?>();
            ReminderTimeEditor.BackgroundColor = Constants.EditableColor;
            ReminderTimeEditor.Placeholder = Constants.Placeholder;
            ReminderTimeEditor.MaximumNumberAllowed = 3;
            ReminderTimeEditor.ValueChanged += HandleReminderValueChanged;

            ReminderUnitEditor = new ComboEditor();
            // Choice keys are TimeUnit names, so the Reminder getter can turn the selected key
            // back into the enum with Enum.Parse. Year is not offered here, unlike in the custom
            // repeat units.
            ReminderUnitEditor.AddChoice(TimeUnit.Minute.ToString(), global::Obberio.Properties.Resources.MinuteBefore, null);
            ReminderUnitEditor.AddChoice(TimeUnit.Hour.ToString(), global::Obberio.Properties.Resources.HourBefore, null);
            ReminderUnitEditor.AddChoice(TimeUnit.Day.ToString(), global::Obberio.Properties.Resources.DayBefore, null);
            ReminderUnitEditor.AddChoice(TimeUnit.Week.ToString(), global::Obberio.Properties.Resources.WeekBefore, null);
            ReminderUnitEditor.AddChoice(TimeUnit.Month.ToString(), global::Obberio.Properties.Resources.MonthBefore, null);
            ReminderUnitEditor.HorizontalMargin = Constants.EditorMargin;
            ReminderUnitEditor.Placeholder = Constants.Placeholder;
            ReminderUnitEditor.BackgroundColor = Constants.EditableColor;
            ReminderUnitEditor.ModelLinker = new MemoryLinker<ComboModel>();
            // Both reminder editors share one handler, which only toggles the remove-reminder
            // button.
            ReminderUnitEditor.ValueChanged += HandleReminderValueChanged;
            ReminderUnitEditor.ShowScanner = false;

            RemoveReminderButton = new BasicButton();
            RemoveReminderButton.View.Hidden = true;
            RemoveReminderButton.Icon = Fa.Solid.Xmark;
            RemoveReminderButton.IconSize = 20;
            RemoveReminderButton.Tapped += HandleRemoveReminderTapped;

            // This branch is the only place that creates the repeat controls.
            if (CanHaveRepeater)
            {
                RepeatEditor = new ComboEditor();
                // Keys come from Constants so the Repeat getter and HandleRepeatValueChanged can
                // match them; the display text comes from resources.
                RepeatEditor.AddChoice(Constants.RepeatDailyKey, global::Obberio.Properties.Resources.Day, null);
                RepeatEditor.AddChoice(Constants.RepeatWeeklyKey, global::Obberio.Properties.Resources.Week, null);
                RepeatEditor.AddChoice(Constants.RepeatMontlyKey, global::Obberio.Properties.Resources.Month, null);
                RepeatEditor.AddChoice(Constants.RepeatYearlyKey, global::Obberio.Properties.Resources.Year, null);
                RepeatEditor.AddChoice(Constants.RepeatCustomKey, global::Obberio.Properties.Resources.Custom, null);
                RepeatEditor.HorizontalMargin = Constants.EditorMargin;
                RepeatEditor.BackgroundColor = Constants.EditableColor;
                RepeatEditor.Placeholder = Constants.Placeholder;
                RepeatEditor.ModelLinker = new MemoryLinker<ComboModel>();
                RepeatEditor.ValueChanged += HandleRepeatValueChanged;
                RepeatEditor.ShowScanner = false;

                CustomRepeatTimeEditor = new IntEditor();
                CustomRepeatTimeEditor.HorizontalMargin = Constants.EditorMargin;
                CustomRepeatTimeEditor.ModelLinker = new MemoryLinker<int?>();
                CustomRepeatTimeEditor.BackgroundColor = Constants.EditableColor;
                CustomRepeatTimeEditor.Placeholder = Constants.Placeholder;
                CustomRepeatTimeEditor.MaximumNumberAllowed = 3;
                // The custom editors, the weekday selector and the end-of-month button start
                // hidden. HandleRepeatValueChanged and the Repeat setter reveal the one that
                // matches the chosen repeat kind.
                CustomRepeatTimeEditor.MainView.Hidden = true;

                CustomRepeatPeriodicityEditor = new ComboEditor();
                CustomRepeatPeriodicityEditor.AddChoice(TimeUnit.Minute.ToString(), global::Obberio.Properties.Resources.MinutePluralizable, null);
                CustomRepeatPeriodicityEditor.AddChoice(TimeUnit.Hour.ToString(), global::Obberio.Properties.Resources.HourPluralizable, null);
                CustomRepeatPeriodicityEditor.AddChoice(TimeUnit.Day.ToString(), global::Obberio.Properties.Resources.DayPluralizable, null);
                CustomRepeatPeriodicityEditor.AddChoice(TimeUnit.Week.ToString(), global::Obberio.Properties.Resources.WeekPluralizable, null);
                CustomRepeatPeriodicityEditor.AddChoice(TimeUnit.Month.ToString(), global::Obberio.Properties.Resources.MonthPluralizable, null);
                CustomRepeatPeriodicityEditor.AddChoice(TimeUnit.Year.ToString(), global::Obberio.Properties.Resources.YearPluralizable, null);
                CustomRepeatPeriodicityEditor.HorizontalMargin = Constants.EditorMargin;
                CustomRepeatPeriodicityEditor.Placeholder = Constants.Placeholder;
                CustomRepeatPeriodicityEditor.BackgroundColor = Constants.EditableColor;
                CustomRepeatPeriodicityEditor.ModelLinker = new MemoryLinker<ComboModel>();
                CustomRepeatPeriodicityEditor.MainView.Hidden = true;
                CustomRepeatPeriodicityEditor.ShowScanner = false;

                RemoveRepeatButton = new BasicButton();
                RemoveRepeatButton.Icon = Fa.Solid.Xmark;
                RemoveRepeatButton.IconSize = 20;
                RemoveRepeatButton.View.Hidden = true;
                RemoveRepeatButton.Tapped += HandleRemoveRepeatTapped;

                DayOfWeekEditor = new SelectableDaysOfWeekView();
                DayOfWeekEditor.Hidden = true;

                // Its icon doubles as a checkbox: RefreshEndOfMonthEnabled swaps between the empty
                // and the checked square to mirror EndOfMonthEnabled.
                EndOfMonthButton = new BasicButton(global::Obberio.Properties.Resources.EndOfMonth);
                EndOfMonthButton.View.Hidden = true;
                EndOfMonthButton.Icon = Fa.Regular.Square;
                EndOfMonthButton.IconSize = 20;
                EndOfMonthButton.Tapped += ToggleEndOfMonth;
            }
            InitPlanificationView();
        }

        /// <summary>
        /// Adds the rows, columns and children to the grid and sizes the editors; the constructor
        /// calls it once, after every editor exists.
        /// </summary>
        public void InitPlanificationView()
        {
            RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto});
            RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto});
            RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto});
            RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto});
            RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto});
            RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto});
            RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto});

            // Left margin, then a star column that takes the remaining width for labels and
            // editors, then a fixed column for the clear buttons.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.Border) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.RemoveAllButtonSize) });

            Background = Brushes.White;
            Height = Constants.Height;

            BlueHeader = new()
            {
                Height = 50,
                Background = new System.Windows.Media.SolidColorBrush(FormCardConstants.HeaderBackgroundColor)
            };
            // The int.MaxValue span lets the header run across every column of row 0, because WPF
            // clamps a span larger than the column count.
            this.AddChild(BlueHeader, 0, 0, 1, int.MaxValue);

            DueForLabel = new PeakLabel
            {
                Content = global::Obberio.Properties.Resources.DueFor,
                FontSize = Constants.BigImpactCaptionFont,
                Padding = new(0),
                FontWeight = System.Windows.FontWeights.SemiBold,
                Margin = new(0, 10, 0, 10),
            };
            this.AddChild(DueForLabel, 1, 1);
            DueTimeEditor.FontSize = Constants.CaptionFont;
            DueTimeEditor.MainView.FrameworkElement.Margin = new Thickness(0, 0, Constants.EditorMargin, 0);
            DueTimeEditor.MainView.FrameworkElement.Width = Constants.DueTimeWidth;
            DueTimeEditor.MainView.FrameworkElement.Height = Constants.LineHeight;
            DueDateEditor.FontSize = Constants.CaptionFont;
            DueDateEditor.MainView.FrameworkElement.Width = Constants.DueDateWidth;
            DueDateEditor.MainView.FrameworkElement.Height = Constants.LineHeight;
            // The due date editor carries a hidden border. ShowDueDateEditorWarningEdges and
            // ShowDueDateEditorChangedEdges briefly reveal it in red or in black.
            DueDateEditor.BorderThickness = new Thickness(Constants.WarningEdgesSize);
            DueDateEditor.BorderBrush = Brushes.Red;
            DueDateEditor.BorderView.Visibility = Visibility.Hidden;
            // Time and date sit side by side in one cell of row 2, with the clear-all button in
            // the third column of the same row.
            var stackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { DueTimeEditor.MainView.FrameworkElement, DueDateEditor.MainView.FrameworkElement }
            };
            this.AddChild(stackPanel, 2, 1);
            RemoveAllButton.BackgroundColor = Colors.Transparent;
            RemoveAllButton.ForegroundColor = Constants.RemoveButtonColor;
            this.AddChild(RemoveAllButton.Element, 2, 2);

            RemindMeLabel = new PeakLabel
            {
                Content = global::Obberio.Properties.Resources.RemindMe,
                FontSize = Constants.CaptionFont,
                Padding = new(0),
                Margin = new(0, 30, 0, 10),
            };
            this.AddChild(RemindMeLabel, 3, 1);
            ReminderTimeEditor.FontSize = Constants.CaptionFont;
            ReminderTimeEditor.TextAlignment = TextAlignment.Left;
            ReminderTimeEditor.BorderThickness = new Thickness(Constants.WarningEdgesSize);
            ReminderTimeEditor.BorderBrush = Brushes.Red;
            ReminderTimeEditor.BorderView.Visibility = Visibility.Hidden;
            ReminderTimeEditor.MainView.FrameworkElement.Margin = new Thickness(0, 0, Constants.EditorMargin, 0);
            ReminderTimeEditor.MainView.FrameworkElement.Width = Constants.LineHeight;
            ReminderTimeEditor.MainView.FrameworkElement.Height = Constants.LineHeight;
            ReminderUnitEditor.FontSize = Constants.CaptionFont;
            ReminderUnitEditor.BorderThickness = new Thickness(Constants.WarningEdgesSize);
            ReminderUnitEditor.BorderBrush = Brushes.Red;
            ReminderUnitEditor.BorderView.Visibility = Visibility.Hidden;
            // 264 is used for the five-choice reminder and repeat pickers; the six-choice custom
            // periodicity picker gets 309.
            ReminderUnitEditor.PopoverHeight = 264;
            ReminderUnitEditor.MainView.FrameworkElement.Width = Constants.RemoveAllButtonSize * 3.5;
            ReminderUnitEditor.MainView.FrameworkElement.Height = Constants.LineHeight;
            var reminderPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { ReminderTimeEditor.MainView.FrameworkElement, ReminderUnitEditor.MainView.FrameworkElement }
            };
            this.AddChild(reminderPanel, 4, 1);
            RemoveReminderButton.BackgroundColor = Colors.Transparent;
            RemoveReminderButton.ForegroundColor = Constants.RemoveButtonColor;
            this.AddChild(RemoveReminderButton.Element, 4, 2);

            RepeatLabel = new PeakLabel
            {
                Content = global::Obberio.Properties.Resources.RepeatEvery,
                FontSize = Constants.CaptionFont,
                Padding = new(0),
                Margin = new(0, 20, 0, 10),
            };
            this.AddChild(RepeatLabel, 5, 1);
            // Without a repeater, row 6 shows an explanation label instead of the repeat picker.
            if (!CanHaveRepeater)
            {
                RepeaterExternalWarning = new PeakLabel
                {
                    Content = global::Obberio.Properties.Resources.NoRepeatExplanation
                };
                this.AddChild(RepeaterExternalWarning, 6, 1);
            }
            else
            {
                RepeatEditor.MainView.FrameworkElement.Width = 185;
                RepeatEditor.MainView.FrameworkElement.Height = Constants.LineHeight;
                RepeatEditor.MainView.FrameworkElement.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                RepeatEditor.HorizontalMargin = Constants.EditorMargin;
                RepeatEditor.FontSize = Constants.CaptionFont;
                RepeatEditor.PopoverHeight = 264;
                // Repeat picker in row 6, with its remove button placed in column 2 of the same
                // row further down.
                this.AddChild(RepeatEditor.MainView.FrameworkElement, 6, 1);

                CustomRepeatTimeEditor.FontSize = Constants.CaptionFont;
                CustomRepeatTimeEditor.TextAlignment = TextAlignment.Left;
                CustomRepeatTimeEditor.BorderThickness = new Thickness(Constants.WarningEdgesSize);
                CustomRepeatTimeEditor.BorderBrush = Brushes.Red;
                CustomRepeatTimeEditor.BorderView.Visibility = Visibility.Hidden;
                CustomRepeatTimeEditor.MainView.FrameworkElement.Margin = new Thickness(0, 0, Constants.EditorMargin, 0);
                CustomRepeatTimeEditor.MainView.FrameworkElement.Width = Constants.LineHeight;
                CustomRepeatTimeEditor.MainView.FrameworkElement.Height = Constants.LineHeight;
                CustomRepeatPeriodicityEditor.FontSize = Constants.CaptionFont;
                CustomRepeatPeriodicityEditor.BorderThickness = new Thickness(Constants.WarningEdgesSize);
                CustomRepeatPeriodicityEditor.BorderBrush = Brushes.Red;
                CustomRepeatPeriodicityEditor.BorderView.Visibility = Visibility.Hidden;
                CustomRepeatPeriodicityEditor.PopoverHeight = 309;
                CustomRepeatPeriodicityEditor.MainView.FrameworkElement.Width = Constants.RemoveAllButtonSize * 3.5;
                CustomRepeatPeriodicityEditor.MainView.FrameworkElement.Height = Constants.LineHeight;
                var customRepeatPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children = { CustomRepeatTimeEditor.MainView.FrameworkElement, CustomRepeatPeriodicityEditor.MainView.FrameworkElement }
                };
                // Row 7 holds three overlapping controls: this custom count and unit panel, the
                // weekday selector and the end-of-month button. The latter two span to the last
                // column.
                this.AddChild(customRepeatPanel, 7, 1);

                RemoveRepeatButton.BackgroundColor = Colors.Transparent;
                RemoveRepeatButton.ForegroundColor = Constants.RemoveButtonColor;
                this.AddChild(RemoveRepeatButton.Element, 6, 2);

                DayOfWeekEditor.Margin = new Thickness(0, Constants.EditorMargin * 2, 0, 0);
                this.AddChild(DayOfWeekEditor, 7, 1, 1, int.MaxValue);

                EndOfMonthButton.FontSize = Constants.CaptionFont;
                EndOfMonthButton.BackgroundColor = Colors.Transparent;
                EndOfMonthButton.ForegroundColor = Colors.Black;
                EndOfMonthButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                EndOfMonthButton.IconOffset = new Thickness(0, 0, Constants.EditorMargin - 2, 0);
                EndOfMonthButton.Margin = new(0, Constants.EditorMargin* 2, 0, 0);
                this.AddChild(EndOfMonthButton.Element, 7, 1, 1, int.MaxValue);
            }
        }


        #region Private properties
        /// <summary>
        /// Set once in the constructor; nothing else in this class changes it.
        /// </summary>
        bool CanHaveRepeater { get; set; }

        BasicButton RemoveAllButton { get; set; }
        TimeEditor DueTimeEditor { get; set; }
        DateEditor DueDateEditor { get; set; }

        BasicButton RemoveReminderButton { get; set; }
        IntEditor ReminderTimeEditor { get; set; }
        ComboEditor ReminderUnitEditor { get; set; }

        BasicButton RemoveRepeatButton { get; set; }
        ComboEditor RepeatEditor { get; set; }
        SelectableDaysOfWeekView DayOfWeekEditor { get; set; }
        BasicButton EndOfMonthButton { get; set; }
        /// <summary>
        /// True when a monthly repeat should fall on the last day of each month. In that case the
        /// Repeat getter returns CustomRepeat(-1, Month) instead of Monthly, and CanUnflip requires
        /// the due date to be the last day of its month. It is reset to false whenever the repeat
        /// kind changes or is removed.
        /// </summary>
        bool EndOfMonthEnabled { get; set; }
        IntEditor CustomRepeatTimeEditor { get; set; }
        ComboEditor CustomRepeatPeriodicityEditor { get; set; }

        ActivityOverlay ActivityOverlay { get; set; }

        #endregion

        #region Public properties
        public DateTime? DueDate
        {
            get
            {
                // Both halves are required; a date without a time, or a time without a date,
                // yields null.
                if (DueTimeEditor.Value == null || DueDateEditor.Value == null) return null;
                // Takes year, month and day from the date editor and only hour and minute from the
                // time editor, drops the seconds and marks the result Local. Example: the date
                // editor on the 5th and the time editor at 14:37:22 give the 5th at 14:37:00.
                return new(DueDateEditor.Value.Date.Year, DueDateEditor.Value.Date.Month, DueDateEditor.Value.Date.Day, DueTimeEditor.Value.Date.Hour, DueTimeEditor.Value.Date.Minute, 0, DateTimeKind.Local);
            }
            // Setting null clears both editors and also wipes and hides the reminder and repeat
            // rows, so later reads of Reminder and Repeat return null. Setting a value fills both
            // editors from the same DateTime and reveals those rows.
            set
            {
                if (!value.HasValue)
                {
                    DueTimeEditor.Value = null;
                    DueDateEditor.Value = null;
                    RemoveAllButton.View.Hidden = true;
                    HideReminderAndRepeat();
                    return;
                }
                DueDateEditor.Value = new(value.Value.Date);
                DueTimeEditor.Value = new(value.Value);
                RemoveAllButton.View.Hidden = false;
                ShowReminderAndRepeat();
            }
        }

        public Reminder Reminder
        {
            get
            {
                // Returns null unless both the number and a selected unit exist. The unit key is a
                // TimeUnit name registered in the constructor, so Enum.Parse turns it back into
                // the enum.
                if (ReminderTimeEditor.Value == null || ReminderUnitEditor.Value == null || !ReminderUnitEditor.Value.Any())
                {
                    return null;
                }
                return new Reminder
                {
                    Time = ReminderTimeEditor.Value.Value,
                    Unit = Enum.Parse<TimeUnit>(ReminderUnitEditor.Value.First())
                };
            }
            set
            {
                // Null clears both halves and hides the remove button. It does not hide the
                // reminder editors themselves, because their visibility follows the due date.
                if(value == null)
                {
                    ReminderTimeEditor.Value = null;
                    ReminderUnitEditor.Value = null;
                    RemoveReminderButton.View.Hidden = true;
                    return;
                }
                ReminderTimeEditor.Value = value.Time;
                // The unit is stored as a one-element selection keyed by the enum name, matching
                // the keys the constructor registered.
                ReminderUnitEditor.Value = new(new[] { value.Unit.ToString() });
                RemoveReminderButton.View.Hidden = false;
            }
        }
        
        public Repeat Repeat
        {
            get
            {
                // Null when repeats are disabled or nothing is chosen; only the first selected key
                // counts.
                if (!CanHaveRepeater || RepeatEditor.Value == null || !RepeatEditor.Value.Any())
                {
                    return null;
                }
                var repeatKey = RepeatEditor.Value.First();
                if(repeatKey == Constants.RepeatYearlyKey)
                {
                    return new Yearly();
                }
                else if(repeatKey == Constants.RepeatWeeklyKey)
                {
                    return new Weekly();
                }
                else if(repeatKey == Constants.RepeatMontlyKey)
                {
                    // An end-of-month monthly repeat is encoded as CustomRepeat with Time -1 and
                    // Unit Month. The setter recognises that same pair and maps it back to the
                    // monthly choice with the option checked.
                    if(EndOfMonthEnabled)
                    {
                        return new CustomRepeat(-1, TimeUnit.Month);
                    }
                    return new Monthly();
                }
                else if(repeatKey == Constants.RepeatDailyKey)
                {
                    // A daily repeat with no weekday picked reads as no repeat at all; CanUnflip
                    // flags this case with a warning instead.
                    if(!DayOfWeekEditor.SelectedDays.Any())
                    {
                        return null;
                    }
                    var daily = new Daily();
                    // The new Daily's day list is emptied before copying, so it ends up holding
                    // exactly the selector's days.
                    daily.DaysOfWeek.Clear();
                    daily.DaysOfWeek.AddRange(DayOfWeekEditor.SelectedDays);
                    return daily;
                }
                else if(repeatKey == Constants.RepeatCustomKey)
                {
                    // A custom repeat needs both a count and a unit; without them the getter
                    // returns null.
                    if(!CustomRepeatTimeEditor.HasValue() || !CustomRepeatPeriodicityEditor.HasValue())
                    {
                        return null;
                    }
                    return new CustomRepeat(CustomRepeatTimeEditor.Value.Value, Enum.Parse<TimeUnit>(CustomRepeatPeriodicityEditor.Value.First()));
                }
                // Any key other than the five constants throws.
                throw new NotImplementedException();
            }
            // Starts from a clean state by clearing the weekday selection and turning end-of-month
            // off. The matching branch then sets the picker value and marks its own sub-control
            // visible. Visibility is applied once at the end, so every control not chosen ends up
            // hidden.
            set
            {
                // Each flag defaults to hidden; only the branch for the incoming repeat kind flips
                // its own flag.
                var dayOfWeekEditorHidden = true;
                var customHidden = true;
                var endOfMonthButtonHidden = true;
                // Returns before touching any repeat control, since none of them were created when
                // repeats are disabled.
                if (!CanHaveRepeater) return;
                DayOfWeekEditor.UnSelectAllDays();
                EndOfMonthEnabled = false;
                if (value == null)
                {
                    RepeatEditor.Value = null;
                    CustomRepeatTimeEditor.Value = null;
                    CustomRepeatPeriodicityEditor.Value = null;
                }
                else
                {
                    RemoveRepeatButton.View.Hidden = false;
                    if(value is Yearly)
                    {
                        RepeatEditor.Value = new(new[] { Constants.RepeatYearlyKey });
                    }
                    else if(value is Monthly)
                    {
                        RepeatEditor.Value = new(new[] { Constants.RepeatMontlyKey });
                        // The flag was just reset, so a plain Monthly shows the empty box.
                        RefreshEndOfMonthEnabled();
                        endOfMonthButtonHidden = false;
                    }
                    else if(value is Weekly)
                    {
                        RepeatEditor.Value = new(new[] { Constants.RepeatWeeklyKey });
                    }
                    else if(value is Daily daily)
                    {
                        RepeatEditor.Value = new(new[] { Constants.RepeatDailyKey });
                        DayOfWeekEditor.SelectDays(daily.DaysOfWeek);
                        dayOfWeekEditorHidden = false;
                    }
                    else if(value is CustomRepeat custom)
                    {
                        // This is the -1 Month pair that the getter produces for end-of-month; any
                        // other CustomRepeat goes to the custom editors.
                        if (custom.Time == -1 && custom.Unit == TimeUnit.Month)
                        {
                            RepeatEditor.Value = new(new[] { Constants.RepeatMontlyKey });
                            EndOfMonthEnabled = true;
                            RefreshEndOfMonthEnabled();
                            endOfMonthButtonHidden = false;
                        }
                        else
                        {
                            RepeatEditor.Value = new(new[] { Constants.RepeatCustomKey });
                            CustomRepeatTimeEditor.Value = custom.Time;
                            CustomRepeatPeriodicityEditor.Value = new(new[] { custom.Unit.ToString() });
                            // Only the periodicity editor's visibility follows this flag.
                            // CanUnflip uses that editor's visibility to decide whether custom
                            // input must be validated.
                            customHidden = false;
                        }
                    }
                }
                DayOfWeekEditor.Hidden = dayOfWeekEditorHidden;
                CustomRepeatPeriodicityEditor.MainView.Hidden = customHidden;
                EndOfMonthButton.View.Hidden = endOfMonthButtonHidden;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Validates the visible inputs and returns false if any is incomplete. It runs every check
        /// instead of stopping at the first failure, so each offending editor flashes its border in
        /// the same call.
        /// </summary>
        public bool CanUnflip()
        {
            var result = true;
            // A visible weekday selector with no day picked fails, and the selector shows its own
            // warning.
            if (CanHaveRepeater && !DayOfWeekEditor.Hidden && !DayOfWeekEditor.SelectedDays.Any())
            {
                DayOfWeekEditor.ShowWarning();
                result = false;
            }
            if(CanHaveRepeater)
            {
                // Custom input is checked only while the periodicity editor is visible. A count of
                // null or 0 fails, and so does a missing unit.
                if(!CustomRepeatPeriodicityEditor.MainView.Hidden)
                {
                    if(CustomRepeatTimeEditor.Value == null || CustomRepeatTimeEditor.Value == 0)
                    {
                        ShowCustomRepeatTimeEditorWarningEdges();
                        result = false;
                    }
                    if(CustomRepeatPeriodicityEditor.Value == null)
                    {
                        ShowCustomRepeatPeriodicityEditorWarningEdges();
                        result = false;
                    }
                }
                else if(Repeat is CustomRepeat custom && custom.Unit == TimeUnit.Month && EndOfMonthEnabled)
                {
                    // The due date must already sit on the last day of its month. DateTime
                    // equality compares ticks and ignores Kind, and DueDate has zero seconds. So a
                    // due date on the 30th of a 30-day month at 09:15 matches its own month end,
                    // while the 29th fails.
                    if(!DueDate.HasValue || DueDate != GetLastDateTimeOfTheMonth(DueDate))
                    {
                        ShowDueDateEditorWarningEdges();
                        result = false;
                    }
                }
            }
            // Reminder checks apply only while the reminder row is visible, which is once a due
            // date exists. A reminder with exactly one of its two halves filled fails; both empty
            // or both filled pass.
            if (!ReminderUnitEditor.MainView.Hidden)
            {
                if(ReminderTimeEditor.Value == null && ReminderUnitEditor.Value != null)
                {
                    ShowTimeEditorWarningEdges();
                    result = false;
                }
                else if(ReminderUnitEditor.Value == null && ReminderTimeEditor.Value != null)
                {
                    ShowUnitEditorWarningEdges();
                    result = false;
                }
            }
            return result;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Clears the values as well as hiding the controls. A due date that is removed and then
        /// added again therefore starts with no reminder and no repeat.
        /// </summary>
        private void HideReminderAndRepeat()
        {
            ReminderTimeEditor.Value = null;
            ReminderTimeEditor.MainView.Hidden = true;
            ReminderUnitEditor.Value = null;
            ReminderUnitEditor.MainView.Hidden = true;
            RepeatLabel.Hidden = true;
            RemindMeLabel.Hidden = true;
            RemoveReminderButton.View.Hidden = true;
            if (CanHaveRepeater)
            {
                RepeatEditor.Value = null;
                RepeatEditor.MainView.Hidden = true;
                RemoveRepeatButton.View.Hidden = true;
                DayOfWeekEditor.UnSelectAllDays();
                DayOfWeekEditor.Hidden = true;
                CustomRepeatTimeEditor.Value = null;
                CustomRepeatTimeEditor.MainView.Hidden = true;
                CustomRepeatPeriodicityEditor.Value = null;
                CustomRepeatPeriodicityEditor.MainView.Hidden = true;
                EndOfMonthEnabled = false;
                EndOfMonthButton.View.Hidden = true;
            }
            else
            {
                RepeaterExternalWarning.Hidden = true;
            }
        }
        /// <summary>
        /// Reveals only the top-level reminder and repeat controls and leaves values untouched. The
        /// custom, weekday and end-of-month controls keep their state, because their visibility
        /// depends on the chosen repeat kind.
        /// </summary>
        private void ShowReminderAndRepeat()
        {
            ReminderTimeEditor.MainView.Hidden = false;
            ReminderUnitEditor.MainView.Hidden = false;
            if (CanHaveRepeater)
            {
                RepeatEditor.MainView.Hidden = false;
            }
            else
            {
                RepeaterExternalWarning.Hidden = false;
            }
            RepeatLabel.Hidden = false;
            RemindMeLabel.Hidden = false;
        }

        /// <summary>
        /// Has the same effect as setting DueDate to null, triggered by the clear-all button.
        /// </summary>
        private void HandleClearAllTapped(BasicButton obj)
        {
            DueDateEditor.Value = null;
            DueTimeEditor.Value = null;
            RemoveAllButton.View.Hidden = true;
            HideReminderAndRepeat();
        }

        /// <summary>
        /// Clears the repeat choice and every repeat sub-control, which is the same set
        /// HandleRepeatValueChanged resets, and hides its own button.
        /// </summary>
        private void HandleRemoveRepeatTapped(BasicButton obj)
        {
            RepeatEditor.Value = null;
            DayOfWeekEditor.UnSelectAllDays();
            DayOfWeekEditor.Hidden = true;
            CustomRepeatTimeEditor.Value = null;
            CustomRepeatTimeEditor.MainView.Hidden = true;
            CustomRepeatPeriodicityEditor.Value = null;
            CustomRepeatPeriodicityEditor.MainView.Hidden = true;
            RemoveRepeatButton.View.Hidden = true;
            EndOfMonthEnabled = false;
            EndOfMonthButton.View.Hidden = true;
        }

        /// <summary>
        /// Flips the end-of-month flag and moves the due date to match. Turning it on moves the
        /// current due date, or now if none is set, to the last day of its month at the same time
        /// of day. Turning it off resets the due date to the current moment. Setting DueDate also
        /// reveals the reminder and repeat rows. The black flash marks the changed date, and the
        /// icon is refreshed last to reflect the new flag.
        /// </summary>
        private void ToggleEndOfMonth(BasicButton obj)
        {
            EndOfMonthEnabled = !EndOfMonthEnabled;
            var dateToUpdate = DueDate ?? DateTime.Now;
            DueDate = EndOfMonthEnabled ? GetLastDateTimeOfTheMonth(dateToUpdate) : DateTime.Now;
            ShowDueDateEditorChangedEdges();
            RefreshEndOfMonthEnabled();
        }
        private void RefreshEndOfMonthEnabled()
        {
            EndOfMonthButton.Icon = EndOfMonthEnabled ? Fa.Regular.Squarecheck : Fa.Regular.Square;
        }
        /// <summary>
        /// Replaces the day with DateTime.DaysInMonth for that year and month and keeps hour,
        /// minute and second; a null input gives a null result. Example: the 10th of February in a
        /// leap year at 09:15 becomes the 29th at 09:15. The result has Unspecified kind.
        /// </summary>
        private DateTime? GetLastDateTimeOfTheMonth(DateTime? dateTime)
        {
            if(dateTime != null)
            {
                var unPackedDate = dateTime.Value;
                return new DateTime(unPackedDate.Year, unPackedDate.Month, DateTime.DaysInMonth(unPackedDate.Year, unPackedDate.Month), unPackedDate.Hour, unPackedDate.Minute, unPackedDate.Second);
            }
            return null;
        }
        private void HandleRemoveReminderTapped(BasicButton obj)
        {
            ReminderTimeEditor.Value = null;
            ReminderUnitEditor.Value = null;
            RemoveReminderButton.View.Hidden = true;
        }
        /// <summary>
        /// Acts only when a date is present. It reveals the clear-all button and the dependent rows
        /// and fills a missing time with now so DueDate is not null. It then flashes a red warning
        /// if an end-of-month repeat is active but the chosen date is not the last day of its
        /// month.
        /// </summary>
        private void HandleDatePickerValueChanged()
        {
            if(DueDateEditor.Value != null)
            {
                RemoveAllButton.View.Hidden = false;
                ShowReminderAndRepeat();
                if(DueTimeEditor.Value == null)
                {
                    DueTimeEditor.Value = new(DateTime.Now);
                }
                // The time was filled just above, so DueDate has a value to compare here.
                if(Repeat is CustomRepeat && EndOfMonthEnabled && DueDate != GetLastDateTimeOfTheMonth(DueDate))
                {
                    ShowDueDateEditorWarningEdges();
                }
            }
        }
        /// <summary>
        /// Mirror of the date handler: a missing date is filled from the current moment, so DueDate
        /// becomes non-null once a time is picked.
        /// </summary>
        private void HandleTimePickerValueChanged()
        {
            if(DueTimeEditor.Value != null)
            {
                RemoveAllButton.View.Hidden = false;
                ShowReminderAndRepeat();
                if (DueDateEditor.Value == null)
                {
                    DueDateEditor.Value = new(DateTime.Now);
                }
            }
        }
        /// <summary>
        /// Resets every repeat sub-control and the end-of-month flag, then reveals only the one
        /// that belongs to the new choice. That is the weekday selector for daily, the count and
        /// unit for custom, and the end-of-month button for monthly. Yearly and weekly reveal
        /// nothing extra, and a null choice leaves everything hidden, including the remove button.
        /// </summary>
        private void HandleRepeatValueChanged()
        {
            DayOfWeekEditor.UnSelectAllDays();
            DayOfWeekEditor.Hidden = true;
            CustomRepeatTimeEditor.Value = null;
            CustomRepeatTimeEditor.MainView.Hidden = true;
            CustomRepeatPeriodicityEditor.Value = null;
            CustomRepeatPeriodicityEditor.MainView.Hidden = true;
            RemoveRepeatButton.View.Hidden = true;
            EndOfMonthButton.View.Hidden = true;
            EndOfMonthEnabled = false;
            if(RepeatEditor.Value != null)
            {
                RemoveRepeatButton.View.Hidden = false;
                if(RepeatEditor.Value.First() == Constants.RepeatDailyKey)
                {
                    if(!DayOfWeekEditor.SelectedDays.Any())
                    {
                        // When no day is selected, the selector's defaults are applied before it
                        // is shown.
                        DayOfWeekEditor.SelectDefaultDays();
                    }
                    DayOfWeekEditor.Hidden = false;
                }
                else if(RepeatEditor.Value.First() == Constants.RepeatCustomKey)
                {
                    CustomRepeatTimeEditor.MainView.Hidden = false;
                    CustomRepeatPeriodicityEditor.MainView.Hidden = false;
                }
                else if(RepeatEditor.Value.First() == Constants.RepeatMontlyKey)
                {
                    EndOfMonthButton.View.Hidden = false;
                    // The flag was just reset, so the button shows as unchecked.
                    RefreshEndOfMonthEnabled();
                }
            }
        }
        private void HandleReminderValueChanged()
        {
            // The remove button shows while either half holds something; an empty unit selection
            // counts as nothing.
            if (ReminderTimeEditor.Value != null || (ReminderUnitEditor.Value != null && ReminderUnitEditor.Value.Any()))
            {
                RemoveReminderButton.View.Hidden = false;
                return;
            }
            RemoveReminderButton.View.Hidden = true;
        }
        #endregion

        #region Activity overlay
        /// <summary>
        /// Shows the overlay over this view and forces a UI refresh straight after.
        /// </summary>
        public void ShowActivity()
        {
            ActivityOverlay.Show(this);
            UIThreadHandler.ForceRefresh();
        }
        public void HideActivity()
        {
            ActivityOverlay.Hide(false);
        }
        #endregion

        #region Animations
        /// <summary>
        /// Each warning helper makes a hidden border visible, then hands it to WpfAnimation with
        /// 0.25 as the duration and Hidden as the target, which gives a brief flash.
        /// </summary>
        public void ShowTimeEditorWarningEdges()
        {
            ReminderTimeEditor.BorderView.Visibility = Visibility.Visible;
            WpfAnimation.AnimateVisibility(0.25, ReminderTimeEditor.BorderView, Visibility.Hidden);
        }
        public void ShowUnitEditorWarningEdges()
        {
            ReminderUnitEditor.BorderView.Visibility = Visibility.Visible;
            WpfAnimation.AnimateVisibility(0.25, ReminderUnitEditor.BorderView, Visibility.Hidden);
        }
        public void ShowCustomRepeatTimeEditorWarningEdges()
        {
            CustomRepeatTimeEditor.BorderView.Visibility = Visibility.Visible;
            WpfAnimation.AnimateVisibility(0.25, CustomRepeatTimeEditor.BorderView, Visibility.Hidden);
        }
        public void ShowCustomRepeatPeriodicityEditorWarningEdges()
        {
            CustomRepeatPeriodicityEditor.BorderView.Visibility = Visibility.Visible;
            WpfAnimation.AnimateVisibility(0.25, CustomRepeatPeriodicityEditor.BorderView, Visibility.Hidden);
        }
        /// <summary>
        /// The due date editor shares one border between the red warning and the black change
        /// flash, so each helper sets the brush before showing the border.
        /// </summary>
        public void ShowDueDateEditorWarningEdges()
        {
            DueDateEditor.BorderBrush = Brushes.Red;
            DueDateEditor.BorderView.Visibility = Visibility.Visible;
            WpfAnimation.AnimateVisibility(0.25, DueDateEditor.BorderView, Visibility.Hidden);
        }
        public void ShowDueDateEditorChangedEdges()
        {
            DueDateEditor.BorderBrush = Brushes.Black;
            DueDateEditor.BorderView.Visibility = Visibility.Visible;
            WpfAnimation.AnimateVisibility(0.25, DueDateEditor.BorderView, Visibility.Hidden);
        }
        #endregion

        /// <summary>
        /// A left press anywhere on the grid cancels any drag in the workspace's current section;
        /// the base handler is not called.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            ((WorkspaceManager)ApplicationProvider.Instance.CurrentWorkspaceManager).Workspace.CurrentSection.CancelDragging();
        }
    }
}
