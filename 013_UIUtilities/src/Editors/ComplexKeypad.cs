/*
 * Extends the simple keypad with a fourth grid column and three extra keys: decimal point,
 * plus/minus and NA. It moves Delete and Confirm to fit the wider 300-unit layout. Taps on the new
 * keys raise their events, and matching physical keys are routed to the same on-screen buttons. A
 * single shared instance is created on first use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Peak.Tools;
using UIUtilities.Properties;

namespace UIUtilities.Editors
{
    public class ComplexKeypad : SimpleKeypad
    {
        #region Private members
        /// <summary>
        /// Cache for the shared instance.
        /// </summary>
        private static ComplexKeypad _instance;
        #endregion

        #region Buttons
        private BasicButton KeyDot { get; }


        private BasicButton KeyPlusOrMinus { get; }

        private BasicButton KeyNA { get; }
        #endregion

        public ComplexKeypad()
        {
            // Delete moves to the new column 3 in row 0, and Confirm moves to column 2, spanning
            // both right-hand columns.
            Content.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Content.Width = 300;
            Grid.SetRow(KeyDelete.Element, 0);
            Grid.SetColumn(KeyDelete.Element, 3);
            KeyDelete.Margin = new Thickness(3, 1, 0, 3);
            Grid.SetColumn(KeyConfirm.Element, 2);
            Grid.SetColumnSpan(KeyConfirm.Element, 2);
            KeyConfirm.Margin = new Thickness(3, 3, 1, 0);

            var blankImagePath = new BitmapImage(new System.Uri("Images/KeyBlank_Small.png".ToResourceUri()));
            var dotKeyPath = new BitmapImage(new System.Uri("Images/KeyDot_Small.png".ToResourceUri()));
            // The dot key is image-only and has no text.
            KeyDot = CreateButton(string.Empty, dotKeyPath, new Thickness(0, 3, 3, 0));
            KeyDot.Tapped += _ => DotPressed.Execute();
            Content.AddChild(KeyDot.Element, 3, 0);

            KeyPlusOrMinus = CreateButton("±", blankImagePath, new Thickness(3, 3, 0, 3));
            KeyPlusOrMinus.Tapped += _ => PlusOrMinusPressed.Execute();
            Content.AddChild(KeyPlusOrMinus.Element, 2, 3);

            KeyNA = CreateButton(Resources.NA, blankImagePath, new Thickness(3, 3, 0, 3));
            KeyNA.Tapped += _ => NAPressed.Execute();
            Content.AddChild(KeyNA.Element, 1, 3);
        }

        #region Public properties
        /// <summary>
        /// The keypad is created on first access and reused afterwards.
        /// </summary>
        public static ComplexKeypad Instance => _instance ?? (_instance = new ComplexKeypad());

        /// <summary>
        /// Reads as enabled only when the key is both enabled and not faded. The setter keeps the
        /// two flags in step.
        /// </summary>
        public bool EnabledNA
        {
            get => KeyNA.IsEnabled && !KeyNA.IsFaded;
            set { KeyNA.IsFaded = !value; KeyNA.IsEnabled = value; }
        }
        #endregion

        #region Actions
        public event Action DotPressed;
        public event Action PlusOrMinusPressed;
        public event Action NAPressed;
        #endregion

        #region Public Methods
        /// <summary>
        /// Both minus keys map to ±. Numpad decimal, period and comma all map to the dot key, so
        /// either decimal separator works. Every other key goes to the base keypad, with isUp
        /// passed through.
        /// </summary>
        public override void CellOnKey(Key key, bool isUp)
        {
            if (key == Key.Subtract || key == Key.OemMinus)
            {
                PressTheKey(KeyPlusOrMinus, isUp);
                return;
            }
            else if (key == Key.Decimal || key == Key.OemPeriod || key == Key.OemComma)
            {
                PressTheKey(KeyDot, isUp);
                return;
            }

            base.CellOnKey(key, isUp);
        }
        #endregion
    }
}
