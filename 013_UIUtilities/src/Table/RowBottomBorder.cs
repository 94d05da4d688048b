/*
 * Creates the two thin row separators for one table row, one for the sticky grid and one for the
 * scrollable grid, and keeps both on the same grid row index.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIUtilities.Table
{
    public class RowBottomBorder
    {
        public RowBottomBorder(int indexInGrid)
        {
            StickyBottomBorder = CreateBottomBorder();
            ScrollableBottomBorder = CreateBottomBorder();
            SetRow(indexInGrid);
            Grid.SetColumn(StickyBottomBorder, 0);
            Grid.SetColumn(ScrollableBottomBorder, 0);
        }

        public Border StickyBottomBorder { get; set; }
        public Border ScrollableBottomBorder { get; set; }

        public Border CreateBottomBorder()
        {
            return new Border
            {
                BorderBrush = new SolidColorBrush(FormTable.Constants.BorderColor),
                BorderThickness = new Thickness(0, 0.5, 0, 0.5),
                Margin = new Thickness(1, 0, 0, 0)
        };
        }

        /// <summary>
        /// Moves both borders together so the separators in the two grids stay on the same row.
        /// </summary>
        public void SetRow(int indexInGrid)
        {
            Grid.SetRow(ScrollableBottomBorder, indexInGrid);
            Grid.SetRow(StickyBottomBorder, indexInGrid);
        }
    }
}
