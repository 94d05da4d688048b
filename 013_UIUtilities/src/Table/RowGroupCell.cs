/*
 * Builds a grey group-header band for a table, made of a bold caption inside a 35-high Border and
 * optionally split into a sticky half and a scrollable half. The constructor fills one or two
 * Borders that the table container places in its grids. Translate swaps the caption text and
 * toggles a missing-translation highlight, and RefreshCaptionPopup adds a tap-to-read popup once
 * the caption no longer fits.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UIUtilities.Editors;

namespace UIUtilities.Table
{
    public class RowGroupCell
    {
        public static class Constants
        {
            public const int CellHeight = 35;
            public static readonly Color RowGroupBackgroundColor = Color.FromRgb(235, 235, 235);
            /// <summary>
            /// The sticky half leaves out the right edge and the scrollable half leaves out the
            /// left edge, so the two halves read as one band; a cell that is not split uses
            /// RowGroupThickness with both edges.
            /// </summary>
            public static readonly Thickness StickyRowGroupThickness = new Thickness(1, 0.5, 0, 0.5);
            public static readonly Thickness ScrollableRowGroupThickness = new Thickness(0, 0.5, 1, 0.5);
            public static readonly Thickness RowGroupThickness = new Thickness(1, 0.5, 1, 0.5);
        }

        public HighlightManager HighlightManager { get; } = new HighlightManager();

        public RowGroupCell(string text, Dictionary<string, string> translatedCaptions, double minTableScrollOffset, bool isSticky)
        {
            ScrollableRowGroupCell = CreateRowGroupCell();
            CaptionText = text;
            TranslatedCaptions = translatedCaptions;
            Caption = new TextBlock()
            {
                Foreground = new SolidColorBrush(Colors.Black),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(20, 0, 0, 0)
            };
            // When split, only the sticky Border shows the caption. The scrollable Border holds a
            // fully transparent TextBlock with the same text, which
            // StickyTableContainer.RemoveRowGroupCell can match, since it looks up Borders in the
            // scrollable grid by their TextBlock's Text.
            if (isSticky)
            {
                StickyRowGroupCell = CreateRowGroupCell();
                StickyRowGroupCell.Child = Caption;
                StickyRowGroupCell.BorderThickness = Constants.StickyRowGroupThickness;
                ScrollableRowGroupCell.Child = new TextBlock()
                {
                    Text = text,
                    Opacity = 0
                };
                ScrollableRowGroupCell.BorderThickness = Constants.ScrollableRowGroupThickness;
            }
            else
            {
                ScrollableRowGroupCell.Child = Caption;
                ScrollableRowGroupCell.BorderThickness = Constants.RowGroupThickness;
            }
            // Text writes through to Caption, so it has to come after Caption is created.
            Text = text;
            MinTableScrollOffset = minTableScrollOffset;
            MaxTableScrollOffset = minTableScrollOffset;
        }

        public TextBlock Caption { get; private set; }
        public double CurrentOffsetY { get; set; }
        public double MinTableScrollOffset { get; set; }
        public double MaxTableScrollOffset { get; set; }
        public string Text
        {
            get => Caption.Text;
            private set
            {
                Caption.Text = value;
            }
        }
        /// <summary>
        /// Keeps the constructor text as the fallback for Translate, because Text itself is
        /// overwritten by translations.
        /// </summary>
        private string CaptionText { get; }
        private Dictionary<string, string> TranslatedCaptions { get; }
        public Border StickyRowGroupCell { get; set; }
        public Border ScrollableRowGroupCell { get; set; }
        private MemoPopupBox PopupBox { get; set; }

        /// <summary>
        /// A translation is used only for a non-default language that has an entry in
        /// TranslatedCaptions; otherwise the original caption comes back. With {"de": "Gruppe"},
        /// Translate("de") shows Gruppe and clears the highlight, while Translate("fr", true) shows
        /// the original text and adds a MissingTranslation highlight.
        /// </summary>
        public void Translate(string language, bool shouldValidateMissingTranslation = false)
        {
            if (!Obberio.Models.Document.Lexicon.IsNullOrDefaultLanguage(language) && TranslatedCaptions != null && TranslatedCaptions.TryGetValue(language, out string newCaption))
            {
                Text = newCaption;
                HighlightManager.Remove(HighlightType.MissingTranslation);
            }
            else
            {
                Text = CaptionText;
                if (!Obberio.Models.Document.Lexicon.IsNullOrDefaultLanguage(language) && shouldValidateMissingTranslation)
                {
                    // The highlight's show and hide actions switch the caption foreground between
                    // the missing-translation brush and black.
                    HighlightManager.TryAdd(new Highlight(
                    show: () =>
                    {
                        Caption.Foreground = HighlightManager.Constants.MissingTranslationBrush;
                    },
                    hide: () =>
                    {
                        Caption.Foreground = new SolidColorBrush(Colors.Black);
                    }
                    , HighlightType.MissingTranslation));
                }
                else
                {
                    HighlightManager.Remove(HighlightType.MissingTranslation);
                }
            }
        }

        public void RefreshCaptionPopup()
        {
            // Compares the available width (the sticky Border if there is one, else the scrollable
            // one) with the caption's measured width at its font size. The PopupBox null check
            // makes the setup run at most once.
            if (((StickyRowGroupCell?.Width) ?? ScrollableRowGroupCell.Width) < Text.MeasureString((int)Caption.FontSize).Width && PopupBox == null)
            {
                // The handler reads PopupBox only when tapped, which happens after PopupBox is
                // assigned below.
                Caption.BindTapEvent(() =>
                {
                    PopupBox.ShowModal();
                });
                Caption.Cursor = Cursors.Hand;
                PopupBox = new MemoPopupBox(Caption, height: 68, width: UIConstants.GetFormViewWidth() - 99);
                PopupBox.Text = Text;
                PopupBox.Confirm += () => PopupBox.HideModal();
                PopupBox.DarkForegroundPressed += () => PopupBox.HideModal();
                PopupBox.ReadOnly = true;
            }
        }

        /// <summary>
        /// Height 35 matches Constants.CellHeight. Left alignment lets the Width set by the
        /// container (see AddRowGroupCell) decide the band's size.
        /// </summary>
        public Border CreateRowGroupCell()
        {
            return new Border
            {
                Background = new SolidColorBrush(Constants.RowGroupBackgroundColor),
                BorderBrush = new SolidColorBrush(Color.FromArgb(255, 217, 217, 217)),
                Height = 35,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
        }
    }
}
