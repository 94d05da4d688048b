/*
 * Shows a stored signature as a small preview, or a placeholder cell when there is no value, and
 * edits it through a popup drawing box. The popup is built once, on the first tap, and its confirm
 * and background-tap events both run SetValueFromCanvas, which turns the popup canvas into a new
 * SignatureModel and calls OnEditingEnded only when the value really changed. Unless Handwritten
 * is set, the editor works with CurrentUserSignature: it can prefill the popup with it, copies its
 * link id onto new models, and raises UserSignatureChanged after fresh drawing. Unlocking a locked
 * popup goes through RequestPermissionToUnlockSignature, whose callbacks reopen the popup.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UIUtilities;
using UIUtilities.Editors.Models;
using UIUtilities.ModalManagement;
using Obberio.Models.Document;
using System.Globalization;
using UIUtilities.Properties;
using Peak.Tools;

namespace UIUtilities.Editors
{
    public class SignatureEditor : EditorBase<SignatureModel>
    {

        #region OVERRIDE EDITOR PROPERTIES

        /// <summary>
        /// The getter reads the placeholder cell. The setter moves the preview canvas only for Left
        /// and Right; Center or Justify change the placeholder alone and leave the canvas where it
        /// was.
        /// </summary>
        public override TextAlignment TextAlignment
        {
            get => CellPlaceholder.TextAlignment;
            set
            {
                if (value == TextAlignment.Left)
                {
                    PreviewSignatureCanvas.Alignment = SignatureCanvas.ContentAlignment.MiddleLeft;
                    PreviewSignatureCanvas.HorizontalAlignment = HorizontalAlignment.Left;
                }
                else if (value == TextAlignment.Right)
                {
                    PreviewSignatureCanvas.Alignment = SignatureCanvas.ContentAlignment.MiddleRight;
                    PreviewSignatureCanvas.HorizontalAlignment = HorizontalAlignment.Right;
                }

                CellPlaceholder.TextAlignment = value;
            }
        }

        public override double FontSize
        {
            get => CellPlaceholder.FontSize;
            set => CellPlaceholder.FontSize = value;
        }

        public override FrameworkElement ContentView => MainElement;

        #endregion

        #region OVERRIDE EDITOR METHODS

        /// <summary>
        /// With no value the preview is emptied and the placeholder shown; otherwise the stored
        /// lines are drawn at their stored size and color.
        /// </summary>
        public override void RefreshValueInUI(bool animated = true)
        {
            if (Value == null)
            {
                PreviewSignatureCanvas.ClearLines();
                CellPlaceholder.Visibility = Visibility.Visible;
                return;
            }

            CellPlaceholder.Visibility = Visibility.Hidden;
            PreviewSignatureCanvas.SetLinesAndSize(Value.Lines, Value.Size);
            PreviewSignatureCanvas.LinesColor = Value.Color;
            PreviewSignatureCanvas.Draw();
        }

        protected override void Tapped(MouseButtonEventArgs e) => Tapped();

        public override void ShowPopover() => DisplayPopover();

        protected override void OnPlaceholderChanged()
        {
            CellPlaceholder.PlaceholderText = Placeholder;
        }

        /// <summary>
        /// The popup exists only after the first tap, hence the null check.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            SignaturePopupBox?.HideBox();
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Arguments: whether the user may edit the signature, whether a non-handwritten value is
        /// already filled, a callback that goes on with the unlock (its string is ignored here),
        /// and a callback that reopens the popup unchanged.
        /// </summary>
        public event Action<bool, bool, Action<string>, Action> RequestPermissionToUnlockSignature;
        public event Action<SignatureModel> UserSignatureChanged;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// A signature has no text form, so no shown text is given.
        /// </summary>
        public override string ShownValue => null;

        private SignaturePopupBox SignaturePopupBox { get; set; } = null;
        private SignatureCanvas PreviewSignatureCanvas { get; set; }
        /// <summary>
        /// When true, CurrentUserSignature is never used: no prefill, no link id, no
        /// UserSignatureChanged.
        /// </summary>
        public bool Handwritten { get; set; } = false;
        /// <summary>
        /// Indicates whether the current signature is the <see cref="SignatureEditor.CurrentUserSignature"/> and is being displayed automatically.
        /// </summary>
        public bool IsSignatureAutoFilled { get; set; } = false;
        /// <summary>
        /// Indicates whether the current signature is different than the current user signature and hasn't been saved to the user.
        /// </summary>
        public bool IsNotSavedSignature { get; set; } = false;
        /// <summary>
        /// The current user signature. This is the default signature inside the editor.
        /// </summary>
        public SignatureModel CurrentUserSignature { get; set; }

        #endregion

        #region UI ELEMENTS

        private Grid MainElement { get; set; }
        private BasicEditorCell CellPlaceholder { get; set; }

        #endregion

        #region CONSTRUCTOR

        public SignatureEditor()
        {
            MainElement = new Grid
            {
                Background = System.Windows.Media.Brushes.Transparent
            };

            // The false flag is the same canDraw argument the popup passes to its own canvas, so
            // this preview only displays lines.
            PreviewSignatureCanvas = new SignatureCanvas(false)
            {
                Background = new SolidColorBrush(Colors.Transparent),
                CanvasOffset = new PointF(5, 5),
                Alignment = SignatureCanvas.ContentAlignment.MiddleLeft,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(20, 11, 20, 12),
                Height = 45,
                Width = 150,
                Cursor = Cursors.Hand
            };
            MainElement.Children.Add(PreviewSignatureCanvas);

            // Starts hidden; RefreshValueInUI shows it when there is no value.
            CellPlaceholder = new BasicEditorCell
            {
                Visibility = Visibility.Hidden,
                Margin = UIConstants.EditorThickness,
                Cursor = Cursors.Hand
            };
            // In read-only mode the hand cursors go back to the arrow.
            HandleIsReadOnly = () =>
            {
                CellPlaceholder.Cursor = Cursors.Arrow;
                PreviewSignatureCanvas.Cursor = Cursors.Arrow;
            };

            MainElement.Children.Add(CellPlaceholder);

            EditorBaseBuilt();
        }

        #endregion

        #region SIGNATURE POPOVER

        /// <summary>
        /// Three outcomes. An empty canvas clears the value. A new model is built when the popup
        /// was auto-filled, lines were drawn, or the ink color differs from the current value's.
        /// Otherwise nothing changes: reopening a saved signature and pressing OK with no drawing
        /// and the same color leaves Value alone and ends no editing.
        /// </summary>
        private void SetValueFromCanvas()
        {
            var valueChanged = false;

            //Setting signature.
            if (!SignaturePopupBox.GetCroppedLinesAndSize(out var lines, out var size))
            {
                // A change is reported only if there was a value to clear.
                valueChanged = Value != null;
                Value = null;
            }
            else if (IsSignatureAutoFilled || SignaturePopupBox.CanvasDirty || !((SerializableColor)SignaturePopupBox.Color).SafeEquals(Value?.Color))
            {
                var signature = new SignatureModel
                {
                    Lines = lines,
                    Size = size,
                    Color = SignaturePopupBox.Color
                };

                // A non-handwritten signature keeps the link id of the current user signature.
                if (!Handwritten && CurrentUserSignature != null)
                {
                    signature.UserLinkId = CurrentUserSignature.UserLinkId;
                }

                Value = signature;
                // Any newly built model counts as differing from the user's stored signature.
                IsNotSavedSignature = true;
                valueChanged = true;
            }

            //Save user signature.
            if (!Handwritten && Value != null && SignaturePopupBox.CanvasDirty)
            {
                // Raised only after drawing, not after a bare color change or an auto-fill.
                UserSignatureChanged.Execute(Value);
            }

            if (valueChanged)
            {
                OnEditingEnded();
            }
        }

        /// <summary>
        /// Only the first tap builds the popup and wires its events. hasPermission decides whether
        /// drawing starts unlocked: a handwritten field allows it only when empty, a user field
        /// only when empty and the user has no stored lines. For example, an empty user field with
        /// a stored user signature opens locked, showing that signature.
        /// </summary>
        private void Tapped()
        {
            if (SignaturePopupBox == null)
            {
                var hasPermission = Handwritten ? Value == null : Value == null && CurrentUserSignature?.Lines == null;
                SignaturePopupBox = new SignaturePopupBox(ContentView, hasPermission);
                SignaturePopupBox.CanChangeColor = Value == null;

                SignaturePopupBox.RequestPermissionToUnlock += callback =>
                {
                    // The user may edit when no value is set yet, or when the value was drawn here
                    // and not yet saved.
                    var isUserSignatureOwnerAndCanEdit = !Handwritten && (Value == null || IsNotSavedSignature);
                    var isFilledAndSavedUserSignature = !Handwritten && Value != null;

                    RequestPermissionToUnlockSignature.Execute(isUserSignatureOwnerAndCanEdit, isFilledAndSavedUserSignature, _ =>
                    {
                        // True only for a filled user field whose value is no longer marked
                        // unsaved: drawing stays locked and the value is cleared. An empty user
                        // field gives false, so drawing is unlocked and the popup shown again.
                        var clearUserSignature = !isUserSignatureOwnerAndCanEdit && isFilledAndSavedUserSignature;
                        callback.Execute(!clearUserSignature);
                        DisplayPopover(clearUserSignature);
                    }, DisplayPopover);
                };

                // Both confirming and tapping the dark background hide the popup and then commit
                // the canvas.
                SignaturePopupBox.ConfirmedSignature += () =>
                {
                    if (SignaturePopupBox == null) return;

                    OnResign(true);
                    SetValueFromCanvas();
                };

                SignaturePopupBox.DarkForegroundPressed += () =>
                {
                    if (SignaturePopupBox == null) return;

                    OnResign(true);
                    SetValueFromCanvas();
                };

                // Cancel only hides; the canvas is reloaded from Value the next time the popup is
                // shown.
                SignaturePopupBox.CancelPressed += () =>
                {
                    OnResign(true);
                };
            }
            else if (Value == null)
                SignaturePopupBox.CanChangeColor = true;
        }

        void DisplayPopover() => DisplayPopover(false);

        /// <summary>
        /// The popup is filled from the value, else from the user signature, else left empty. An
        /// auto-fill sets IsSignatureAutoFilled, so confirming it stores a model even without new
        /// drawing.
        /// </summary>
        void DisplayPopover(bool clearUserSignature)
        {
            if (clearUserSignature && !Handwritten && Value != null)
            {
                //If it has received no permission on anything and it is a user signature.
                //And there is a signature assigned to the field, clear that signature.
                SignaturePopupBox.ClearLines();
                // The canvas is now empty, so this sets Value to null and ends editing.
                SetValueFromCanvas();
                OnResign(true);
                return;
            }

            IsSignatureAutoFilled = false;

            if (Value != null)
            {
                SignaturePopupBox.SetLinesAndSize(Value.Lines, Value.Size);
            }
            else if (!Handwritten && CurrentUserSignature != null)
            {
                SignaturePopupBox.SetLinesAndSize(CurrentUserSignature.Lines, CurrentUserSignature.Size);
                IsSignatureAutoFilled = true;
            }
            else
            {
                SignaturePopupBox.ClearLines();
            }

            // A new signature starts in the default ink color; an existing one keeps its own.
            if (Value == null)
                SignaturePopupBox.SetDefaultColor();
            else
                SignaturePopupBox.SetColor(Value.Color);

            SignaturePopupBox.ShowBox();
        }

        #endregion

        #region HELPER METHODS

        /// <summary>
        /// Ink color comes from the signature model, not from the editor's foreground color.
        /// </summary>
        protected override void OnForegroundColorChanged()
        {
            //Signature has a different color logic.
            return;
        }

        public override void OnResign(bool closeKeyboard) => SignaturePopupBox?.HideBox();

        /// <summary>
        /// The default language uses the Sign resource for the current UI culture; other languages
        /// look it up by culture name. CultureInfo.GetCultureInfo throws on a name it does not
        /// know.
        /// </summary>
        protected override string TranslatePlaceholders(string formLanguage)
        {
            return Lexicon.IsNullOrDefaultLanguage(formLanguage)
                ? Resources.Sign
                : Resources.ResourceManager.GetString(nameof(Resources.Sign), CultureInfo.GetCultureInfo(formLanguage));
        }

        #endregion
    }
}
