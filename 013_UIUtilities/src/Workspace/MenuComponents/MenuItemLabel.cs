/*
 * Presents a white, 14-point, vertically centered line of text as a menu bar item. Its public
 * properties read and write the wrapped TextBlock directly, and IMenuItem exposes that TextBlock
 * as the element with no submenu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIUtilities.Workspace.MenuComponents
{
    public class MenuItemLabel : IMenuItem, IDisposable
    {
        public MenuItemLabel()
        {
            Visible = true;
            Label = new TextBlock();
            Label.Foreground = new SolidColorBrush(Colors.White);
            Label.Margin = new Thickness(10, 5, 0, 5);
            Label.FontSize = 14;
            Label.VerticalAlignment = VerticalAlignment.Center;
            Label.FlowDirection = FlowDirection.LeftToRight;
        }

        private TextBlock Label { get; }

        /// <summary>
        /// Setting Caption changes the shown text directly, with no menu refresh involved.
        /// </summary>
        public string Caption
        {
            get => Label.Text;
            set => Label.Text = value;
        }

        public TextAlignment TextAlignment
        {
            get => Label.TextAlignment;
            set => Label.TextAlignment = value;
        }

        public TextTrimming TextTrimming
        {
            get => Label.TextTrimming;
            set => Label.TextTrimming = value;
        }

        public double Opacity
        {
            get => Label.Opacity;
            set => Label.Opacity = value;
        }

        #region IMenuItem

        /// <summary>
        /// Declared explicitly, so the TextBlock is reachable only through IMenuItem and not
        /// through the label's own public members.
        /// </summary>
        UIElement IMenuItem.Element => Label;
        Panel IMenuItem.SubMenuContent => null;
        public bool Visible { get; set; }
        public string Name { get; set; }

        #endregion
        public void Dispose() { }
    }
}
