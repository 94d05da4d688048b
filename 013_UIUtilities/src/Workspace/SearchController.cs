/*
 * Overlay for a search mode: a centred search field, a list of matching criteria below it, a
 * message when nothing matches, and a dark rectangle over the rest. The field's CriteriaList
 * reports match counts, and the handler here picks which of the list and the message is visible.
 * OpenSearch and CloseSearch run their steps through an ActionQueue so fades, blur and the field's
 * own open and close happen in order, with IsOpen changing only in the last step. Size changes of
 * the grid and of the field recompute the top row and the results position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using UIUtilities.TagComponents;
using UIUtilities.TagComponents.Models;
using UIUtilities.Properties;
using Peak.Tools;

namespace UIUtilities.Workspace;

public class SearchController: Grid
{
    /// <summary>
    /// Z-order values: the dark rectangle is drawn below the search field, and the results and
    /// message above both.
    /// </summary>
    public static class Layers {
        public const int SearchController = 6;
        public const int SearchBackground = 7;
        public const int SearchContent = 8;
    }
    
    public event Action? CriteriaChanged;
    public event Action? SearchModeEnded;

    public IEnumerable<Criteria> Criterias => SearchField.Criterias;
    public bool IsOpen { get; private set; }
    private List<EscapedCriteria> CachedCriteria { get; }
    public Brush SearchBackground => SearchField.BackgroundBrush;
    private SearchResultsController SearchResultsController { get; }
    private SearchField SearchField { get; }
    private TextBlock NoResultsText { get; }
    public Rectangle DarkForeground { get; }
    public BlurEffect? ForegroundBlurEffect { get; set; }
    
    public SearchController(List<EscapedCriteria> cachedCriteria, Action<Action> searchTapped) {
        RowDefinitions.Add(new RowDefinition {
            Height = new GridLength(200)
        });
        RowDefinitions.Add(new RowDefinition {
            Height = new GridLength(1, GridUnitType.Star)
        });
        
        Background = null;
        
        SizeChanged += HandleSizeChanged;

        //DARK SCREEN
        DarkForeground = new Rectangle {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Fill = new SolidColorBrush(Colors.Black),
            RenderTransform = new ScaleTransform(1, 2),
            RenderTransformOrigin = new Point(0.5, 0.5),
            Visibility = Visibility.Collapsed
        };
        // The fill starts fully transparent and the rectangle collapsed; OpenSearch fades the fill
        // in, and the scale transform doubles its height around its centre.
        DarkForeground.Fill.Opacity = 0;
        // Tapping the dimmed area only raises SearchModeEnded; closing is left to subscribers.
        DarkForeground.BindTapEvent(() => SearchModeEnded?.Invoke());
        //Zindex so Dark Foreground can't be on top of the SearchResultController
        Panel.SetZIndex(DarkForeground, Layers.SearchController);
        this.AddChild(DarkForeground, 0, 0, 2);
        
        //SEARCH RESULT
        SearchResultsController = new SearchResultsController {
            Visibility = Visibility.Collapsed,
            Opacity = 0.7,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextMaxHeight = 25
        };
        Panel.SetZIndex(SearchResultsController, Layers.SearchContent);
        this.AddChild(SearchResultsController, 0, 0, 2);
        
        //SEARCH FIELD
        CachedCriteria = cachedCriteria;
        var criteriaList = new CriteriaList(SearchResultsController, cachedCriteria);
        // While closed both stay hidden whatever the count. With no matches the message appears
        // only if a term has been typed, so an empty field shows neither.
        criteriaList.NumberOfMatchingResultChanged += resultsCount => {
            if (!IsOpen) {
                SearchResultsController.Visibility = Visibility.Collapsed;
                NoResultsText.Visibility = Visibility.Collapsed;
            }
            else if (resultsCount == 0) {
                SearchResultsController.Visibility = Visibility.Collapsed;
                NoResultsText.Visibility = String.IsNullOrEmpty(SearchField.CurrentSearchTerm)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
            else {
                NoResultsText.Visibility = Visibility.Collapsed;
                SearchResultsController.Visibility = Visibility.Visible;
            }
        };

        SearchField = new SearchField(criteriaList, searchTapped) {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = new SolidColorBrush(Colors.Transparent) {
                Opacity = 0.5
            }
        };
        SearchField.CriteriaChanged += () => CriteriaChanged?.Invoke();
        SearchField.SizeChanged += HandleSearchFieldSizeChanged;
        SearchField.SearchEnded += () => SearchModeEnded?.Invoke();
        SearchField.NavigationKeyPressed += HandleNavigationKeyPressed;
        Panel.SetZIndex(SearchField, Layers.SearchBackground);
        this.AddChild(SearchField);

        NoResultsText = new TextBlock {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Visibility = Visibility.Collapsed,
            Text= UIUtilities.Properties.Resources.NoResultSearch,
            Foreground = Brushes.White,
            TextAlignment = TextAlignment.Center,
            FontSize = 14,
            IsHitTestVisible = false
        };
        NoResultsText.BindTapEvent(() => SearchModeEnded?.Invoke());
        Panel.SetZIndex(NoResultsText, Layers.SearchContent);
        this.AddChild(NoResultsText, 0, 0, 2);
    }

    private void HandleSizeChanged(object sender, SizeChangedEventArgs args) {
        if (!args.HeightChanged) {
            return;
        }

        // Sizes the top row so a 415.5 tall block, the same value as Card.Constants.Height, would
        // be centred: height 815.5 gives 200, and anything at or below 415.5 gives 0.
        RowDefinitions[0].Height = new GridLength(Math.Max(0, (args.NewSize.Height - 415.5) / 2));
        UpdateSearchResultsPosition();
    }

    private void HandleSearchFieldSizeChanged(object sender, SizeChangedEventArgs args) {
        // The results width follows the field on every size change; the position only needs
        // recomputing when the height changed.
        SearchResultsController.CellWidth = SearchField.Width;
        if (!args.HeightChanged) {
            return;
        }
        
        UpdateSearchResultsPosition();
    }

    private void HandleNavigationKeyPressed(Key key) {
        var shiftKeyIsDown = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        
        switch (key) {
        // The guarded Shift+Tab case has to come before plain Tab, since an unguarded Tab case
        // above it would make it unreachable.
        case Key.Tab when shiftKeyIsDown: //Shift + Tab can also move up
        case Key.Up:
            SearchResultsController.FocusPrevious();
            break;
        case Key.Tab: //Tab can also move down
        case Key.Down: 
            SearchResultsController.FocusNext();
            break;
        case Key.Return:
            SearchResultsController.SelectFocusedItem();
            break;
        }
    }

    private void UpdateSearchResultsPosition() {
        // Puts the results 20 below the bottom of a field centred in the top row: row 200 and
        // field 60 give 70 + 60 + 20 = 150, and MaxHeight leaves 40 at the bottom of the grid.
        var yOffset = (RowDefinitions[0].Height.Value - SearchField.ActualHeight) / 2
                      + SearchField.ActualHeight
                      + 20;
        var margin = new Thickness(0, yOffset, 0, 0);

        SearchResultsController.Margin = margin;
        SearchResultsController.MaxHeight = ActualHeight - yOffset - 40;
        NoResultsText.Margin = margin;
    }

    public void UpdateMatchTerm() {
        SearchField.UpdateMatchTerm();
    }

    public void OpenSearch(bool animated, Action? callback) {
        // Step one fades the field background to 0.6; step two shows the rectangle, opens the
        // field and starts a blur to 7, continuing only when the dimming to 0.7 finishes; step
        // three marks the search open and calls back.
        var queue = new ActionQueue();
        queue.EnqueueAnimateDouble(
            0.2,
            SearchField.BackgroundBrush,
            Brush.OpacityProperty,
            0.6,
            EasingFunctions.Cubic
        );
        queue.Enqueue(next => {
            DarkForeground.Visibility = Visibility.Visible;
            SearchField.Open(animated);
            WpfAnimation.AnimateDouble(0.35, ForegroundBlurEffect, BlurEffect.RadiusProperty, 7);
            WpfAnimation.AnimateDouble(0.35, DarkForeground.Fill, Brush.OpacityProperty, 0.7, next);
        });
        queue.Enqueue(() => {
            IsOpen = true;
            callback.Execute();
        });
        queue.Run(animated);
    }

    public void CloseSearch(bool animated, Action? callback) {
        var queue = new ActionQueue();
        queue.Enqueue(next => {
            SearchResultsController.Visibility = Visibility.Collapsed;
            NoResultsText.Visibility = Visibility.Collapsed;
            SearchField.Close(animated, next);
        });
        // A zero duration is used when not animated, so the same steps run with instant fades.
        var animationTime = animated ? 0.2 : 0.0;
        queue.Enqueue(next => {
            WpfAnimation.AnimateDouble(animationTime, SearchBackground, Brush.OpacityProperty, 0);
            WpfAnimation.AnimateDouble(animationTime, DarkForeground.Fill, Brush.OpacityProperty, 0);
            WpfAnimation.AnimateDouble(animationTime, ForegroundBlurEffect, BlurEffect.RadiusProperty, 0, next);
        });
        queue.Enqueue(() => {
            // The rectangle is collapsed only after its fill reached 0, so it keeps catching taps
            // until it is invisible.
            DarkForeground.Visibility = Visibility.Collapsed;
            IsOpen = false;
            callback.Execute();
        });
        queue.Run();
    }

    public void UpdateLongestCriteria() {
        // Passes a new list typed as ICriteria, so changes to that list do not alter
        // CachedCriteria.
        SearchField.UpdateLongestCriteria(new List<ICriteria>(CachedCriteria));
    }

    public void Clear(bool animated) {
        SearchField.Clear(animated);
    }
}
