/*
 * Lays out removable criteria chips on a canvas in up to MaxRows rows, with an inline text box
 * after the last chip while editing. Rows form a linked chain, so RepositionElements can walk it
 * from the first row, pull chips up into freed space, decide whether the text box needs a new row
 * or can drop an empty last row, and then move every chip. AddCriteria, RemoveCriteria, Backspace
 * on an empty box and every text change all end in RepositionElements. The resulting content size
 * is reported through TotalSizeChanged, and the owner hears about edits, chip changes and
 * navigation keys through the other events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.TagComponents.Models;

namespace UIUtilities.TagComponents
{
    public partial class SearchCriteriaContainer : Canvas
    {
        public event Action TextEditingChanged;
        public event Action CriteriaChanged;
        public event Action<Key> NavigationKeyPressed;
        public event Action EditingForcedEnd;
        public event Action TotalSizeChanged;
        public SearchCriteriaContainer(int maxRows, double maxRowWidth) : this(maxRows, maxRowWidth, 30)
        {
        }

        public SearchCriteriaContainer(int maxRows, double maxRowWidth, double criteriaHeight)
        {
            // MaxWidth and MaxRowWidth hold the same value; AddNewRow sizes new rows from MaxWidth
            // and Clear sizes its fresh row from MaxRowWidth.
            MaxRows = maxRows;
            MaxWidth = maxRowWidth;
            MaxRowWidth = maxRowWidth;

            // Each row is the chip height plus its margin on both sides, e.g. 30 + 2 * 2 = 34;
            // ContentHeight is always RowHeight times the row count.
            ContentHeight = RowHeight = criteriaHeight + (Constants.CriteriaViewMargins * 2);
            Background = null;

            IsEditing = false;
            IsEditingLock = new object();
            CanFitMoreCriterias = true;

            AllCriterias = new List<CriteriaLayout>();

            // There is always at least one row, and CurrentRow is always the last one in the list.
            Rows = new List<CriteriaRow>
            {
                new CriteriaRow(0, maxRowWidth, RowHeight)
            };
            CurrentRow = Rows[0];

            CriteriaTextBox = new CriteriaTextBox()
            {
                Height = criteriaHeight,
                Margin = new Thickness(Constants.CriteriaViewMargins),
                Visibility = Visibility.Collapsed,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            Children.Add(CriteriaTextBox);

            TextBox = new TextBox()
            {
                MaxLines = 1,
                MinWidth = Constants.TextBoxMinWidth,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                Foreground = Brushes.White,
                FontSize = Constants.TextBoxFontSize,
                CaretBrush = new SolidColorBrush(Color.FromRgb(57, 96, 240)),
                Focusable = false,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Every text change, including the Clear calls in AddCriteria and EndEditing, lays the
            // elements out again because the text box width changes.
            TextBox.TextChanged += (_, __) => TextChanged();
            TextBox.PreviewKeyDown += (_, e) => HandlePreviewKeyDown(e);
            CriteriaTextBox.Child = TextBox;
        }

        /// <summary>
        /// Deferred projection: each enumeration builds new Criteria objects from the chip titles
        /// and types, in insertion order.
        /// </summary>
        public IEnumerable<Criteria> Criterias => AllCriterias.Select(c => new Criteria(c.CriteriaView.Title, c.CriteriaView.Type));
        public bool Empty => AllCriterias.Count == 0;
        public string CurrentText => TextBox.Text;
        public double ContentWidth { get; private set; }
        public double ContentHeight { get; private set; }
        public bool IsEditing { get; private set; }

        /// <summary>
        /// Used only by BeginEditing and EndEditing around their changes to the edit state.
        /// </summary>
        private object IsEditingLock { get; }
        private int MaxRows { get; }
        private double MaxRowWidth { get; }
        private double RowHeight { get; }
        /// <summary>
        /// Estimated width of the widest known criteria; it only ever grows, because
        /// UpdateLongestCriteria combines it with Math.Max, and Clear leaves it unchanged.
        /// </summary>
        private double LongestCriteria { get; set; }
        /// <summary>
        /// Goes false once the last allowed row cannot take the widest criteria, which blocks
        /// BeginEditing until a removal frees space.
        /// </summary>
        public bool CanFitMoreCriterias { get; private set; }

        private List<CriteriaLayout> AllCriterias { get; }
        private List<CriteriaRow> Rows { get; }
        private CriteriaTextBox CriteriaTextBox { get; }
        private TextBox TextBox { get; }

        private CriteriaRow CurrentRow { get; set; }

        public void FocusTextBox()
        {
            // The text box is focusable only while editing, so this does nothing outside an
            // editing session.
            if (TextBox.Focusable)
            {
                TextBox.Focus();
            }
        }

        public void BeginEditing() => BeginEditing(false);
        /// <summary>
        /// Forced mode skips the already-editing check so that RemoveCriteria can show the text box
        /// again after space is freed while IsEditing is still true.
        /// </summary>
        private void BeginEditing(bool forced)
        {
            if (!forced && IsEditing)
            {
                return;
            }

            lock (IsEditingLock)
            {
                if (!CanFitMoreCriterias)
                {
                    return;
                }

                CriteriaTextBox.Visibility = Visibility.Visible;
                TextBox.Focusable = true;
                TextBox.Focus();
                IsEditing = true;
                // Showing the text box changes the last row's width, so layout and reported size
                // must be recalculated.
                RepositionElements();
            }
        }

        public void EndEditing()
        {
            if (!IsEditing)
            {
                return;
            }

            lock (IsEditingLock)
            {
                CriteriaTextBox.Visibility = Visibility.Collapsed;
                TextBox.Focusable = false;
                IsEditing = false;
                // Layout runs before the text is cleared; the Clear then triggers TextChanged and
                // lays out again.
                RepositionElements();
                TextBox.Clear();
            }
        }

        public void AddCriteria(CriteriaView criteria)
        {
            // The typed text is stored with the chip so Backspace on an empty box can put it back
            // into the text box.
            CriteriaLayout layout = new CriteriaLayout(criteria)
            {
                SearchTerm = TextBox.Text
            };
            // The handler is kept on the layout so it can be unsubscribed later from
            // RemoveCriteria and Clear.
            layout.ViewRemoveTapped = (_) => RemoveCriteria(layout);

            criteria.RemoveTapped += layout.ViewRemoveTapped;
            AllCriterias.Add(layout);
            // CanFit runs first on every call and measures the chip, so DesiredWidth is valid
            // before Add reads it. Once MaxRows is reached, the chip still goes into the last row
            // even if it does not fit.
            if (!CurrentRow.CanFit(layout) && Rows.Count != MaxRows)
            {
                AddNewRow();
            }
            CurrentRow.Add(layout);
            Children.Add(criteria);
            UIThreadHandler.ForceRefresh();

            // Clearing non-empty text already triggers TextChanged, which repositions; only the
            // empty case needs an explicit call.
            if (!string.IsNullOrEmpty(TextBox.Text))
            {
                TextBox.Clear();
            }
            else
            {
                RepositionElements();
            }

            // Example: with 3 of 3 rows in use, 120 px left and a longest criteria of 150 px,
            // adding stops and EditingForcedEnd is raised.
            if (Rows.Count == MaxRows && CurrentRow.RemainingWidth < LongestCriteria)
            {
                CanFitMoreCriterias = false;
                EditingForcedEnd?.Execute();
            }

            CriteriaChanged?.Execute();

            if (IsEditing)
            {
                TextBox.Focus();
            }
        }

        private void RemoveCriteria(CriteriaLayout criteria)
        {
            criteria.CriteriaView.RemoveTapped -= criteria.ViewRemoveTapped;

            // Interaction stays disabled until the row's removal animation finishes and the
            // callback below turns it back on.
            UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage?.Execute("False in RemoveCriteria");
            UIThreadHandler.InteractionEnabled = false;
            // Removal is animated only when not editing. The list and children are updated in the
            // callback, after the chip has collapsed.
            RemoveCriteriaFromRow(Rows[criteria.Row], criteria, animated: !IsEditing, () =>
            {
                AllCriterias.Remove(criteria);
                Children.Remove(criteria.CriteriaView);

                if (!CanFitMoreCriterias)
                {
                    // Space counts as free when a row can still be added or the last row can take
                    // the widest criteria.
                    if (Rows.Count < MaxRows || CurrentRow.RemainingWidth >= LongestCriteria)
                    {
                        CanFitMoreCriterias = true;
                        if (IsEditing)
                        {
                            BeginEditing(forced: true);
                        }
                    }
                }
                UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage?.Execute("True in RemoveCriteria");
                UIThreadHandler.InteractionEnabled = true;

                CriteriaChanged?.Execute();

                if (IsEditing)
                {
                    TextBox.Focus();
                }
            });
        }

        /// <summary>
        /// The row hides the chip, and only afterwards the whole layout is recalculated and the
        /// caller's callback runs.
        /// </summary>
        private void RemoveCriteriaFromRow(CriteriaRow row, CriteriaLayout criteria, bool animated, Action callback = null)
        {
            row.Remove(criteria, animated, () =>
            {
                RepositionElements(animated);
                callback?.Execute();
            });
        }

        public void Clear()
        {
            // Handlers are detached first so cleared views no longer call back into this
            // container.
            AllCriterias.ForEach(c => c.CriteriaView.RemoveTapped -= c.ViewRemoveTapped);
            AllCriterias.Clear();
            Rows.Clear();

            // A new single row replaces the chain, so the text box goes back to the origin.
            CurrentRow = new CriteriaRow(0, MaxRowWidth, RowHeight);
            Rows.Add(CurrentRow);

            SetLeft(CriteriaTextBox, 0);
            SetTop(CriteriaTextBox, 0);
            Children.Clear();
            Children.Add(CriteriaTextBox);
            TextBox.Clear();
            CanFitMoreCriterias = true;
        }

        /// <summary>
        /// An empty list leaves the current maximum unchanged; Max would otherwise throw on an
        /// empty sequence.
        /// </summary>
        public void UpdateLongestCriteria(List<ICriteria> criterias)
        {
            if (criterias.Any())
            {
                LongestCriteria = Math.Max(LongestCriteria, criterias.Max(GetCriteriaLength));
            }
        }

        private double GetCriteriaLength(ICriteria criteria)
        {
            // Widths are estimated from the name alone, using the tag or name view's own estimate,
            // so no view has to be created.
            return criteria.Type == CriteriaType.Tag ? TagView.EstimateWidth(criteria.Name, true) : NameView.EstimateWidth(criteria.Name, true);
        }

        private void RepositionElements(bool animated = false)
        {
            UIThreadHandler.ForceRefresh();
            // The text box is measured against the main window size so that its DesiredSize is
            // current for the fit checks below.
            CriteriaTextBox.Measure(Application.Current.MainWindow.RenderSize);
            // Recalculating from the first row cascades through NextRow and may pull chips up from
            // later rows.
            Rows[0].RecalculateCriteriaPositions();

            // An emptied last row is dropped only if the previous row has room for the text box,
            // otherwise the text box stays alone on its own row.
            if (CurrentRow.Empty)
            {
                if (Rows.Count > 1)
                {
                    if (CurrentRow.PreviousRow.RemainingWidth >= CriteriaTextBox.DesiredSize.Width)
                    {
                        RemoveLastRow();
                    }
                }
            }
            else if (CurrentRow.RemainingWidth < CriteriaTextBox.DesiredSize.Width)
            {
                if (Rows.Count != MaxRows)
                {
                    AddNewRow();
                }
            }
            MoveTextBoxTo(CurrentRow);
            UpdateSize();
            // Positions computed above are applied only now, once row changes are done, animated
            // or set directly.
            Rows[0].MoveElementsToNewPosition(animated);
        }

        public void UpdateSize()
        {
            // While editing, the text box width counts toward the current row, e.g. a 400 px row
            // plus a 60 px box gives 460.
            ContentWidth = Rows.Max(r => IsEditing && r == CurrentRow ? r.FilledWidth + CriteriaTextBox.DesiredSize.Width : r.FilledWidth);
            ContentHeight = RowHeight * Rows.Count;
            TotalSizeChanged?.Execute();
        }

        private void MoveTextBoxTo(CriteriaRow row)
        {
            SetLeft(CriteriaTextBox, row.FilledWidth);
            SetTop(CriteriaTextBox, row.RowIndex * RowHeight);
        }

        private void AddNewRow()
        {
            // Callers check Rows.Count against MaxRows before calling, so this throw guards that
            // rule.
            if (Rows.Count == MaxRows)
            {
                throw new InvalidOperationException("Cannot have that many rows");
            }

            // The new row's index is the current count, so its Top is index times RowHeight and
            // Rows[criteria.Row] stays valid.
            CriteriaRow row = new CriteriaRow(Rows.Count, MaxWidth, RowHeight);
            CurrentRow.NextRow = row;
            row.PreviousRow = CurrentRow;
            Rows.Add(row);
            CurrentRow = row;
        }

        private void RemoveLastRow()
        {
            // Only an empty last row may go, and the first row is never removed.
            if (Rows.Count == 1 || !CurrentRow.Empty)
            {
                throw new InvalidOperationException("Cannot remove specified row");
            }

            CurrentRow.PreviousRow = null;
            Rows.Remove(CurrentRow);
            CurrentRow = Rows.Last();
            CurrentRow.NextRow = null;
        }

        private void HandlePreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Backspace in an empty box turns the last chip back into editable text: it is
                // removed without animation and its saved search term becomes the text, which in
                // turn lays the elements out again.
                case Key.Back when string.IsNullOrEmpty(TextBox.Text) && AllCriterias.Count > 0:
                    e.Handled = true;
                    CriteriaLayout last = AllCriterias.Last();
                    RemoveCriteriaFromRow(Rows[last.Row], last, animated: false);
                    AllCriterias.Remove(last);
                    Children.Remove(last.CriteriaView);
                    CriteriaChanged?.Execute();
                    TextBox.Text = last.SearchTerm;
                    TextBox.MoveCaretToEnd();
                    break;
                // Enter with empty text matches no case and is left to the text box; Tab, Up and
                // Down are always forwarded and marked handled.
                case Key.Enter when !string.IsNullOrEmpty(TextBox.Text):
                case Key.Tab:
                case Key.Up:
                case Key.Down:
                    NavigationKeyPressed?.Execute(e.Key);
                    e.Handled = true;
                    break;
            }
        }

        private void TextChanged()
        {
            RepositionElements();
            TextEditingChanged?.Execute();
        }

        private sealed class CriteriaLayout
        {
            public CriteriaLayout(CriteriaView criteriaView)
            {
                CriteriaView = criteriaView;
            }

            public CriteriaView CriteriaView { get; }
            /// <summary>
            /// The removal handler subscribed to the view's RemoveTapped, kept here for
            /// unsubscribing.
            /// </summary>
            public Action<CriteriaView> ViewRemoveTapped { get; set; }
            public double DesiredWidth => CriteriaView.DesiredSize.Width;
            public string SearchTerm { get; set; }
            /// <summary>
            /// Index of the owning row; Add and RecalculateCriteriaPositions keep it in step as
            /// chips move between rows.
            /// </summary>
            public int Row { get; set; }
            /// <summary>
            /// Target position computed by RecalculateCriteriaPositions and applied later by
            /// MoveElementsToNewPosition.
            /// </summary>
            public double NextLeft { get; set; }
            public double NextTop { get; set; }
        }

        /// <summary>
        /// One row of chips, linked to its neighbours, tracking how much of its width is filled.
        /// </summary>
        private sealed class CriteriaRow
        {
            public CriteriaRow(int rowIndex, double maxWidth, double height)
            {
                RowIndex = rowIndex;
                MaxWidth = maxWidth;
                Top = height * rowIndex;
                Criterias = new List<CriteriaLayout>();
            }

            public bool Empty => Criterias.Count == 0;
            private List<CriteriaLayout> Criterias { get; }
            public double FilledWidth { get; private set; }
            public double RemainingWidth => MaxWidth - FilledWidth;

            private double MaxWidth { get; }
            public int RowIndex { get; }
            private double Top { get; }

            public CriteriaRow NextRow { get; set; }
            public CriteriaRow PreviousRow { get; set; }

            public void Add(CriteriaLayout criteria)
            {
                criteria.Row = RowIndex;
                // A new chip is placed at once at the end of the row; later layout passes may move
                // it.
                SetLeft(criteria.CriteriaView, FilledWidth);
                SetTop(criteria.CriteriaView, Top);
                Criterias.Add(criteria);
                FilledWidth += criteria.DesiredWidth;
            }

            public bool CanFit(CriteriaLayout criteria)
            {
                criteria.CriteriaView.Measure(Application.Current.MainWindow.RenderSize);
                // Measuring first makes DesiredWidth valid, since it reads the view's DesiredSize.
                return criteria.DesiredWidth <= RemainingWidth;
            }

            public void Remove(CriteriaLayout criteria, bool animated, Action callback = null)
            {
                // A chip that is no longer in this row still gets its callback, so callers never
                // wait forever.
                if (!Criterias.Contains(criteria))
                {
                    callback?.Execute();
                    return;
                }

                Criterias.Remove(criteria);

                // A duration of 0 hides the chip without visible animation; the callback still
                // comes from the animation helper.
                WpfAnimation.AnimateVisibility(animated ? Constants.AnimationsDuration : 0, criteria.CriteriaView,
                    Visibility.Collapsed, callback);
            }

            /// <summary>
            /// Lays out this row from zero, then pulls chips from the start of the next row while
            /// they fit strictly below MaxWidth, and recurses down the chain. Example: filled 700
            /// of 760 with a 50 px chip next: 750 &lt; 760, so it moves up.
            /// </summary>
            public void RecalculateCriteriaPositions()
            {
                FilledWidth = 0;
                foreach (CriteriaLayout criteria in Criterias)
                {
                    criteria.NextLeft = FilledWidth;
                    criteria.NextTop = Top;
                    FilledWidth += criteria.DesiredWidth;
                }

                if (NextRow == null)
                {
                    return;
                }

                while (NextRow.Criterias.Any() && FilledWidth + NextRow.Criterias[0].DesiredWidth < MaxWidth)
                {
                    CriteriaLayout next = NextRow.Criterias[0];
                    NextRow.Criterias.Remove(next);
                    next.NextLeft = FilledWidth;
                    next.NextTop = Top;
                    next.Row = RowIndex;
                    Criterias.Add(next);
                    FilledWidth += next.DesiredWidth;
                }

                NextRow.RecalculateCriteriaPositions();
            }

            /// <summary>
            /// Applies the NextLeft and NextTop values to this row and every row after it.
            /// </summary>
            public void MoveElementsToNewPosition(bool animated)
            {
                if (animated)
                {
                    foreach (CriteriaLayout criteria in Criterias)
                    {
                        WpfAnimation.AnimateDouble(Constants.AnimationsDuration, criteria.CriteriaView, Canvas.LeftProperty, criteria.NextLeft, EasingFunctions.Cubic);
                        WpfAnimation.AnimateDouble(Constants.AnimationsDuration, criteria.CriteriaView, Canvas.TopProperty, criteria.NextTop, EasingFunctions.Cubic);
                    }
                }
                else
                {
                    foreach (CriteriaLayout criteria in Criterias)
                    {
                        SetLeft(criteria.CriteriaView, criteria.NextLeft);
                        SetTop(criteria.CriteriaView, criteria.NextTop);
                    }
                }

                NextRow?.MoveElementsToNewPosition(animated);
            }
        }

        private static class Constants
        {
            public const int TextBoxFontSize = 18;
            public const double TextBoxMinWidth = 15;
            public const double CriteriaViewMargins = 2;
            public const double AnimationsDuration = 0.35;
        }
    }
}
