/*
 * Keeps the ordered left and right menu item lists for a menu bar and tells a bound view, through
 * internal events, when to redraw. Adding raises MenuItemAdded with the item and side, then
 * NeedToRefreshMenuItems for that side; removal, clearing and visibility changes raise only the
 * refresh. Sliders added here have their Moved forwarded as SliderMoved, and CloseCurrentSlider
 * lets a caller wait for an open slider to finish closing before continuing. Dispose drops all
 * subscribers, then removes and disposes every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;

namespace UIUtilities.Workspace.MenuComponents
{
    public class MenuItemContainer : IDisposable
    {
        public static class Constants
        {
            public const double DefaultIconSize = 20;
        }

        /// <summary>
        /// Marked as flags, so Both carries both bits and the view's HasFlag checks match it for
        /// either side.
        /// </summary>
        [Flags]
        public enum Position
        {
            Left = 1,
            Right = 2,
            Both = Left | Right
        }

        public MenuItemContainer()
        {
            LeftMenuItems = new List<IMenuItem>();
            RightMenuItems = new List<IMenuItem>();
        }

        internal event Action<Position> NeedToRefreshMenuItems;
        internal event Action<IMenuItem, Position> MenuItemAdded;
        internal event Action<double> SliderMoved;

        public bool LeftMenuItemsAreOutsideScreen { get; set; }
        public bool RightMenuItemsAreOutsideScreen { get; set; }
        private List<IMenuItem> LeftMenuItems { get; set; }
        private List<IMenuItem> RightMenuItems { get; set; }

        #region PUBLIC METHODS

        public void CloseCurrentSlider(Action callback)
        {
            // Only the first opened slider found is closed, checking left items before right ones.
            var currentOpenedSlider = GetMenuItems().Where(i => i is MenuItemSlider).Cast<MenuItemSlider>().FirstOrDefault(s => s.IsOpened);
            // The callback runs once the animated close finishes, or straight away when no slider
            // is open.
            if (currentOpenedSlider != null)
                currentOpenedSlider.Close(true, callback);
            else
                callback.Execute();
        }

        #region Get Menu Items

        public IEnumerable<IMenuItem> GetMenuItems()
        {
            // Works on copies of the lists; Union returns each item once, left items first.
            return GetMenuItemsLeft().Union(GetMenuItemsRight());
        }

        public IEnumerable<IMenuItem> GetMenuItemsLeft()
        {
            // ToArray gives a snapshot, so callers can enumerate it while items are added or
            // removed.
            return LeftMenuItems.ToArray();
        }

        public IEnumerable<IMenuItem> GetMenuItemsRight()
        {
            return RightMenuItems.ToArray();
        }

        public IMenuItem GetMenuItemLeft(string name)
        {
            return LeftMenuItems.FirstOrDefault(b => b.Name == name);
        }

        public IMenuItem GetMenuItemRight(string name)
        {
            return RightMenuItems.FirstOrDefault(b => b.Name == name);
        }

        public IMenuItem GetMenuItem(string name)
        {
            // Left wins when both sides hold an item with the same name.
            return GetMenuItemLeft(name) ?? GetMenuItemRight(name);
        }

        #endregion

        public void SetMenuItemVisibility(string name, bool visible)
        {
            var menuItem = GetMenuItem(name);
            if (menuItem != null) menuItem.Visible = visible;
            // Both sides are refreshed even when no item has that name.
            NeedToRefreshMenuItems?.Execute(Position.Both);
        }

        #region Adding Buttons

        public void AddButton(MenuItemButton button, Position position)
        {
            AddMenuItem(button, position, -1);
        }

        public void AddButton(MenuItemButton button, Position position, int index)
        {
            AddMenuItem(button, position, index);
        }

        public void AddLabel(MenuItemLabel label, Position position, int index = -1)
        {
            AddMenuItem(label, position, index);
        }

        public void AddSlider(MenuItemSlider slider, Position position)
        {
            AddMenuItem(slider, position, -1);
            slider.Moved += (movement) => SliderMoved.Execute(movement);
        }

        private void AddMenuItem(IMenuItem menuItem, Position position, int index)
        {
            if (position == Position.Left)
            {
                // -1 means append: with 3 left items, the new one is inserted at index 3.
                if (index == -1) index = LeftMenuItems.Count;
                AddMenuItemAtLeft(menuItem, index);
            }
            else if (position == Position.Right)
            {
                if (index == -1) index = RightMenuItems.Count;
                AddMenuItemAtRight(menuItem, index);
            }
        }

        #endregion

        #region REMOVE MENU ITEM

        public void RemoveMenuItemLeft(string name, bool dispose = true)
        {
            RemoveMenuItem(LeftMenuItems, name, dispose);
            NeedToRefreshMenuItems.Execute(Position.Left);
        }

        public void RemoveMenuItemRight(string name)
        {
            RemoveMenuItem(RightMenuItems, name);
            NeedToRefreshMenuItems.Execute(Position.Right);
        }

        private void RemoveMenuItem(List<IMenuItem> menuItems, string name, bool dispose = true)
        {
            // First throws when no item has the name; with duplicate names, only the first match
            // is removed.
            var item = menuItems.First(b => b.Name == name);
            menuItems.Remove(item);
            if (dispose)
                ((IDisposable)item).SafeDispose();
        }

        #endregion

        private void AddMenuItemAtLeft(IMenuItem menuItem, int index)
        {
            LeftMenuItems.Insert(index, menuItem);
            // Raised before the refresh, so a listener sees the new item first and then the side
            // rebuilt from the full list.
            MenuItemAdded?.Execute(menuItem, Position.Left);
            NeedToRefreshMenuItems.Execute(Position.Left);
        }

        private void AddMenuItemAtRight(IMenuItem menuItem, int index)
        {
            RightMenuItems.Insert(index, menuItem);
            MenuItemAdded?.Execute(menuItem, Position.Right);
            NeedToRefreshMenuItems.Execute(Position.Right);
        }

        #region CLEAR MENU ITEMS

        public void ClearMenuItemsLeft(bool dispose = true)
        {
            // Each pass removes the head item, because RemoveMenuItem takes the first item with
            // that name; each removal raises its own refresh.
            while (LeftMenuItems.Any())
                RemoveMenuItemLeft(LeftMenuItems.First().Name, dispose);
        }

        public void ClearMenuItemsRight()
        {
            while (RightMenuItems.Any())
                RemoveMenuItemRight(RightMenuItems.First().Name);
        }

        public void ClearAllMenuItems()
        {
            ClearMenuItemsLeft();
            ClearMenuItemsRight();
        }

        #endregion

        public void Dispose()
        {
            // Subscribers are dropped first, so the removals below reach no view.
            NeedToRefreshMenuItems = null;
            MenuItemAdded = null;
            SliderMoved = null;

            if (LeftMenuItems != null)
            {
                ClearMenuItemsLeft();
                LeftMenuItems = null;
            }
            if (RightMenuItems != null)
            {
                ClearMenuItemsRight();
                RightMenuItems = null;
            }
        }

        #endregion
    }
}
