/*
 * Adapts a styled BasicButton to IMenuItem. The menu shows the button's element, activity display
 * is forwarded to the button, and there is no submenu, so a host places nothing below the bar for
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIUtilities.Workspace.MenuComponents
{
    public class MenuItemButton : IMenuItem, IDisposable
    {
        public MenuItemButton()
        {
            Visible = true;
            BasicButton = new BasicButton();
            BasicButton.Margin = new Thickness(10, 5, 0, 5);
            BasicButton.Padding = new Thickness(5);
            BasicButton.BackgroundColor = BasicButton.Constants.DefaultBackgroundColor;
            BasicButton.ForegroundColor = Colors.White;
        }

        public BasicButton BasicButton { get; }

        public UIElement Element => BasicButton.Element;
        /// <summary>
        /// Null tells WorkspaceMenu that there is no panel to add under the bar.
        /// </summary>
        Panel IMenuItem.SubMenuContent => null;

        #region IMenuItem

        public string Name { get; set; }
        public bool Visible { get; set; }

        public void ShowActivity()
        {
            BasicButton.ShowActivity();
        }

        public void HideActivity()
        {
            BasicButton.HideActivity();
        }

        #endregion

        public void Dispose() { }
        public void OnPositionChanged() { }
    }
}
