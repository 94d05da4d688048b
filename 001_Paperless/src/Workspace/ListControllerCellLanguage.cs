/*
 * A list cell that displays one LanguageEscapedItem's Item text. The selection flag is written
 * both to the model item and to the base cell, and it is read back from the model. The base cell
 * is given a light-grey selected colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIUtilities;
using UIUtilities.Workspace;

namespace Obberio.Workspace
{
    public class ListControllerCellLanguage : SelectableListControllerCell<LanguageEscapedItem>
    {
        public static class Constants
        {
            /// <summary>
            /// Returns a new Color on each read.
            /// </summary>
            public static Color SelectedColor { get { return Color.FromRgb(204, 204, 204); } }
        }

        public override bool Selected
        {
            // Reads the item's own flag, so the value follows the model that is currently
            // assigned.
            get { return Model.Selected; }
            set
            {
                Model.Selected = value;
                base.Selected = value;
            }
        }

        private TextBlock TextBlock { get; }

        public override LanguageEscapedItem Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                // TextBlock exists from the constructor onward, so each Model assignment
                // immediately refreshes the shown text.
                base.Model = value;
                TextBlock.Text = Model.Item;
            }
        }

        public ListControllerCellLanguage() : base(Constants.SelectedColor)
        {
            TextBlock = new TextBlock()
            {
                Margin = new Thickness(0, 10, 0, 10),
                Padding = new Thickness(10),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 14
            };
            this.AddChild(TextBlock);
        }
    }

}
