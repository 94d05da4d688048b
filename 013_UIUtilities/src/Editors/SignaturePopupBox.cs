/*
 * A white 700 by 316 popup, shown as a modal next to a bound element. It holds a drawing canvas,
 * three ink-color swatches, OK and Cancel, a lock button and a delete button. It changes no editor
 * value itself: it raises events for confirm, cancel, a tap on the dark background and unlock
 * requests, and exposes the canvas's dirty flag, color and cropped lines for its owner to read.
 * CanDraw and CanChangeColor both feed ChangePermission, which sets which controls are visible. An
 * unlock request hands its handler a callback that sets CanDraw.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using UIUtilities.ModalManagement;
using UIUtilities.Editors;
using UIUtilities.Properties;
using System.Windows.Media;
using System.Windows.Input;
using Peak.Tools;

namespace UIUtilities.Editors
{
    public class SignaturePopupBox : Border
    {
        #region EVENTS

        public event Action ConfirmedSignature;
        public event Action DarkForegroundPressed;
        public event Action CancelPressed;
        public event Action<Action<bool>> RequestPermissionToUnlock;

        #endregion

        #region PROPERTIES

        Modal Modal { get; }
        FrameworkElement BoundToElement { get; }
        Grid MainGrid { get; }

        Border TopBlueBar { get; }
        DockPanel ButtonBar { get; }
        Border BlueButton { get; }
        Border RedButton { get; }
        Border BlackButton { get; }
        
        BasicButton ConfirmButton { get; }
        BasicButton CancelButton { get; }
        BasicButton UnlockButton { get; }
        BasicButton DeleteButton { get; }

        TextBlock SignatureCanvasPlaceholder { get; }
        SignatureCanvas SignatureCanvas { get; }

        /// <summary>
        /// True when lines were drawn on the canvas.
        /// </summary>
        public bool CanvasDirty => SignatureCanvas.Dirty;
        public System.Windows.Media.Color Color => SignatureCanvas.LinesColor;

        bool _canChangeColor = false;
        /// <summary>
        /// The setter applies the current CanDraw together with the new value.
        /// </summary>
        public bool CanChangeColor
        {
            get => _canChangeColor;
            set
            {
                _canChangeColor = value;
                ChangePermission(CanDraw, value);
            }
        }
        bool _canDraw = false;
        /// <summary>
        /// Set only in the constructor and by the unlock callbacks.
        /// </summary>
        public bool CanDraw
        {
            get => _canDraw;
            private set
            {
                _canDraw = value;
                ChangePermission(value, CanChangeColor);
            }
        }

        /// <summary>
        /// The setter fades over 0.25 seconds and does nothing if the button is already in the
        /// wanted state. Hidden, not Collapsed, so the grid layout keeps its space.
        /// </summary>
        bool DeleteButtonIsShown
        {
            get => DeleteButton.Element.Visibility == Visibility.Visible;
            set
            {
                Visibility visibility = value ? Visibility.Visible : Visibility.Hidden;

                if (DeleteButton.Element.Visibility == visibility)
                    return;

                WpfAnimation.AnimateVisibility(0.25, DeleteButton.Element, visibility);
            }
        }

        /// <summary>
        /// Same pattern as DeleteButtonIsShown, for the faint "sign here" text.
        /// </summary>
        bool SignaturePlaceholderLabelIsShown
        {
            get => SignatureCanvasPlaceholder.Visibility == Visibility.Visible;
            set
            {
                Visibility visibility = value ? Visibility.Visible : Visibility.Hidden;

                if (SignatureCanvasPlaceholder.Visibility == visibility)
                    return;

                WpfAnimation.AnimateVisibility(0.25, SignatureCanvasPlaceholder, visibility);
            }
        }

        /// <summary>
        /// Delete button and drawing follow hasPermission alone; the swatches show when either flag
        /// is true; the lock button shows only while drawing is locked. For example, (false, true)
        /// shows the swatches and the lock and hides delete, so ink color can be picked before
        /// unlocking.
        /// </summary>
        private void ChangePermission(bool hasPermission, bool canChangeColor)
        {
            DeleteButton.IsEnabled = hasPermission;
            DeleteButton.Visibility = hasPermission ? Visibility.Visible : Visibility.Hidden;

            BlueButton.IsEnabled = hasPermission || canChangeColor;
            BlueButton.Visibility = hasPermission || canChangeColor ? Visibility.Visible : Visibility.Hidden;

            RedButton.IsEnabled = hasPermission || canChangeColor;
            RedButton.Visibility = hasPermission || canChangeColor ? Visibility.Visible : Visibility.Hidden;

            BlackButton.IsEnabled = hasPermission || canChangeColor;
            BlackButton.Visibility = hasPermission || canChangeColor ? Visibility.Visible : Visibility.Hidden;

            UnlockButton.IsEnabled = hasPermission == false;
            UnlockButton.Visibility = hasPermission ? Visibility.Hidden : Visibility.Visible;

            SignatureCanvas.CanDraw = hasPermission;
        }

        #endregion

        #region CONSTRUCTOR

        public SignaturePopupBox(FrameworkElement boundToElement, bool canDraw)
        {
            if (boundToElement == null) throw new ArgumentNullException(nameof(boundToElement));

            BoundToElement = boundToElement;

            // The five row heights below add up to this height: 16 + 70 + 40 + 170 + 20 = 316.
            Height = 316;
            Width = 700;

            Background = new SolidColorBrush(Colors.White);
            CornerRadius = new CornerRadius(5);

            MainGrid = new Grid { };

            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(170) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            // The outer columns hold the delete button on the left and the lock button on the
            // right.
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            Child = MainGrid;

            //Blue top bar. 
            TopBlueBar = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(172, 203, 246)),
                CornerRadius = new CornerRadius(5, 5, 0, 0)
            };
            // Spans all three columns of row 0, above the button bar.
            MainGrid.AddChild(TopBlueBar, 0, 0, 1, 3);

            //Buttons bar.
            ButtonBar = new DockPanel { LastChildFill = false };
            MainGrid.AddChild(ButtonBar, 1, 0, 1, 3);

            //Cancel button.
            CancelButton = new BasicButton(UIUtilities.Properties.Resources.Cancel)
            {
                BackgroundColor = Color.FromRgb(170, 170, 170),
                IconSize = 20,
                HorizontalTextAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(25, 15, 15, 15),
                Padding = new Thickness(10)
            };
            CancelButton.Tapped += _ => { CancelPressed.Execute(); };
            ButtonBar.AddChild(CancelButton.Element, Dock.Left);

            //Blue color button.
            BlueButton = new Border();
            // Each swatch's border is its own color at alpha 102, a lighter tone of the same ink.
            CreateButton(BlueButton, Constants.BlueButtonColor, Color.FromArgb(102, 41, 101, 186));
            ButtonBar.AddChild(BlueButton, Dock.Left);

            //Black color button.
            BlackButton = new Border();
            CreateButton(BlackButton, Constants.BlackButtonColor, Color.FromArgb(102, 0, 0, 0));
            ButtonBar.AddChild(BlackButton, Dock.Left);

            //Red color button.
            RedButton = new Border();
            CreateButton(RedButton, Constants.RedButtonColor, Color.FromArgb(102, 255, 0, 0));
            ButtonBar.AddChild(RedButton, Dock.Left);

            //Confirm button. 
            ConfirmButton = new BasicButton(UIUtilities.Properties.Resources.Ok)
            {
                IconSize = 20,
                HorizontalTextAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 15, 25, 15),
                Padding = new Thickness(10)
            };
            ConfirmButton.Tapped += _ =>
            {
                ConfirmedSignature.Execute();
            };

            ButtonBar.AddChild(ConfirmButton.Element, Dock.Right);

            //Signature Canvas Placeholders.
            SignatureCanvas = new SignatureCanvas(canDraw);
            // A finished stroke shows the delete button; a starting stroke fades out the
            // placeholder text.
            SignatureCanvas.DrawingEnded += () => DeleteButtonIsShown = true;
            SignatureCanvas.DrawingStarted += () => SignaturePlaceholderLabelIsShown = false;
            SignatureCanvas.CanvasOffset = new System.Drawing.PointF(5f, 5f);
            SignatureCanvas.Alignment = SignatureCanvas.ContentAlignment.MiddleCenter;
            SignatureCanvas.Width = 700;
            SignatureCanvas.Height = 210;
            SignatureCanvas.Background = new SolidColorBrush(Color.FromRgb(247, 250, 254));
            // Covers rows 2 and 3, whose 40 + 170 equals the canvas height of 210.
            MainGrid.AddChild(SignatureCanvas, 2, 0, 2, 3);

            // The canvas can ask for unlocking too, and gets the same CanDraw callback as the lock
            // button.
            SignatureCanvas.RequestPermissionToUnlock += () =>
            {
                RequestPermissionToUnlock.Execute(signatureUnlocked =>
                {
                    CanDraw = signatureUnlocked;
                });
            };

            // Not hit-testable, so input passes through the text to the canvas beneath it.
            SignatureCanvasPlaceholder = new TextBlock()
            {
                Foreground = new SolidColorBrush(Constants.BlueButtonColor),
                Opacity = 0.15,
                FontSize = 50,
                FontStyle = FontStyles.Italic,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = System.Windows.TextAlignment.Center,
                Text = UIUtilities.Properties.Resources.SignHere,
                IsHitTestVisible = false
            };
            MainGrid.AddChild(SignatureCanvasPlaceholder, 2, 0, 2, 3);

            //Unlock button
            UnlockButton = new BasicButton()
            {
                Icon = Fa.Solid.Lock,
                BackgroundColor = Colors.White,
                CornerRadius = new CornerRadius(10),
                IconSize = 20,
                ForegroundColor = Color.FromRgb(96, 96, 96),
                HorizontalTextAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(5, 5, 5, 5),
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0.75)
            };
            MainGrid.AddChild(UnlockButton.Element, 2, 2, 1, 1);

            UnlockButton.Tapped += _ =>
            {
                RequestPermissionToUnlock.Execute(canUserDraw =>
                {
                    CanDraw = canUserDraw;
                });
            };

            DeleteButton = new BasicButton()
            {
                Icon = Fa.Solid.Circleminus,
                BackgroundColor = Colors.Transparent,
                IconSize = 20,
                ForegroundColor = Color.FromRgb(170, 170, 170),
                HorizontalTextAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            DeleteButton.Tapped += _ =>
            {
                ClearLines();
            };
            // Sits in the left column over the canvas rows.
            MainGrid.AddChild(DeleteButton.Element, 2, 0, 2, 1);

            Modal = new Modal(this)
            {
                IsRelativePosition = true
            };
            // A tap outside the box is passed on for the owner to handle.
            Modal.OnDarkForegroundTapped += () => { DarkForegroundPressed.Execute(); };

            // Applied last because ChangePermission touches every button, so all of them must
            // exist first.
            CanDraw = canDraw;
        }

        #endregion

        #region PUBLIC METHODS

        private void CreateButton(Border button, Color color, Color highlightColor)
        {
            button.Background = new SolidColorBrush(color);
            button.BorderBrush = new SolidColorBrush(highlightColor);
            button.BorderThickness = new Thickness(2);
            button.Height = 35;
            button.Width = 35;
            button.CornerRadius = new CornerRadius(5);
            button.Margin = new Thickness(0, 10, 15, 10);
            // A tap sets the swatch's own color, not its border tone.
            button.BindTapEvent((e) => { SetColor(color); });
            button.Cursor = Cursors.Hand;
        }

        public void SetDefaultColor()
        {
            SetColor(Constants.BlueButtonColor);
        }

        /// <summary>
        /// Recolors and redraws the canvas, then thickens only the matching swatch's border. A
        /// color that equals none of the three swatch colors exactly leaves all three
        /// unhighlighted.
        /// </summary>
        public void SetColor(Color color)
        {
            ChangeColor(color);
            UnhighlightButton(BlackButton);
            UnhighlightButton(BlueButton);
            UnhighlightButton(RedButton);

            if (color == Constants.BlueButtonColor)
            {
                HighlightButton(BlueButton);
                return;
            }

            if (color == Constants.RedButtonColor)
            {
                HighlightButton(RedButton);
                return;
            }

            if (color == Constants.BlackButtonColor)
            {
                HighlightButton(BlackButton);
            }
        }

        private void ChangeColor(Color color)
        {
            SignatureCanvas.LinesColor = color;
            SignatureCanvas.Draw();
        }

        private void HighlightButton(Border button)
        {
            button.BorderThickness = new Thickness(2);
        }

        private void UnhighlightButton(Border button)
        {
            button.BorderThickness = new Thickness(0);
        }

        /// <summary>
        /// The owner treats false as an empty canvas.
        /// </summary>
        public bool GetCroppedLinesAndSize(out List<List<System.Drawing.PointF>> lines, out System.Drawing.SizeF size)
        {
            return SignatureCanvas.GetCroppedLinesAndSize(out lines, out size);
        }

        /// <summary>
        /// The placeholder shows only when lines is null; delete shows only when there are lines
        /// and drawing is allowed. Both are set at once, without the fade.
        /// </summary>
        public void SetLinesAndSize(List<List<System.Drawing.PointF>> lines, System.Drawing.SizeF size)
        {
            SignatureCanvas.SetLinesAndSize(lines, size);
            SignatureCanvasPlaceholder.Visibility = lines == null ? Visibility.Visible : Visibility.Hidden;
            DeleteButton.Element.Visibility = lines != null && CanDraw ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Uses the animated setters, unlike SetLinesAndSize.
        /// </summary>
        public void ClearLines()
        {
            SignatureCanvas.ClearLines();
            DeleteButtonIsShown = false;
            SignaturePlaceholderLabelIsShown = true;
        }

        /// <summary>
        /// The offset is worked out on every show, so the box follows the bound element's current
        /// position.
        /// </summary>
        public void ShowBox()
        {
            Modal.SetOffsetRelativeToElement(BoundToElement);
            ModalContainer.Instance.ShowModal(Modal);
        }

        /// <summary>
        /// Hides only when this popup is the modal on top, so another open modal is not closed.
        /// </summary>
        public void HideBox()
        {
            if (ModalContainer.Instance.CurrentModal != Modal)
                return;

            ModalContainer.Instance.HideModal();
        }
        
        #endregion

        #region CONSTANT DECLARATION

        /// <summary>
        /// SetColor compares with these values by ==, so a color matches only when RGB and alpha
        /// are all equal; FromRgb gives alpha 255.
        /// </summary>
        static class Constants
        {
            public static readonly Color BlueButtonColor = Color.FromRgb(41, 101, 186);
            public static readonly Color RedButtonColor = Color.FromRgb(255, 0, 0);
            public static readonly Color BlackButtonColor = Color.FromRgb(0, 0, 0);
        }
        #endregion
    }    
}
