/*
 * Hosts a search button and a SearchCriteriaContainer inside a grid whose width and height grow
 * and shrink as the search opens, closes or changes size. Open and Close begin or end editing in
 * the container and animate to a target size. Later container size changes arrive through
 * TotalSizeChanged and are applied unless an animation is running. Chips come from the criteria
 * list's CriteriaSelected event or from AddCriteria, and container events are forwarded to this
 * field's own events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.TagComponents.Models;

namespace UIUtilities.TagComponents
{
    public partial class SearchField : Grid
    {
        public event Action<Key> NavigationKeyPressed;

        public event Action CriteriaChanged;

        public event Action SearchEnded;

        public SearchField(ICriteriaList criteriaList, Action<Action> searchTapped)
        {
            CriteriaList = criteriaList;
            CriteriaList.CriteriaSelected += HandleCriteriaSelected;
            SearchTapped = searchTapped;
            Width = Constants.WidthWithoutCriteriaContainer;
            Height = 40;

            // The background sits below the content and starts fully transparent; tapping it calls
            // the search callback with no continuation.
            SearchBackground = new Border
            {
                CornerRadius = new CornerRadius(5),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Background = new SolidColorBrush(Constants.BackgroundColor) { Opacity = 0 }
            };
            SearchBackground.BindTapEvent(() => SearchTapped?.Execute(null));
            Children.Add(SearchBackground);
            SetZIndex(SearchBackground, 7);

            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(Constants.CriteriaContainerMargins)
            };
            Children.Add(Content);
            SetZIndex(Content, 8);

            SearchButton = new BasicButton
            {
                BackgroundColor = Colors.Transparent,
                Icon = Fa.Solid.Magnifyingglass,
                IconSize = 30,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            SearchButton.Element.Height = 34;
            SearchButton.Element.Width = 50;
            SearchButton.Tapped += _ => SearchTapped?.Execute(null);

            Content.Children.Add(SearchButton.Element);
            SetZIndex(SearchButton.Element, 8);

            // At most three rows of 760 px. Size, editing and chip events from the container drive
            // this field's own events and sizing.
            CriteriaContainer = new SearchCriteriaContainer(3, Constants.MaxCriteriaContainerWidth);
            CriteriaContainer.TotalSizeChanged += HandleCriteriaContainerSizeChanged;
            CriteriaContainer.EditingForcedEnd += () => SearchEnded?.Execute();
            CriteriaContainer.TextEditingChanged += UpdateMatchTerm;
            CriteriaContainer.CriteriaChanged += () => CriteriaChanged?.Execute();
            CriteriaContainer.NavigationKeyPressed += k => NavigationKeyPressed?.Execute(k);
            CriteriaContainer.VerticalAlignment = VerticalAlignment.Stretch;
            CriteriaContainer.HorizontalAlignment = HorizontalAlignment.Stretch;
            CriteriaContainer.Visibility = Visibility.Collapsed;
            Content.Children.Add(CriteriaContainer);
        }

        private ICriteriaList CriteriaList { get; }
        private StackPanel Content { get; }
        private Border SearchBackground { get; }
        private BasicButton SearchButton { get; }
        private Action<Action> SearchTapped { get; }
        private SearchCriteriaContainer CriteriaContainer { get; }

        /// <summary>
        /// While IsAnimating is true, size change events from the container are ignored so a
        /// running resize is not cut short.
        /// </summary>
        private bool IsOpen { get; set; }
        private bool IsAnimating { get; set; }

        public static class Constants
        {
            public const double InitialContentHeight = 34;
            public const double CriteriaContainerMargins = 3;
            public const double CriteriaViewMargins = 2;
            public const double SearchFieldMinExpandedWidth = 500;
            public const double WidthWithoutCriteriaContainer = 56;
            public const double MaxCriteriaContainerWidth = 760;
            public const double StretchAnimationTime = 0.35;

            public static readonly Color BackgroundColor = Color.FromArgb(255, 221, 221, 221);
        }

        public IEnumerable<Criteria> Criterias => CriteriaContainer.Criterias;
        public Brush BackgroundBrush => SearchBackground.Background;
        public string CurrentSearchTerm => CriteriaContainer.CurrentText;

        public void HandleCriteriaSelected(IEnumerable<EscapedCriteria> matchingCriterias)
        {
            // The match term is reset before chips are added, and each added chip then raises
            // CriteriaChanged.
            CriteriaList.UpdateMatchTerm(null);

            foreach (var c in matchingCriterias)
            {
                AddCriteria(c.Item, c.Type);
            }
        }

        public void AddCriteria(string name, CriteriaType type)
        {
            // Any type other than Name becomes a tag view.
            CriteriaView c = type == CriteriaType.Name ? new NameView(name) : new TagView(name, true);
            c.Margin = new Thickness(Constants.CriteriaViewMargins);
            c.BindTapEvent(_ => SearchTapped?.Execute(null), c.RemoveButton.Element);
            CriteriaContainer.AddCriteria(c);
            UIThreadHandler.ForceRefresh();
        }

        private void HandleCriteriaContainerSizeChanged()
        {
            if (IsAnimating)
            {
                return;
            }

            IsAnimating = true;
            double width;
            if (IsOpen)
            {
                // Open width is at least 500, e.g. content 300 gives max(500, 356) = 500 and
                // content 600 gives 656. A closed, empty field shrinks to the 56 px button area.
                width = Math.Max(Constants.SearchFieldMinExpandedWidth, Constants.WidthWithoutCriteriaContainer + CriteriaContainer.ContentWidth);
            }
            else
            {
                width = Constants.WidthWithoutCriteriaContainer;
                if (!CriteriaContainer.Empty)
                {
                    width += CriteriaContainer.ContentWidth;
                }
            }

            // Adds the two 3 px container margins, so one 34 px row gives 40, the field's starting
            // height.
            double height = CriteriaContainer.ContentHeight + 6;
            // Resizes are animated only while closed; while open they are applied at once.
            RefreshSizeAndPositioning(width, height, !IsOpen, () => IsAnimating = false);
        }

        public void Open(bool animated)
        {
            if (IsOpen)
            {
                return;
            }

            IsOpen = true;
            // IsAnimating is set before BeginEditing so the size event it raises is ignored; the
            // callback then applies the final size with IsAnimating cleared.
            IsAnimating = true;
            CriteriaContainer.Visibility = Visibility.Visible;
            CriteriaContainer.BeginEditing();
            double width = Math.Max(Constants.SearchFieldMinExpandedWidth, Constants.WidthWithoutCriteriaContainer + CriteriaContainer.ContentWidth);
            RefreshSizeAndPositioning(width, CriteriaContainer.ContentHeight + 2 * Constants.CriteriaContainerMargins, animated, () =>
            {
                IsAnimating = false;
                HandleCriteriaContainerSizeChanged();
            });
        }

        public void Close(bool animated, Action callback)
        {
            // The callback runs even when already closed, so callers can chain on it
            // unconditionally.
            if (!IsOpen)
            {
                callback?.Execute();
                return;
            }

            IsOpen = false;
            // Set before EndEditing so its size event does not start a competing resize.
            IsAnimating = true;
            CriteriaContainer.EndEditing();
            if (CriteriaContainer.Empty)
            {
                CriteriaContainer.Visibility = Visibility.Collapsed;
            }

            double width = Constants.WidthWithoutCriteriaContainer + (CriteriaContainer.Empty ? 0 : CriteriaContainer.ContentWidth);
            RefreshSizeAndPositioning(width, CriteriaContainer.ContentHeight + 2 * Constants.CriteriaContainerMargins, animated, () =>
            {
                IsAnimating = false;
                callback?.Execute();
            });
        }

        private void RefreshSizeAndPositioning(double width, double height, bool animated, Action callback)
        {
            // The container gets whatever the button area leaves, clamped at zero, before the
            // outer size changes.
            CriteriaContainer.Width = Math.Max(0, width - Constants.WidthWithoutCriteriaContainer);
            CriteriaContainer.Height = Math.Max(0, height - 2 * Constants.CriteriaContainerMargins);
            if (!animated)
            {
                // Passing null removes any running animation on the property so the local values
                // set next take effect.
                BeginAnimation(WidthProperty, null);
                BeginAnimation(HeightProperty, null);
                Width = width;
                Height = height;
                callback?.Execute();
                return;
            }

            WpfAnimation.AnimateDouble(Constants.StretchAnimationTime, this, WidthProperty, width, EasingFunctions.Cubic);
            // Only the height animation carries the callback, and both animations share the same
            // duration.
            WpfAnimation.AnimateDouble(Constants.StretchAnimationTime, this, HeightProperty, height, EasingFunctions.Cubic, callback);
        }

        public void UpdateMatchTerm()
        {
            CriteriaList.UpdateMatchTerm(CurrentSearchTerm, Criterias);
        }

        public void UpdateLongestCriteria(List<ICriteria> criterias)
        {
            CriteriaContainer.UpdateLongestCriteria(criterias);
        }

        /// <summary>
        /// Container.Clear does not raise a size change by itself, so UpdateSize is called at the
        /// end to report the empty single-row size.
        /// </summary>
        public void Clear(bool animated)
        {
            CriteriaContainer.EndEditing();
            if (animated)
            {
                WpfAnimation.AnimateVisibility(0.2, CriteriaContainer, Visibility.Hidden, EasingFunctions.Cubic);
            }
            CriteriaContainer.Clear();
            CriteriaContainer.Visibility = Visibility.Visible;
            CriteriaList.UpdateMatchTerm(null);
            CriteriaContainer.UpdateSize();
        }
    }
}
