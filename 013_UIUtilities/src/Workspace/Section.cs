/*
 * Shows a horizontally scrolling strip of item cards, led by an add card, with a search overlay
 * and left/right navigation buttons, and opens one item at a time as a full view over the strip.
 * Items holds every loaded item in sorted order, and VisibleItems holds the subset that matches
 * the current search criteria; RefreshPositioning rebuilds the strip from VisibleItems alone.
 * Opening and closing run as ActionQueue sequences: user interaction is turned off, the item's
 * opening or closing hook is consulted, the card and view are animated, then events fire and
 * interaction is turned back on. CurrentOpenedItem is the state these sequences share: OpenItem
 * refuses while it is set, and CloseItem only posts its callback while it is null. The items are
 * filtered again whenever search closes, or when the criteria change while the search controller
 * is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Containers;
using UIUtilities.TagComponents;
using UIUtilities.TagComponents.Models;
using UIUtilities.Workspace.MenuComponents;
using Peak.Tools;
using ActionExtensions = Peak.Tools.ActionExtensions;

namespace UIUtilities.Workspace
{
    public partial class Section<TItem, TModel> : Grid, IDisposable where TItem : class, IWorkspaceItem<TModel>, UIUtilities.Optimization.ICyclable<TModel>, new()
                                            where TModel : IWorkspaceModel
    {
        /// <summary>
        /// Passed to OpeningItem handlers before an item opens. A handler sets CanOpen to false to
        /// veto the open, and ErrorTitle and ErrorMessage then fill the blocking alert that
        /// OpenItem shows.
        /// </summary>
        public class OpeningItemEventArgs : EventArgs
        {
            /// <summary>
            /// Defaults to true, so the open goes ahead when no handler is attached or none changes
            /// it.
            /// </summary>
            public bool CanOpen { get; set; } = true;
            public bool ShouldKeepItemReference { get; set; }
            public string ErrorTitle { get; set; }
            public string ErrorMessage { get; set; }
        }

        private string _itemMenuTitle;

        private string _defaultMenuTitle;

        internal event Action DefaultMenuTitleChanged;

        internal event Action ItemMenuTitleChanged;

        public event Action SearchModeBeginning;

        public event Action SearchModeEnded;

        public event Action OpenedItem;

        public event Action ClosedItem;

        public event Action<IWorkspaceItem, OpeningItemEventArgs> OpeningItem;

        public event Action<Section<TItem, TModel>> AddTapped;

        /// <summary>
        /// Raised with both arguments true during the open sequence and again during the close
        /// sequence.
        /// </summary>
        internal event Action<bool, bool> NeedToSwitchMenu;

        public string PreferredLanguage { get; set; }

        /// <summary>
        /// Created empty in InitSection and passed to the SearchController constructor.
        /// </summary>
        private List<EscapedCriteria> CachedCriterias { get; set; }

        public MenuItemContainer DefaultMenuItemContainer { get; private set; }

        public MenuItemContainer FormMenuItemContainer { get; private set; }

        public string Id { get; private set; }

        public bool ItemIsOpened
        {
            get { return CurrentOpenedItem != null; }
        }

        public string DefaultMenuTitle
        {
            get { return _defaultMenuTitle; }

            set
            {
                _defaultMenuTitle = value;
                DefaultMenuTitleChanged.Execute();
            }
        }

        public string ItemMenuTitle
        {
            get { return _itemMenuTitle; }

            set
            {
                _itemMenuTitle = value;
                ItemMenuTitleChanged.Execute();
            }
        }

        public FontAwesomeIcon ItemMenuTitleIcon { get; set; }

        /// <summary>
        /// Set by the wrapper callback in OpenOutsiderItem and reset in the last close step. While
        /// it is true, CloseItem puts the card back into the lists only if the item has
        /// ArchiveOnClose.
        /// </summary>
        private bool OpenedItemIsOutsider { get; set; }

        private ActivityOverlay UpdateContentsActivity { get; set; }

        private AddCardView AddItemCardView { get; set; }

        /// <summary>
        /// The ordered subset of Items that passes the current criteria. Only these cards are
        /// placed in the strip, and ScrollToItem computes positions from their indexes here.
        /// </summary>
        private List<TItem> VisibleItems { get; set; }

        private NavigationController NavigationController { get; set; }

        private SearchController SearchController { get; set; }

        private StackPanel ScrollViewContent { get; set; }

        private DraggableScrollViewer ScrollView { get; set; }

        /// <summary>
        /// A transparent spacer 17 wide that RefreshPositioning always puts first in the strip.
        /// That 17 is the constant offset added in the ScrollToItem and
        /// RefreshNavigationButtonStatus width math.
        /// </summary>
        private Rectangle FakeLeftMargin { get; set; }

        /// <summary>
        /// A zero-size, invisible border that holds keyboard focus, so text typed while no other
        /// control has focus opens the search.
        /// </summary>
        private Border KeyboardCatcher { get; set; }

        /// <summary>
        /// Set by LoadItems so that the next RefreshNavigationButtonStatus takes its initial-state
        /// branch, which clears it again.
        /// </summary>
        private bool IsLoadingItems { get; set; }

        public IWorkspaceItem CurrentOpenedItem { get; private set; }

        public bool SearchOpened { get; private set; }

        private bool IsClosing { get; set; }

        private MenuItemButton CloseButton { get; set; }

        private bool IsDisposed { get; set; }

        public int ItemsCount
        {
            // Counts every loaded item, including those currently filtered out of the strip.
            get { return Items.Count(); }
        }

        private bool DefaultLeftMenuItemsAreOutsideScreenBeforeOpen { get; set; }

        private bool DefaultRightMenuItemsAreOutsideScreenBeforeOpen { get; set; }

        /// <summary>
        /// Recorded at open time from the search controller's visibility. The close sequence shows
        /// the search panel again only when this is true.
        /// </summary>
        private bool SearchWasShownBeforeOpen { get; set; }

        /// <summary>
        /// Read by FilterItems: the add card is visible only when this is true and there are no
        /// search criteria.
        /// </summary>
        public bool AddCardVisible { get; private set; }

        private List<TItem> Items { get; set; }

        /// <summary>
        /// The id also names the grid, as "Section_" + id.
        /// </summary>
        internal Section(string id)
        {
            Id = id;
            VisibleItems = new List<TItem>();
            DefaultMenuItemContainer = new MenuItemContainer();
            FormMenuItemContainer = new MenuItemContainer();
            AddCardVisible = true;
            InitSection();
        }

        private void InitSection()
        {
            // Builds the whole visual tree and wires all events. The ordered, visible and
            // menu-container lists must exist before this runs, because the add card and the
            // search controller use them.
            Items = new List<TItem>();

            Name = "Section_" + Id;

            // Three rows: a fixed 420 band between two equal star rows, so the band stays
            // vertically centred. The navigation controller sits in the bottom row.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(420, GridUnitType.Pixel) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });

            // The scroll view and the search controller both span all three rows, so they overlap.
            // The search controller is kept on top by its z-index.
            ScrollView = new DraggableScrollViewer(Orientation.Horizontal, true, true);

            this.AddChild(ScrollView, rowSpan: RowDefinitions.Count);

            ScrollView.Effect = new BlurEffect
            {
                Radius = 0,
                KernelType = KernelType.Box,
            };

            CloseButton = new MenuItemButton();
            CloseButton.Name = "close";
            CloseButton.BasicButton.Icon = SectionConstants.CloseButtonIcon;
            // Mirrors the close icon horizontally around x = 14.
            CloseButton.BasicButton.Element.RenderTransform = new ScaleTransform(-1, 1, 14, 0);

            CloseButton.BasicButton.BackgroundColor = BasicButton.Constants.RedBackgroundColor;
            // The close button uses the parameterless CloseItem, so the closing spinner shows on
            // this button.
            CloseButton.BasicButton.Tapped += (_) => CloseItem();
            FormMenuItemContainer.AddButton(CloseButton, MenuItemContainer.Position.Right);

            ScrollViewContent = new StackPanel
            {
                Name = "ScrollViewContent",
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            ScrollView.Content = ScrollViewContent;

            FakeLeftMargin = new Rectangle();
            FakeLeftMargin.Width = 17;
            FakeLeftMargin.Fill = new SolidColorBrush(Colors.Transparent);
            ScrollViewContent.Children.Add(FakeLeftMargin);

            AddItemCardView = new AddCardView();
            // Tapping the add card raises AddTapped with this section, so handlers know which
            // section to add to.
            AddItemCardView.BindTapEvent((_) => AddTapped.Execute(this));

            AddSubviewInScroll(AddItemCardView);

            NavigationController = new NavigationController();
            NavigationController.VerticalAlignment = VerticalAlignment.Bottom;
            NavigationController.LeftButtonTapped += NavigateLeft;
            NavigationController.RightButtonTapped += NavigateRight;
            this.AddChild(NavigationController, 2, 0);

            // Manual scrolling keeps the left and right button states in step with the offset.
            ScrollView.Scrolled += RefreshNavigationButtonStatus;

            //Search controller

            CachedCriterias = new List<EscapedCriteria>();

            // Taps on the search controller go through HandleSearchTapped, so SearchOpened and
            // SearchModeBeginning stay consistent with keyboard-triggered opens.
            SearchController = new SearchController(CachedCriterias, HandleSearchTapped);
            SearchController.HorizontalAlignment = HorizontalAlignment.Stretch;
            SearchController.VerticalAlignment = VerticalAlignment.Stretch;
            SearchController.CriteriaChanged += SearchCriteriaChanged;
            // When the controller ends search mode itself, the section closes its search state
            // too, which filters the items and gives focus back to the keyboard catcher.
            SearchController.SearchModeEnded += delegate
            {
                CloseSearch(true, null);
            };
            SearchController.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Escape || e.Key == Key.Enter) CloseSearch(true, null);
            };
            this.AddChild(SearchController, rowSpan: RowDefinitions.Count);
            // Z-index 6 keeps the search layer above the scroll view, which shares its rows.
            SetZIndex(SearchController, 6);

            KeyboardCatcher = new Border
            {
                Focusable = true,
                IsHitTestVisible = false,
                Opacity = 0,
                Width = 0,
                Height = 0
            };
            // Any text input reaching the focused catcher opens search without animation. When
            // search is already open, OpenSearch returns at once.
            KeyboardCatcher.PreviewTextInput += delegate (object _, TextCompositionEventArgs _)
            {
                OpenSearch(null, false);
            };
            // Focus can only be taken once the element is in the visual tree, hence the Loaded
            // hook.
            Loaded += delegate (object _, RoutedEventArgs _)
            {
                ListenToKeyboardInputs();
            };
            this.AddChild(KeyboardCatcher);


            // One blur instance is both the strip's effect and the search controller's
            // ForegroundBlurEffect, so the controller holds the very object that blurs the strip.
            BlurEffect blurEffect = new BlurEffect();
            blurEffect.Radius = 0;
            blurEffect.KernelType = KernelType.Box;
            ScrollView.Effect = blurEffect;
            SearchController.ForegroundBlurEffect = blurEffect;

            // On touch release, the window is resized ahead of the on-screen keyboard.
            SearchController.TouchUp += (sender, args) =>
            {
                TouchKeyboardManager.ResizeWindowBeforeShowingKeyboard();
            };
        }

        /// <summary>
        /// Jumps to the last visible card with input disabled. ScrollToItem first runs
        /// RefreshNavigationButtonStatus, and this callback then sets the buttons explicitly (right
        /// off, left on) before turning input back on.
        /// </summary>
        private void NavigateRight()
        {
            if (VisibleItems.Any() == false) return;
            UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("False in NavigateRight");
            UIThreadHandler.InteractionEnabled = false;
            ScrollToItem(VisibleItems.Last(), animated: true, callback: delegate
            {
                NavigationController.SetRightButtonEnabled(enabled: false);
                NavigationController.SetLeftButtonEnabled(enabled: true);
                UIThreadHandler.ForceUserInteractionEnabled();
            });
        }

        /// <summary>
        /// The mirror of NavigateRight: it scrolls to the first visible card, then turns left off
        /// and right on.
        /// </summary>
        private void NavigateLeft()
        {
            if (VisibleItems.Any() == false) return;
            UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("False in NavigateLeft");
            UIThreadHandler.InteractionEnabled = false;
            ScrollToItem(VisibleItems.First(), animated: true, callback: delegate
            {
                NavigationController.SetLeftButtonEnabled(enabled: false);
                NavigationController.SetRightButtonEnabled(enabled: true);
                UIThreadHandler.ForceUserInteractionEnabled();
            });
        }

        /// <summary>
        /// Makes the catcher focusable again before focusing it, because
        /// StopListeningToKeyboardInputs turns focusability off.
        /// </summary>
        public void ListenToKeyboardInputs()
        {
            KeyboardCatcher.Focusable = true;
            KeyboardCatcher.Focus();
        }

        /// <summary>
        /// Only clears Focusable. The catcher stops taking focus but is not actively unfocused
        /// here.
        /// </summary>
        public void StopListeningToKeyboardInputs()
        {
            KeyboardCatcher.Focusable = false;
        }

        public void CancelDragging()
        {
            ScrollView.CancelDragging();
        }

        public void ToggleMouseWheelEnabled(bool enabled)
        {
            ScrollView.ToggleMouseWheelEnabled(enabled);
        }

        /// <summary>
        /// Appends every item to Items, adds its card to the strip, and wires card taps to an
        /// animated open. A null element throws ArgumentException partway through, after the
        /// elements before it have already been added. VisibleItems is then reset to all items
        /// without applying current criteria.
        /// </summary>
        public void LoadItems(IEnumerable<TItem> items)
        {
            items.ForEach(delegate (TItem r)
            {
                if (r == null) throw new ArgumentException("The items can't contains a null element");
                r.SetMenuItemContainer(FormMenuItemContainer);
                Items.Add(r);
                AddSubviewInScroll(r.CardView);
                r.CardView.Tapped += delegate
                {
                    OpenItem(r, true);
                };
            });
            // List.Sort uses TItem's default comparer, so TItem must be comparable for this to
            // succeed. Insertion order is otherwise lost.
            Items.Sort();
            VisibleItems.Clear();
            VisibleItems.AddRange(Items);
            // Makes the next refresh treat the strip as freshly loaded: the left button off, and
            // the right button on only if the cards overflow the window.
            IsLoadingItems = true;
            RefreshPositioning();
        }

        /// <summary>
        /// Inserts at the sorted position in both lists, unlike LoadItems, which appends and then
        /// sorts.
        /// </summary>
        private void AddItem(TItem itemController)
        {
            Items.InsertInOrder(itemController);
            VisibleItems.InsertInOrder(itemController);
            AddSubviewInScroll(itemController.CardView);
            itemController.CardView.Tapped += delegate
            {
                OpenItem(itemController, true);
            };
            itemController.SetMenuItemContainer(FormMenuItemContainer);

            //Refresh positioning va le mettre en visible à la base, on peut lui
            //donner une opacité de 0 tant que l'item n'est pas open
            itemController.CardView.Alpha = 0;
        }

        /// <summary>
        /// Applies a delta: deletions are removed from both lists, new items are added and kept
        /// visible only if they match the current criteria, and updated items are shown or hidden
        /// by matching again. SetAddCardVisibility then runs FilterItems, which rebuilds
        /// VisibleItems from Items against the same criteria and repositions the strip before the
        /// final sort and reposition.
        /// </summary>
        public void UpdateContents(IEnumerable<TItem> newItems, IEnumerable<TItem> deletedItems, IEnumerable<TItem> updatedItems,
                                   bool addCardVisible, bool animated, Action callback = null)
        {
            // Each collection is checked before any state changes, so a null argument leaves the
            // section untouched.
            if (newItems == null) throw new ArgumentNullException("newItems");
            if (deletedItems == null) throw new ArgumentNullException("deletedItems");
            if (updatedItems == null) throw new ArgumentNullException("updatedItems");
            AddCardVisible = addCardVisible;
            foreach (TItem deletedItem in deletedItems)
            {
                Items.Remove(deletedItem);
                if (VisibleItems.Contains(deletedItem)) VisibleItems.Remove(deletedItem);
            }
            // The criteria are read once and used for both the new and the updated items.
            IEnumerable<Criteria> criterias = SearchController.Criterias;
            foreach (TItem newItem in newItems)
            {
                AddItem(newItem);
                // The display name is the translation for PreferredLanguage when both the
                // dictionary and the language are set and the key exists; otherwise it is Name.
                // For example, with PreferredLanguage "fr" and no "fr" entry, Name is matched.
                string name = (newItem.NameTranslations != null && PreferredLanguage != null && newItem.NameTranslations.TryGetValue(PreferredLanguage, out string translatedName)) ? translatedName : newItem.Name;
                // With no criteria every new item stays visible. A non-matching item leaves
                // VisibleItems but stays in Items.
                if (criterias.Any() && !CriteriaHelper.Match(criterias, name, newItem.Tags)) VisibleItems.Remove(newItem);
            }
            foreach (TItem updatedItem in updatedItems)
            {
                string name = (updatedItem.NameTranslations != null && PreferredLanguage != null && updatedItem.NameTranslations.TryGetValue(PreferredLanguage, out string translatedName)) ? translatedName : updatedItem.Name;
                // A matching updated item is added to the visible list only if it is absent, which
                // avoids duplicates. A non-matching one is removed.
                if (criterias.Any() == false || CriteriaHelper.Match(criterias, name, updatedItem.Tags))
                {
                    if (!VisibleItems.Contains(updatedItem)) VisibleItems.Add(updatedItem);
                }
                else VisibleItems.Remove(updatedItem);
            }
            SetAddCardVisibility(AddCardVisible, animated: false, null);
            Items.Sort();
            VisibleItems.Sort();
            RefreshPositioning();
            // Runs after repositioning, so updated cards redraw with their new data even if they
            // were already in the strip.
            updatedItems.Select(u => u.CardView).ForEach(c => c.Refresh());
            callback.Execute();
        }

        public void ShowSearchPanel(bool animated)
        {
            // Hit testing stays off during the 0.15 fade and comes back in
            // FinishSearchPanelAnimation.
            if (animated)
            {
                SearchController.IsHitTestVisible = false;
                WpfAnimation.AnimateVisibility(0.15, SearchController, Visibility.Visible, FinishSearchPanelAnimation);
            }
            else SearchController.Visibility = Visibility.Visible;
        }

        public void HideSearchPanel(bool animated)
        {
            if (animated)
            {
                SearchController.IsHitTestVisible = false;
                // Hiding fades over 0.25, and hit testing is likewise restored on completion.
                WpfAnimation.AnimateVisibility(0.25, SearchController, Visibility.Hidden, FinishSearchPanelAnimation);
            }
            else SearchController.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Completion handler for both fades. It resets opacity to 1, so a hidden panel ends with
        /// full opacity but Visibility Hidden.
        /// </summary>
        public void FinishSearchPanelAnimation()
        {
            SearchController.IsHitTestVisible = true;
            SearchController.Opacity = 1;
        }

        private void HandleSearchTapped(Action callback)
        {
            // Search opened from a tap is always animated; the keyboard catcher opens it without
            // animation.
            OpenSearch(callback, true);
        }

        public void CloseSearch(Action callback)
        {
            CloseSearch(true, callback);
        }

        private void OpenSearch(Action callback, bool animated)
        {
            // If search is already open, the callback runs at once and SearchModeBeginning is not
            // raised again.
            if (SearchOpened)
            {
                callback.Execute();
                return;
            }
            // The flag is set before the controller animates, so keystrokes arriving during the
            // animation return early.
            SearchOpened = true;
            SearchModeBeginning.Execute();
            SearchController.OpenSearch(animated, callback);
        }

        public void CloseSearch(bool animated, Action callback)
        {
            // If search is not open, the callback runs immediately and nothing is filtered.
            if (!SearchOpened)
            {
                callback.Execute();
                return;
            }
            // SearchOpened is cleared only in the controller's completion callback. Filtering,
            // refocusing the catcher and SearchModeEnded all wait for the closing animation.
            SearchController.CloseSearch(animated, delegate
            {
                SearchOpened = false;
                FilterItems(SearchController.Criterias);
                ListenToKeyboardInputs();
                SearchModeEnded.Execute();
                callback.Execute();
            });
        }

        public void ClearSearch(bool animated)
        {
            // Clears the criteria first, so a following CloseSearch filters with an empty set and
            // shows every item.
            SearchController.Clear(animated);
            if (SearchOpened) CloseSearch(animated, null);
        }

        /// <summary>
        /// Stores the flag and re-runs FilterItems, which is where the add card's visibility is
        /// applied. The animated argument is not read, and the callback runs synchronously
        /// afterwards.
        /// </summary>
        public void SetAddCardVisibility(bool visible, bool animated, Action callback)
        {
            AddCardVisible = visible;
            FilterItems(SearchController.Criterias);
            callback.Execute();
        }

        /// <summary>
        /// Sets the add card and the search controller directly, without filtering or repositioning
        /// the strip.
        /// </summary>
        public void SetWorkspaceElementsVisibility(bool show)
        {
            AddItemCardView.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            AddCardVisible = show;
            SearchController.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }

        private void SearchCriteriaChanged()
        {
            // While the search controller is open, criteria edits are not applied live;
            // CloseSearch filters once the panel closes.
            if (SearchController.IsOpen == false) FilterItems(SearchController.Criterias);
        }

        /// <summary>
        /// Rebuilds VisibleItems from Items in Items' order. With no criteria every item is shown
        /// and the add card follows AddCardVisible; with criteria only matching items are shown and
        /// the add card is collapsed. The add card's visibility feeds the index offset in
        /// ScrollToItem.
        /// </summary>
        private void FilterItems(IEnumerable<Criteria> criterias)
        {
            VisibleItems.Clear();

            if (criterias.Any() == false) //No criteria
            {
                VisibleItems.AddRange(Items);
                AddItemCardView.Visibility = AddCardVisible ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                foreach (TItem item in Items)
                {
                    string name = (item.NameTranslations != null && PreferredLanguage != null && item.NameTranslations.TryGetValue(PreferredLanguage, out string translatedName)) ? translatedName : item.Name;
                    if (CriteriaHelper.Match(criterias, name, item.Tags)) VisibleItems.Add(item);
                }
                AddItemCardView.Visibility = Visibility.Collapsed;

            }
            RefreshPositioning();
        }

        /// <summary>
        /// Every card gets a 17 right margin. The 333 slot pitch used in ScrollToItem equals 316
        /// plus this margin.
        /// </summary>
        private void AddSubviewInScroll(Card card)
        {
            card.SetRightMargin(17);
            ScrollViewContent.Children.Add(card);
        }

        private void RemoveSubviewInScroll(UIElement subview)
        {
            ScrollViewContent.Children.Remove(subview);
        }

        public void CloseItem()
        {
            CloseItem(null, true);
        }

        public void CloseItem(Action callback)
        {
            CloseItem(callback, true);
        }

        /// <summary>
        /// Closes the open item in queued steps: input off, optional spinner, the item's
        /// OnClosingAsync veto, the item's own closing animations, card placement, the view sliding
        /// out, scrolling to the card, the card sliding in, then cleanup. With nothing open, the
        /// callback is posted to the UI thread instead of being called synchronously.
        /// </summary>
        public void CloseItem(Action callback, bool showCloseActivity)
        {
            if (CurrentOpenedItem == null)
            {
                if (callback != null) UIThreadHandler.Post(callback);
                return;
            }
            // Captured because CurrentOpenedItem is cleared in a middle step, while later steps
            // still need the item.
            var openedItem = CurrentOpenedItem;
            // Written in the placement step and read again in the scroll step, so both steps use
            // the same match result.
            bool itemMatchesCriterias = true;

            ActionQueue queue = new ActionQueue();
            queue.Enqueue(delegate ()
            {
                FirstResponder.Current = null;
                UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("False in CloseItem");
                UIThreadHandler.InteractionEnabled = false;
            });

            //Safe check if the item close doesn't need to be canceled
            if (showCloseActivity == true)
            {
                queue.Enqueue(delegate ()
                {
                    CloseButton.BasicButton.ShowActivity();
                    UIThreadHandler.ForceRefresh();
                });
            }

            queue.EnqueueAsync(async delegate (Action next)
            {
                // If OnClosingAsync returns false, next is not called. The spinner is hidden,
                // input is turned back on, and the callback runs here instead of in the final
                // step, with CurrentOpenedItem still set.
                if (await CurrentOpenedItem.OnClosingAsync())
                {
                    next.Invoke();
                }
                else
                {
                    UIThreadHandler.Post(delegate
                    {
                        CloseButton.BasicButton.HideActivity();
                        UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("True in CloseItem OnClosing failed");
                        UIThreadHandler.InteractionEnabled = true;
                        callback.Execute();
                    });
                }
            });

            // The item adds its own closing animation steps between the veto and the placement
            // step.
            CurrentOpenedItem.EnqueueClosingAnimation(queue);

            queue.Enqueue(delegate ()
            {
                CurrentOpenedItem = null;
                TItem item = openedItem as TItem;
                if (item != null)
                {
                    string itemName = ((item.NameTranslations != null && PreferredLanguage != null && item.NameTranslations.TryGetValue(PreferredLanguage, out string name)) ? name : item.Name);
                    itemMatchesCriterias = !SearchController.Criterias.Any() || CriteriaHelper.Match(SearchController.Criterias, itemName, item.Model.Tags);
                    // && binds tighter than ||, so this reads ArchiveOnClose || (not outsider &&
                    // no discard && no soft delete && matches). An archived item is reinserted
                    // even when it fails the criteria. Removing and inserting again re-sorts a
                    // card whose order may have changed, and the card starts one window height
                    // down so it can slide back up later.
                    if (openedItem.ArchiveOnClose || (!OpenedItemIsOutsider && !openedItem.DiscardOnClose && !openedItem.SoftDeleteOnClose) && itemMatchesCriterias)
                    {
                        Items.Remove(item);
                        Items.InsertInOrder(item);
                        VisibleItems.Remove(item);
                        VisibleItems.InsertInOrder(item);
                        RefreshPositioning();
                        openedItem.CardView.RenderTransform = new TranslateTransform(0, Application.Current.MainWindow.ActualHeight);
                    }
                    else if (openedItem.DiscardOnClose || openedItem.SoftDeleteOnClose || !itemMatchesCriterias)
                    {
                        VisibleItems.Remove(item);
                        RefreshPositioning();
                    }
                }
                NeedToSwitchMenu.Execute(value1: true, value2: true);
                if (showCloseActivity == true) CloseButton.BasicButton.HideActivity();
            });

            // The strip and navigation fade in while the item view slides down by the window
            // height. next waits for the slide only.
            queue.Enqueue(delegate (Action next)
            {
                WpfAnimation.AnimateVisibility(0.35, ScrollViewContent, Visibility.Visible,
                                               EasingFunctions.Quadratic | EasingFunctions.EaseOut);
                WpfAnimation.AnimateVisibility(0.35, NavigationController, Visibility.Visible,
                                               EasingFunctions.Quadratic | EasingFunctions.EaseOut);

                WpfAnimation.TranslateToY(0.35, openedItem.View, Application.Current.MainWindow.ActualHeight,
                                          EasingFunctions.Cubic | EasingFunctions.EaseIn, next);
            });

            queue.Enqueue(delegate (Action next)
            {
                if (SearchWasShownBeforeOpen) ShowSearchPanel(animated: true);
                // Same condition as the placement step, so the strip scrolls only to a card that
                // was reinserted; otherwise the queue continues at once.
                if (openedItem.ArchiveOnClose || (!OpenedItemIsOutsider && !openedItem.DiscardOnClose && !openedItem.SoftDeleteOnClose) && itemMatchesCriterias)
                {
                    ScrollToItem(openedItem, animated: true, callback: next);
                }
                else next.Execute();
            });

            // Slides the card back to its resting offset of 0.
            queue.EnqueueTranslateToY(0.35, openedItem.CardView, 0, EasingFunctions.Cubic | EasingFunctions.EaseOut);

            queue.Enqueue(delegate ()
            {
                // The view is detached, and the outsider flag is reset before OnClosed and
                // ClosedItem so that the next open starts clean.
                Children.Remove(openedItem.View);
                OpenedItemIsOutsider = false;
                openedItem.OnClosed();
                this.ClosedItem.Execute();
                UIThreadHandler.ForceUserInteractionEnabled();
                callback.Execute();
            });
            queue.Run();
        }

        /// <summary>
        /// Centres the item's card in the viewport. The index counts the add card when it is
        /// visible, since it precedes the items. Offset = index·333 + 17 − viewport/2 + 158; for
        /// example, index 2 with viewport 1000 gives 666 + 17 − 500 + 158 = 341. It is capped at
        /// ScrollableWidth. An item missing from VisibleItems gets IndexOf −1, which targets the
        /// slot before the first item.
        /// </summary>
        private void ScrollToItem(IWorkspaceItem item, bool animated, Action callback)
        {
            var index = VisibleItems.IndexOf(item) + (AddItemCardView.Visibility == Visibility.Visible ? 1 : 0);
            var destinationOffset = index * 333d + 17d - ScrollView.ViewportWidth / 2 + 158d;
            destinationOffset = Math.Min(destinationOffset, ScrollView.ScrollableWidth);
            double difference = destinationOffset - ScrollView.HorizontalOffset;

            var positioningCallback = new Action(delegate
            {
                RefreshNavigationButtonStatus();
                callback.Execute();
            });

            if (animated)
            {
                // Beyond 5328 (16 × 333) the scroll is split into two phases. It eases across 2664
                // toward the target, snaps to 2664 short of the destination, then eases in, so the
                // animated distance stays bounded however far the target is.
                if (Math.Abs(difference) > 5328d)
                {
                    int directionMultiplier = destinationOffset > ScrollView.HorizontalOffset ? 1 : -1;
                    ActionQueue queue = new ActionQueue();

                    var temp = ScrollView.HorizontalOffset + directionMultiplier * 5328d / 2;
                    // Aligns the intermediate offset to the card grid. Moving right subtracts the
                    // remainder, and moving left adds 333 minus it, so both pull back toward the
                    // start. For example, temp 3000 and viewport 1316 give (3000 + 500) % 333 − 17
                    // = 153, so temp becomes 2847 when moving right.
                    var delta = (temp + (ScrollView.ViewportWidth - 316d) / 2) % 333d - 17d;
                    temp -= directionMultiplier == 1 ? delta : delta - 333d;

                    queue.EnqueueAnimateDouble(0.3, ScrollView,
                                               AnimatableScrollViewer.AnimatableHorizontalOffsetProperty,
                                               temp,
                                               EasingFunctions.Quadratic | EasingFunctions.EaseIn);
                    // Forces a render between the first phase and the jump.
                    queue.Enqueue(UIThreadHandler.ForceRefresh);
                    queue.Enqueue(delegate ()
                    {
                        ScrollView.ScrollToHorizontalOffset(destinationOffset - directionMultiplier * 5328d / 2);
                    });
                    queue.EnqueueAnimateDouble(0.3, ScrollView,
                                               AnimatableScrollViewer.AnimatableHorizontalOffsetProperty,
                                               destinationOffset,
                                               EasingFunctions.Quadratic | EasingFunctions.EaseOut);
                    queue.Enqueue(positioningCallback);
                    queue.Run();
                }
                else
                {
                    // Duration grows with distance and saturates: t = min(|d|/9001, 0.6), duration
                    // = √(1 − (t/0.6 − 1)^4). d = 0 gives 0; d = 2700 gives t ≈ 0.3 and ≈ 0.968;
                    // any d of about 5400 or more gives 1.
                    var speedLimit = 0.6;
                    var t = Math.Min(Math.Abs(difference) / 9001, speedLimit);
                    double duration = Math.Sqrt(1 - Math.Pow(t / speedLimit - 1, 4));
                    WpfAnimation.AnimateDouble(duration, ScrollView,
                                               AnimatableScrollViewer.AnimatableHorizontalOffsetProperty,
                                               destinationOffset,
                                               EasingFunctions.Cubic,
                                               positioningCallback);
                }
            }
            else
            {
                // Without animation, it jumps and runs the positioning callback synchronously.
                ScrollView.ScrollToHorizontalOffset(destinationOffset);
                positioningCallback.Execute();
            }
        }

        public void OpenOutsiderItem(IWorkspaceItem item, bool animated, Action<TItem> callback)
        {
            OpenOutsiderItem(item, animated, false, callback, null);
        }

        public void OpenOutsiderItem(IWorkspaceItem item, bool animated, Action<TItem> callback, Action exceptionCallback)
        {
            OpenOutsiderItem(item, animated, false, callback, exceptionCallback);
        }

        /// <summary>
        /// Opens an item through this section's form menu container. Any currently open item is
        /// closed first, and the wrapper callback marks the opened item as an outsider before
        /// passing the result on. If the close is refused, CloseItem still calls back, and OpenItem
        /// then finds an item still open and reports null.
        /// </summary>
        public void OpenOutsiderItem(IWorkspaceItem item, bool animated, bool canDiscard, Action<TItem> callback, Action exceptionCallback)
        {
            var openItem = new Action<IWorkspaceItem, Action<TItem>>(delegate (IWorkspaceItem workspaceItem, Action<TItem> callbackAction)
            {
                workspaceItem.SetMenuItemContainer(FormMenuItemContainer);
                OpenItem(workspaceItem, animated, canDiscard, delegate (TItem controller)
                {
                    OpenedItemIsOutsider = true;
                    callbackAction.Execute(controller);
                }, exceptionCallback);
            });

            if (CurrentOpenedItem == null)
            {
                openItem(item, callback);
            }
            else
            {
                CloseItem(delegate
                {
                    openItem(item, callback);
                });
            }
        }

        public void OpenItem(IWorkspaceItem item, bool animated)
        {
            OpenItem(item, animated, null);
        }

        public void OpenItem(IWorkspaceItem item, bool animated, Action<TItem> callback)
        {
            OpenItem(item, animated, false, callback, null);
        }

        /// <summary>
        /// Uses animation and allows discarding.
        /// </summary>
        public void AddAndOpenItem(TItem itemController, Action exceptionCallback)
        {
            AddAndOpenItem(itemController, animated: true, canDiscard: true, callback: null, exceptionCallback: exceptionCallback);
        }

        /// <summary>
        /// Adds the card hidden, with alpha 0. The result callback, which also runs with null when
        /// the open is refused, makes the card opaque and repositions the strip. If opening throws,
        /// the item is removed from both lists and from the strip before exceptionCallback runs.
        /// </summary>
        public void AddAndOpenItem(TItem itemController, bool animated, bool canDiscard, Action<TItem> callback, Action exceptionCallback)
        {
            AddItem(itemController);
            var newCallback = new Action<TItem>(delegate (TItem controller)
            {
                itemController.CardView.Alpha = 1;
                RefreshPositioning();
                callback.Execute(controller);
            });

            var newExceptionCallback = new Action(delegate
            {
                RemoveItem(itemController);
                exceptionCallback.Execute();
            });

            OpenItem(itemController, animated, canDiscard, newCallback, newExceptionCallback);
        }

        /// <summary>
        /// Refuses with callback(null) while another item is open. Otherwise it turns input off,
        /// lets OpeningItem handlers veto (showing a blocking alert and calling back with null
        /// after OK), and sets CurrentOpenedItem before queuing so that overlapping calls are
        /// refused. The overlay is created in a posted delegate, and its Show is posted later from
        /// the first queue step.
        /// </summary>
        public void OpenItem(IWorkspaceItem item, bool animated, bool canDiscard, Action<TItem> callback, Action exceptionCallback)
        {
            if (CurrentOpenedItem != null)
            {
                callback.Execute(null);
                return;
            }
            UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("False in OpenItem");
            UIThreadHandler.InteractionEnabled = false;
            OpeningItemEventArgs openingItemEventArgs = new OpeningItemEventArgs();
            OpeningItem.Execute(item, openingItemEventArgs);
            if (openingItemEventArgs.CanOpen == false)
            {
                UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("True in OpenItem CanOpen failed");
                UIThreadHandler.InteractionEnabled = true;
                Alert.ShowBlockingOK(openingItemEventArgs.ErrorTitle, openingItemEventArgs.ErrorMessage, delegate
                {
                    callback.Execute(null);
                });
                return;
            }
            CurrentOpenedItem = item;
            ActivityOverlay activity = null;

            UIThreadHandler.Post(() => activity = new ActivityOverlay());

            ActionQueue queue = new ActionQueue();

            //Show activity in card
            queue.Enqueue(delegate ()
            {
                UIThreadHandler.Post(delegate
                {
                    activity.Show(item.CardView);
                });
                UIThreadHandler.ForceRefresh();
            });

            queue.EnqueueAsync(async delegate ()
            {
                try
                {
                    // A false OnOpening undoes the open on the UI thread: the overlay is hidden,
                    // the current item is cleared, input comes back on, the queue is cancelled and
                    // the callback gets null.
                    if (!CurrentOpenedItem.OnOpening(canDiscard))
                    {
                        UIThreadHandler.Post(delegate
                        {
                            activity.Hide();
                            CurrentOpenedItem = null;
                            UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("True in OpenItem OnOpening failed");
                            UIThreadHandler.InteractionEnabled = true;
                            queue.Cancel();
                            callback.Execute(null);
                        });
                    }
                }
                catch (Exception)
                {
                    UIThreadHandler.Post(delegate
                    {
                        activity.Hide();
                        // When OnOpening throws, OnClosed runs and exceptionCallback is called
                        // instead of callback. The exception itself is not passed on.
                        CurrentOpenedItem.OnClosed();
                        CurrentOpenedItem = null;
                        UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("True in OpenItem OnOpening crash");
                        UIThreadHandler.InteractionEnabled = true;
                        exceptionCallback.Execute();
                        queue.Cancel();
                    });
                }           
            });

            //We dont need to add item here since we always call add item before calling open item for now
            queue.Enqueue(delegate ()
            {
                // Recorded so the close sequence can show the search panel again.
                SearchWasShownBeforeOpen = this.SearchController.Visibility == Visibility.Visible ? true : false;
                if (SearchWasShownBeforeOpen) HideSearchPanel(animated);
                this.NeedToSwitchMenu.Execute(value1: true, value2: true);
            });

            // The card slides down by the section's height before the full view is added.
            queue.EnqueueTranslateToY(0.35, CurrentOpenedItem.CardView, ActualHeight, EasingFunctions.Cubic | EasingFunctions.EaseIn);

            queue.Enqueue(delegate ()
            {
                // The view spans all rows. When animated it starts one section height below, so
                // the next step can slide it up to 0.
                this.AddChild(CurrentOpenedItem.View, rowSpan: RowDefinitions.Count);

                if (animated)
                {
                    CurrentOpenedItem.View.RenderTransform = new TranslateTransform(0, ActualHeight);
                }

                UIThreadHandler.ForceRefresh();
            });

            queue.Enqueue(delegate (Action next)
            {
                if (animated)
                {
                    // The view slides up while the navigation and the strip fade out. next is tied
                    // only to the strip's fade.
                    WpfAnimation.TranslateToY(0.35, CurrentOpenedItem.View, 0, EasingFunctions.Cubic);

                    WpfAnimation.AnimateVisibility(0.35, 0.2, NavigationController, Visibility.Hidden,
                                                   EasingFunctions.Quadratic | EasingFunctions.EaseIn);
                    WpfAnimation.AnimateVisibility(0.35, 0.2, ScrollViewContent, Visibility.Hidden,
                                                   EasingFunctions.Quadratic | EasingFunctions.EaseIn,
                                                   next);
                }
                else
                {
                    ScrollViewContent.Visibility = Visibility.Hidden;
                    next.Execute();
                }
            });

            queue.Enqueue(delegate ()
            {
                this.OpenedItem.Execute();
                activity.Hide();
                UIThreadHandler.ForceUserInteractionEnabled();
                // The callback gets the open item cast to TItem, which is null for an item that is
                // not a TItem.
                callback.Execute(CurrentOpenedItem as TItem);
            });

            queue.Run(animated);
        }

        public TItem GetFormControllerFromModel(TModel model)
        {
            // Matches by Id across all loaded items, including filtered ones, and returns null
            // when none matches.
            return Items.FirstOrDefault(f => f.Id == model.Id);
        }

        public void OpenItemFromModel(TModel model, bool animated, Action<TItem> callback, Action exceptionCallback)
        {
            OpenItemFromModel(model, false, animated, callback, exceptionCallback);
        }

        public void OpenItemFromModel(TModel model, bool canDiscard, bool animated, Action<TItem> callback, Action exceptionCallback)
        {
            // Scrolls the matching card into view, then opens it. A model with no card here gets
            // callback(null) at once.
            var itemOnWorkspace = GetFormControllerFromModel(model);
            if (itemOnWorkspace != null)
            {
                FocusOn(itemOnWorkspace, () => OpenItem(itemOnWorkspace, animated, canDiscard, callback, exceptionCallback), animated);
                return;
            }
            callback.Execute(null);
        }

        /// <summary>
        /// Rebuilds the strip from scratch: the spacer, the add card, then the visible cards in
        /// list order. Cards that are not visible drop out of the panel, and any card still at
        /// alpha 0 is made opaque.
        /// </summary>
        private void RefreshPositioning()
        {
            ScrollViewContent.Children.Clear();
            ScrollViewContent.Children.Add(FakeLeftMargin);
            ScrollViewContent.Children.Add(AddItemCardView);
            foreach (TItem item in VisibleItems)
            {
                if (item.CardView.Alpha == 0) item.CardView.Alpha = 1;
                item.CardView.Refresh();
                ScrollViewContent.Children.Add(item.CardView);
            }
            RefreshNavigationButtonStatus();
        }

        private void RefreshNavigationButtonStatus()
        {
            // Forces layout first so that ScrollableWidth and the offsets reflect the children
            // just added.
            ScrollView.UpdateLayout();
            NavigationController.SetLeftButtonEnabled(enabled: true);
            NavigationController.SetRightButtonEnabled(enabled: true);
            if (ScrollView.ScrollableWidth <= 0)
            {
                NavigationController.SetLeftButtonEnabled(enabled: false);
                NavigationController.SetRightButtonEnabled(enabled: false);
            }
            // At load time or at the left edge, left is off and right is enabled when the
            // estimated strip width exceeds the window. For example, 3 items plus the add card
            // give 4 × 333 + 17 = 1349, which is more than 1280, so right is on.
            if (IsLoadingItems || ScrollView.ContentHorizontalOffset <= 0) //On init
            {
                var visibleScreenWidth = UIConstants.GetMainWindowSize().Width;
                if ((VisibleItems.Count + (AddItemCardView.Visibility == Visibility.Visible ? 1 : 0)) 
                    * 333d + 17d
                    > visibleScreenWidth)
                {
                    NavigationController.SetRightButtonEnabled(enabled: true);
                }
                NavigationController.SetLeftButtonEnabled(enabled: false);
                IsLoadingItems = false;
            }
            else if (ScrollView.ContentHorizontalOffset >= ScrollView.ScrollableWidth)
            {
                NavigationController.SetRightButtonEnabled(enabled: false);
            }

        }

        public void FocusOn(TItem item, Action callback, bool animated)
        {
            ScrollToItem(item, animated, callback);
        }

        /// <summary>
        /// Removes the card from the panel directly, without repositioning the rest.
        /// </summary>
        private void RemoveItem(TItem itemController)
        {
            Items.Remove(itemController);
            VisibleItems.Remove(itemController);
            RemoveSubviewInScroll(itemController.CardView);
        }

        public void RemoveItemAndReorder(TItem itemController)
        {
            // Does nothing for an item that is not loaded; otherwise the strip is rebuilt without
            // it.
            if (!Items.Contains(itemController)) return;
            Items.Remove(itemController);
            VisibleItems.Remove(itemController);
            RefreshPositioning();
        }

        /// <summary>
        /// Updates the lists only. The card stays in the strip until the next RefreshPositioning.
        /// </summary>
        public void ClearItem(TItem itemToClear)
        {
            Items.Remove(itemToClear);
            if (VisibleItems.Contains(itemToClear)) VisibleItems.Remove(itemToClear);
        }

        public void SetScrollViewContentOffset(float offsetX)
        {
            ScrollView.ScrollToHorizontalOffset(offsetX);
        }

        public TItem[] GetItems()
        {
            // Returns a copy in Items' sorted order, so callers cannot change the section's list.
            return Items.ToArray();
        }

        public void Dispose()
        {
            // Disposes each loaded item through SafeDispose.
            foreach (TItem item in Items) item.SafeDispose();
        }
    }
}
