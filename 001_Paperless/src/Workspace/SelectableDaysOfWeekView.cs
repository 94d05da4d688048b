/*
 * Shows seven toggle buttons for the days of the week, Sunday to Saturday, in a horizontal row
 * with a red warning line below them. The chosen days are exposed through SelectedDays. Each
 * button flips its own selection on tap, swaps its colours and raises SelectionChanged. The view
 * listens to every button and hides the warning once at least one day is selected, while showing
 * it again is left to callers through ShowWarning. SelectDays, SelectDefaultDays and
 * UnSelectAllDays go through the same IsSelected setter, so they update colours and the warning
 * just as taps do.
 */
using Obberio.Properties;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIUtilities;

namespace Obberio.Workspace
{
    public class SelectableDaysOfWeekView : PeakGrid
    {
        public static class Constants
        {
            public const float SpaceBetweenButton = 2;

        }
        /// <summary>
        /// A button starts unselected, with the editable background and the selected-caption
        /// foreground. Selecting it swaps to the default background and caption colours, and
        /// unselecting restores the starting pair.
        /// </summary>
        public class DayButton : BasicButton
        {
            private static class DayConstants
            {
                public const float ButtonSize = 38; //px
            }

            public DayButton(DayOfWeek dayOfWeek, string caption) : base(caption)
            {
                DayOfWeek = dayOfWeek;
                BackgroundColor = PlanificationView.Constants.EditableColor;
                ForegroundColor = BasicButton.Constants.SelectedCaptionColor;
                // Every tap toggles IsSelected, so each tap runs the setter and raises
                // SelectionChanged.
                Tapped += _ => { IsSelected = !IsSelected; };
                InitDayButton();
            }

            public void InitDayButton()
            {
                Element.Width = DayConstants.ButtonSize;
                Element.Height = DayConstants.ButtonSize;
                HorizontalTextAlignment = HorizontalAlignment.Center;
                FontSize = 13;
                // Each button is 38 px plus a 2-px right margin, so the row of seven takes 7 × 40
                // = 280 px, counting the trailing margin.
                Margin = new Thickness(0, 0, SelectableDaysOfWeekView.Constants.SpaceBetweenButton, 0);
            }

            public event Action SelectionChanged;

            private bool _isSelected;
            public DayOfWeek DayOfWeek { get; set; }
            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    // Setting the value a button already has returns early, so SelectionChanged
                    // fires only on a real change.
                    if (_isSelected == value)
                        return;
                    _isSelected = value;
                    if (_isSelected)
                    {
                        BackgroundColor = BasicButton.Constants.DefaultBackgroundColor;
                        ForegroundColor = BasicButton.Constants.DefaultCaptionColor;
                    }
                    else
                    {
                        BackgroundColor = PlanificationView.Constants.EditableColor;
                        ForegroundColor = BasicButton.Constants.SelectedCaptionColor;
                    }

                    SelectionChanged.Execute();
                }
            }
        }
        /// <summary>
        /// Re-evaluated on every enumeration from the buttons' current state, in Sunday-to-Saturday
        /// order.
        /// </summary>
        public IEnumerable<DayOfWeek> SelectedDays => DayButtons.Where(b => b.IsSelected).Select(b => b.DayOfWeek);
        private PeakLabel WarningLabel { get; set; }
        private StackPanel DaysStackPanel { get; set; }
        public SelectableDaysOfWeekView()
        {
            // Creation order fixes the order in DayButtons and on screen, with Sunday first. The
            // init call must come before the loop, because it creates the DaysStackPanel that
            // AddSubview fills.
            DayButtons = new List<DayButton>();
            var sundayButton = new DayButton(DayOfWeek.Sunday, Properties.Resources.AbbreviatedSunday);
            DayButtons.Add(sundayButton);
            var mondayButton = new DayButton(DayOfWeek.Monday, Properties.Resources.AbbreviatedMonday);
            DayButtons.Add(mondayButton);
            var tuesdayButton = new DayButton(DayOfWeek.Tuesday, Properties.Resources.AbbreviatedTuesday);
            DayButtons.Add(tuesdayButton);
            var wednesdayButton = new DayButton(DayOfWeek.Wednesday, Properties.Resources.AbbreviatedWednesday);
            DayButtons.Add(wednesdayButton);
            var thursdayButton = new DayButton(DayOfWeek.Thursday, Properties.Resources.AbbreviatedThursday);
            DayButtons.Add(thursdayButton);
            var fridayButton = new DayButton(DayOfWeek.Friday, Properties.Resources.AbbreviatedFriday);
            DayButtons.Add(fridayButton);
            var saturdayButton = new DayButton(DayOfWeek.Saturday, Properties.Resources.AbbreviatedSaturday);
            DayButtons.Add(saturdayButton);
            InitSelectableDaysOfWeekView(sundayButton, mondayButton, tuesdayButton, wednesdayButton, thursdayButton, fridayButton, saturdayButton);
            foreach (var dayButton in DayButtons)
            {
                dayButton.SelectionChanged += () =>
                                              {
                                                  // Only hides the warning; deselecting the last day
                                                  // leaves it hidden until ShowWarning is called.
                                                  if (SelectedDays.Any())
                                                      WarningLabel.Hidden = true;
                                              };
                AddSubview(dayButton.View);
            }
        }
        private List<DayButton> DayButtons { get; set; }
        
        public void InitSelectableDaysOfWeekView(DayButton sunday, DayButton monday, DayButton tuesday, DayButton wednesday, DayButton thursday, DayButton friday, DayButton saturday)
        {
            // Row 0 holds the day buttons and row 1 the warning; both rows size to their content.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            DaysStackPanel = new StackPanel();
            DaysStackPanel.Orientation = Orientation.Horizontal;
            this.AddChild(DaysStackPanel, row: 0, column: 0);

            WarningLabel = new PeakLabel();
            WarningLabel.Content = Properties.Resources.DailyRepeatWarning;
            WarningLabel.FontSize = 12;
            WarningLabel.Foreground = Brushes.Red;
            WarningLabel.HorizontalAlignment = HorizontalAlignment.Center;
            this.AddChild(WarningLabel, row: 1, column: 0);
        }
        public void AddSubview(PeakFrameworkElement subview)
        {
            DaysStackPanel.Children.Add(subview.FrameworkElement);
        }

        public void ShowWarning()
        {
            WarningLabel.Hidden = false;
        }

        public void SelectDays(IEnumerable<DayOfWeek> days)
        {
            // Each button is set to whether the given sequence contains its day, so days missing
            // from the sequence are unselected. Duplicates have no effect, and the sequence is
            // searched once per button.
            foreach (var b in DayButtons)
                b.IsSelected = days.Contains(b.DayOfWeek);
        }

        public void SelectDefaultDays()
        {
            // Selects Monday to Friday and unselects Sunday and Saturday.
            SelectDays(new List<DayOfWeek>{ DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday });
        }

        public void UnSelectAllDays()
        {
            foreach (var b in DayButtons)
                b.IsSelected = false;
        }
    }
}
