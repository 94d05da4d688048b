/*
 * Edits multi-line text. The text stays in the inline text field while it fits; once it has a line
 * break or is measured wider than the field, tapping or showing the popover opens a MemoPopupBox
 * modal instead. The modal is created lazily, reused, filled from Value each time it opens, and
 * kept in sync by RefreshValueInUI. Confirming or tapping the dark background copies the modal's
 * text back into Value and resigns. Resigning and disposal both hide the modal.
 */
using Peak.Tools;
using System;
using System.Windows;
using System.Windows.Input;

namespace UIUtilities.Editors
{
    public class MemoEditor : TextEditor
    {
        /// <summary>
        /// Hides any inherited Constants class, so Constants.EditingSpace here always resolves to
        /// this value.
        /// </summary>
        private new static class Constants
        {
            public const float EditingSpace = 5;
        }

        /// <summary>
        /// Override OnTapped to avoid to our attached behavior to be called BEFORE our mouse events
        /// </summary>
        public override void OnTapped(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Taps on icons or images inside the editor are ignored, so those elements can handle
            // the tap themselves without starting text editing.
            if (e.Source is FontAwesomeIconElement || e.Source is System.Windows.Controls.Image)
            {
                return;
            }

            if (WaitingForAiResponse)
            {
                return;
            }

            OnTapped(e, false);
        }

        /// <summary>
        /// Let Touch Keyboard Manager do its job
        /// </summary>
        public override void OnTouchUp()
        {
            TouchKeyboardManager.ResizeWindowBeforeShowingKeyboard();
        }

        /// <summary>
        /// Decides between inline editing and the modal. Null text gives false and any newline
        /// gives true. Otherwise, with text measured at 120 wide and a field 120 wide, 120 + 5 &gt;
        /// 120 gives true: the 5-unit margin opens the popup slightly before the text overflows.
        /// </summary>
        private bool HaveToShowPopup
        {
            get
            {
                if (Value == null)
                {
                    return false;
                }
                else if (Value.Contains("\n"))
                {
                    return true;
                }
                else
                {
                    return Value.MeasureString((int)FontSize).Width + Constants.EditingSpace > TextFieldWidth;
                }
            }
        }

        private MemoPopupBox MemoBox { get; set; }

        protected override void Tapped(MouseButtonEventArgs e)
        {
            // When the popup is needed, the base tap handling is skipped so the inline field does
            // not start editing; ShowPopover opens the modal instead.
            if (!HaveToShowPopup)
            {
                base.Tapped(e);
            }
        }

        public override void ShowPopover()
        {
            if (HaveToShowPopup)
            {
                // The scanner and AI buttons are refreshed after the modal opens so their state
                // matches the editor, which is still first responder.
                ShowModal();
                UpdateScannerButtonState();
                UpdateAskAiButtonState(IsFirstResponder);
            }
            else
            {
                base.ShowPopover();
            }
        }

        public override void OnResign(bool closeKeyboard)
        {
            MemoBox?.HideModal();
            OnEditingEnded();
            base.OnResign(closeKeyboard);
        }

        private void ShowModal()
        {
            if (MemoBox == null)
            {
                // Created only once and positioned relative to the editor's content view; the
                // handlers below are attached only at creation, so they are never added twice.
                MemoBox = new MemoPopupBox(boundToElement: ContentView);
                MemoBox.Confirm += () =>
                {
                    Value = MemoBox.Text;
                    OnResign(closeKeyboard: true);
                };
                MemoBox.DarkForegroundPressed += () =>
                {
                    Value = MemoBox.Text;
                    OnResign(closeKeyboard: true);
                };
            }
            // Reopening a modal that is already shown is skipped, so text typed in it is not
            // overwritten by Value.
            if (!MemoBox.IsShown)
            {
                // Mouse capture is released so the inline TextBox does not keep receiving mouse
                // input while the modal is on top.
                TextBox.ReleaseMouseCapture();
                MemoBox.Text = Value;
                MemoBox.ReadOnly = ReadOnly;
                MemoBox.ShowModal();
            }
        }

        public override void RefreshValueInUI(bool animated = true)
        {
            base.RefreshValueInUI(animated);
            // Keeps an open (or later reopened) modal showing the current Value after it changes
            // from outside.
            if (MemoBox != null)
            {
                MemoBox.Text = Value;
            }
        }

        public override void Dispose()
        {
            MemoBox?.HideModal();
            base.Dispose();
        }
    }
}
