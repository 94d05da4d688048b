/*
 * Builds one form row: a caption label docked on the left and an editor of type TEditor filling
 * the rest, plus a read-only popup that shows the full caption when it is too wide for its space.
 * Render must run first, because it creates the label and the editor that Translate, Dispose and
 * the resize handler all use. Translate replaces the caption with a per-language text, flags
 * missing translations through HighlightManager and passes validation on to the editor types it
 * knows. When the editor is tapped, ScrollIntoView asks the host, through the constructor's
 * delegate, to scroll the row away from the window edges before the tap goes on.
 */
using Obberio.Models.Document;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.Editors;


namespace UIUtilities.Fields
{
    public class Field<TEditor> : DockPanel, IField, IDisposable, IEditorBuilder<TEditor> where TEditor : class, IEditor, new()
    {
        private static class Constants
        {
            /// <summary>
            /// Smallest gap, in pixels, kept between the row and the top or bottom edge of the
            /// window; ScrollIntoView scrolls only when the gap is smaller than this.
            /// </summary>
            public const int VerticalScrollOffset = 10;
        }

        public event Action<TEditor> EditorBuilt;
        /// <summary>
        /// Scroll request handed in by the host: the first argument is the distance to scroll,
        /// positive when the row sits too low and negative when it sits too high, and the second is
        /// run once scrolling has finished.
        /// </summary>
        private Action<double, Action> AddVerticalScrollOffset { get; }
        private TEditor Editor { get; set; }
        public string Caption { get; set; }
        public Dictionary<string, string> TranslatedCaptions { get; set; }
        public Label CaptionLabel { get; set; }
        public float EditorMinimumWidth { get; set; }
        public bool ReadOnly => Editor.ReadOnly;
        public bool IsHidden { get; set; }
        public string Id { get; set; }
        public FrameworkElement View { get; set; }
        /// <summary>
        /// Explicit interface member that exposes the typed editor as a plain IEditor; it stays
        /// null until Render has run.
        /// </summary>
        IEditor IField.Editor => Editor;
        private MemoPopupBox PopupBox { get; set; }
        public HighlightManager HighlightManager { get; }
        public double MaxWidthForFieldCaption { get; set; }

        public Field(Action<double, Action> addVerticalScrollOffset)
        {
            AddVerticalScrollOffset = addVerticalScrollOffset;

            HighlightManager = new HighlightManager();
        }

        public void Render(float fieldWidth, string language = null)
        {
            CaptionLabel = new Label
            {
                Content = new TextBlock { Text = Caption, TextTrimming = TextTrimming.CharacterEllipsis, TextWrapping = TextWrapping.Wrap }
            };
            CaptionLabel.SetValue(DockPanel.DockProperty, Dock.Left);
            CaptionLabel.Height = 68;
            CaptionLabel.FontSize = 24;
            CaptionLabel.Foreground = new SolidColorBrush(UIConstants.FieldsCaption.TextColor);
            CaptionLabel.Margin = new Thickness(28, 0, 0, 0);
            CaptionLabel.VerticalContentAlignment = VerticalAlignment.Center;
            // The tap opens the popup only after SetupPopupBox has created it; for a caption that
            // fits, PopupBox stays null and the tap does nothing.
            CaptionLabel.BindTapEvent(() =>
            {
                PopupBox?.ShowModal();
            });
            this.Children.Add(CaptionLabel);

            // The 28 subtracted matches the label's left margin. For example, fieldWidth 500 and
            // EditorMinimumWidth 200 leave 272 pixels for the caption; a minimum editor width
            // larger than the field clamps this to 0.
            MaxWidthForFieldCaption = Math.Max(fieldWidth - 28 - EditorMinimumWidth, 0);

            if (Caption.MeasureString(CaptionLabel).Width > MaxWidthForFieldCaption)
            {
                SetupPopupBox(Caption);
            }

            Editor = new TEditor();
            // EditorBuilt handlers see the new editor before the alignment and font size below are
            // applied, so those two lines override whatever the handlers set for them.
            EditorBuilt.Execute(Editor);
            Editor.TextAlignment = TextAlignment.Right;
            Editor.FontSize = 20;
            // Each tap on the editor adds ScrollIntoView to the tap's queue, which passes in its
            // continuation as the callback.
            Editor.Tapping += (queue) =>
            {
                queue.Enqueue(ScrollIntoView);
            };
            Editor.RefreshUI(true);
            this.Children.Add(Editor.MainView.FrameworkElement);
            // Resizing the main window re-checks whether the caption fits; Dispose removes this
            // handler.
            Application.Current.MainWindow.SizeChanged += HandleWidthCaption;
        }

        public void Translate(string language = null, bool shouldValidateMissingTranslation = false, Dictionary<string, Dictionary<string, string>> fieldLinkerTranslations = null)
        {
            // A translation is used only for a non-default language that has an entry in
            // TranslatedCaptions; finding one also clears any earlier missing-translation
            // highlight.
            if (!Lexicon.IsNullOrDefaultLanguage(language) && TranslatedCaptions is not null && TranslatedCaptions.TryGetValue(language, out string translatedCaption))
            {
                (CaptionLabel?.Content as TextBlock).Text = translatedCaption;
                HighlightManager.Remove(HighlightType.MissingTranslation);
            }
            else
            {
                (CaptionLabel?.Content as TextBlock).Text = Caption;
                // The caption falls back to its base text. It is highlighted as missing only when
                // a non-default language was asked for and validation is requested; otherwise any
                // old highlight is removed.
                if (!Lexicon.IsNullOrDefaultLanguage(language) && shouldValidateMissingTranslation)
                    HighlightManager.TryAdd(new Highlight(
                        show: () => { CaptionLabel.Foreground = HighlightManager.Constants.MissingTranslationBrush; },
                        hide: () => { CaptionLabel.Foreground = new SolidColorBrush(UIConstants.FieldsCaption.TextColor); },
                        type: HighlightType.MissingTranslation
                    ));
                else
                    HighlightManager.Remove(HighlightType.MissingTranslation);
            }
            var captionText = CaptionLabel?.Content as TextBlock;
            var measuredString = captionText.Text.MeasureString(CaptionLabel);

            // The caption is measured again because its text may have changed length. If it fits,
            // the label takes the field's width and is disabled, so it no longer takes taps.
            if (measuredString.Width > MaxWidthForFieldCaption)
            {
                SetupPopupBox(captionText.Text);
            }
            else
            {
                CaptionLabel.Width = Width;
                CaptionLabel.IsEnabled = false;
            }

            Editor.TranslatedLanguage = language;
            // Only these four editor types get a missing-translation check; any other editor gets
            // only the language set on the line above.
            switch (Editor)
            {
                case ComboEditor selectionComboEditor:
                    selectionComboEditor.ValidateIfMissingTranslations(language, shouldValidateMissingTranslation);
                    break;
                case ListComboEditor selectionComboEditor:
                    selectionComboEditor.ValidateIfMissingTranslations(language, shouldValidateMissingTranslation);
                    break;
                case TextEditor textEditor:
                    textEditor.ValidateIfMissingTranslations(language, shouldValidateMissingTranslation, fieldLinkerTranslations);
                    break;
                case StateEditor stateEditor:
                    // A StateEditor is validated only when both the caller and the editor itself
                    // ask for it.
                    stateEditor.ValidateIfMissingTranslations(language, shouldValidateMissingTranslation && stateEditor.ShouldValidateMissingTranslation);
                    break;
            }
        }

        public void SetupPopupBox(string caption)
        {
            // The label is capped to the available width and enabled, so a tap on it can open the
            // popup.
            CaptionLabel.Width = MaxWidthForFieldCaption;
            CaptionLabel.IsEnabled = true;

            // The popup is created once and reused. Both confirming and pressing the dark
            // background just close it, and it is read-only because it only displays the caption.
            if (PopupBox == null)
            {
                PopupBox = new MemoPopupBox(CaptionLabel, 68, MaxWidthForFieldCaption);
                PopupBox.Confirm += () =>
                {
                    PopupBox.HideModal();
                };
                PopupBox.DarkForegroundPressed += () =>
                {
                    PopupBox.HideModal();
                };
                PopupBox.ReadOnly = true;
            }
            // The text is replaced on every call, so a caption changed by Translate or by a resize
            // shows up in the existing popup.
            PopupBox.Text = caption;
        }

        private void ScrollIntoView(Action callback)
        {
            Point point = this.PointToMainWindow();
            double borderSize = SystemParameters.ResizeFrameHorizontalBorderHeight +
                                SystemParameters.ResizeFrameVerticalBorderWidth +
                                SystemParameters.FixedFrameHorizontalBorderHeight +
                                SystemParameters.FixedFrameVerticalBorderWidth;
            // Usable height is the window's height minus the title bar and both frame borders, all
            // in the main window's coordinates.
            double windowHeight = Application.Current.MainWindow.ActualHeight - SystemParameters.CaptionHeight - (borderSize * 2);
            double fieldBottom = point.Y + ActualHeight;
            double bottomOffset = windowHeight - fieldBottom;
            // The top check leaves an extra 40 pixels above the row.
            double topOffset = point.Y - 40;
            // The bottom edge is checked first. For example, windowHeight 800, point.Y 760 and
            // ActualHeight 68 give fieldBottom 828 and bottomOffset -28, so the host is asked to
            // scroll 10 - (-28) = 38.
            if (bottomOffset < Constants.VerticalScrollOffset)
            {
                AddVerticalScrollOffset.Execute(Constants.VerticalScrollOffset - bottomOffset, () =>
                {
                    // Layout is refreshed before the callback so that the continuation sees the
                    // row at its scrolled position.
                    UpdateLayout();
                    callback.Execute();
                });
            }
            else if (topOffset < Constants.VerticalScrollOffset)
            {
                // Here the distance is negative. For example, point.Y 30 gives topOffset -10, so
                // the host is asked to scroll -10 - 10 = -20.
                AddVerticalScrollOffset.Execute(topOffset - Constants.VerticalScrollOffset, () =>
                {
                    UpdateLayout();
                    callback.Execute();
                });
            }
            else
                callback.Execute();
        }

        public void Dispose()
        {
            // Unhooking the handler keeps the main window from holding on to this field after
            // disposal.
            Application.Current.MainWindow.SizeChanged -= HandleWidthCaption;
            Editor.SafeDispose();
        }

        private void HandleWidthCaption(object e, SizeChangedEventArgs args)
        {
            // Here the limit is based on the window's new width minus an extra 5 pixels. For
            // example, a width of 900 with EditorMinimumWidth 300 gives 567.
            MaxWidthForFieldCaption = Math.Max(args.NewSize.Width - 28 - EditorMinimumWidth - 5, 0);
            var captionText = (CaptionLabel.Content as TextBlock).Text;

            // This handler can only turn the popup on; a wider window does not undo an earlier
            // SetupPopupBox here.
            if (captionText.MeasureString(CaptionLabel).Width > MaxWidthForFieldCaption)
            {
                SetupPopupBox(captionText);
            }
        }
    }
}
