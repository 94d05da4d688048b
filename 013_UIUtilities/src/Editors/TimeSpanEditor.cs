/*
 * A display-only cell for a TimeSpanNA value. RefreshValueInUI writes nothing, the localized NA
 * text or the formatted span into a BasicEditorCell, and taps and resign do nothing.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using UIUtilities.Editors.Models;
using UIUtilities.Properties;
using static UIUtilities.DateFormatter;

namespace UIUtilities.Editors
{
    public class TimeSpanEditor : EditorBase<TimeSpanNA>
    {
		public TimeSpanEditor()
        {
			Cell = new BasicEditorCell
			{
                Height = 68,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalContentAlignment = HorizontalAlignment.Center,
				Background = Brushes.Transparent,
				Margin = UIConstants.EditorThickness,
				LineHeight = 68,
				Cursor = Cursors.Arrow
			};
			EditorBaseBuilt();
        }

		public override FrameworkElement ContentView => Cell;

		private BasicEditorCell Cell { get; set; }

        public override string ShownValue => Cell.Value;

		/// <summary>
		/// Formats Value.Span, including time parts when WithTime is set. It reads Value without a
		/// null check, so RefreshValueInUI uses it only after ruling out null and NA.
		/// </summary>
		public string DateDisplayValue => GetTimeSpanDisplayedValue(Value.Span, WithTime);

        public bool ShowNA { get; set; }

        public bool WithTime { get; set; }

		public override TextAlignment TextAlignment
		{
			get => Cell.TextAlignment;
			set => Cell.TextAlignment = value;
		}

		public override double FontSize
		{
			get => Cell.FontSize;
			set => Cell.FontSize = value;
		}

        /// <summary>
        /// Null is checked before IsNA, because reading IsNA on a null Value would throw.
        /// </summary>
        public override void RefreshValueInUI(bool animated = true)
		{
            if (Value == null)
            {
                Cell.Value = null;

                return;
            }

            if (Value.IsNA)
            {
                Cell.Value = Resources.NA;
                return;
            }

			Cell.Value = DateDisplayValue;
		}

		/// <summary>
		/// Tapping does nothing, so this editor never opens an input.
		/// </summary>
		protected override void Tapped(MouseButtonEventArgs e)
		{
		}

		public override void OnResign(bool closeKeyboard)
		{
		}

		protected override void OnPlaceholderChanged()
		{
			Cell.PlaceholderText = Placeholder;
		}

		protected override void OnForegroundColorChanged()
		{
			Cell.Foreground = new SolidColorBrush(ForegroundColor);
		}
	}
}
