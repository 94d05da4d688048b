/*
 * Central home for WPF layout sizes, colours and window-size helpers. Font sizes and colours are
 * grouped into nested static classes per screen area, and most of them reuse EditorValue's
 * colours. The helpers measure the main window's current client area by subtracting system frame
 * sizes from its actual size.
 */
using System.Windows;
using System.Windows.Media;

namespace UIUtilities
{
    public static class UIConstants
    {
        #region size related constants
        public const int MinimumWindowsHeight = 684;
        public const int MinimumWindowsWidth = 1024;

        public const int CellHeight = 68;
        public const float CellHeightWithoutMargin = 45;

        public const float SideMargin = 34;
        
        public const int PopoverBorderSize = 6;
        public const float FieldCaptionLeftMargin = 28;
        
        public const float EditorMargin = 20;

        public const float FormViewHorizontalMargin = 10;
        public const float TopBarHeight = 40;
        #endregion // size related constants

        #region Grid Content ( grid section )  value system

        /// <summary>
        /// Horizontal padding only: EditorMargin (20) on the left and right, and 0 on the top and
        /// bottom. Because EditorMargin is a const, changing it also changes this thickness and
        /// GetFormViewWidth.
        /// </summary>
        public static readonly Thickness EditorThickness = new Thickness(EditorMargin, 0, EditorMargin, 0);
        /// <summary>
        /// FromRgb sets alpha to 255, so these colours are fully opaque.
        /// </summary>
        public static readonly Color PlaceholderColor = Color.FromRgb(195, 195, 201);
        public static readonly Color TopBarColor = Color.FromRgb(41, 39, 41);

        #endregion // Grid Content ( grid section )  value system

        #region FieldsCaption ( All section except grid section, Side editor, top bar )  value system

        public static class GridContent
        {
            public const int FontSize = 18;
            /// <summary>
            /// EditorValue is a separate nested class, so its static fields are initialised before
            /// this read even though it is declared further down. Color is a struct, so each field
            /// holds its own copy of the value.
            /// </summary>
            public static readonly Color TextColor = EditorValue.TextColor;
            public static readonly Color ReadonlyTextColor = EditorValue.ReadonlyTextColor;
        }

        public static class FieldsCaption
        {
            public const int FontSize = 24;
            public static readonly Color TextColor = Color.FromRgb(37, 37, 37);
            public static readonly Color ReadonlyTextColor = EditorValue.ReadonlyTextColor;
        }

        #endregion // FieldsCaption ( All section except grid section, Side editor, top bar )  value system

        #region Fields Value ( All section except side editor )  value system

        public static class FieldsValue
        {
            public const int FontSize = 20;
            public static readonly Color TextColor = EditorValue.TextColor;
            public static readonly Color ReadonlyTextColor = EditorValue.ReadonlyTextColor;
        }

        #endregion //Fields Value ( All section except side editor )  value system

        #region Popover Fields Value ( All popup section )  value system
        public static class PopoverFieldsValue
        {
            public const int FontSize = 32;
            public static readonly Color TextColor = EditorValue.TextColor;
            public static readonly Color ReadonlyTextColor = EditorValue.ReadonlyTextColor;
        }
        #endregion // Popover Fields Value ( All popup section )  value system

        #region Values ( side section )  value system
        public static class EditorValue
        {
            public static readonly Color TextColor = Color.FromRgb(80, 110, 151);
            public static readonly Color ReadonlyTextColor = Color.FromRgb(37, 37, 37);
        }
        #endregion // Values ( side section )  value system

        #region State  value system
        public static class StateConstants
        {
            public static readonly Color ValidColor = Color.FromRgb(98, 167, 39);
            public static readonly Color InvalidColor = Color.FromRgb(226, 25, 23);
            public static readonly Color WarningColor = Color.FromRgb(255, 165, 0);
        }
        #endregion // State  value system

        #region Helpers
        /// <summary>
        /// Adds the caption height to twice the three side frame sizes, once for each side. For
        /// example, a 23 px caption with 4, 3 and 1 px frames gives 23 + 2 × 8 = 39, which
        /// GetMainWindowSize subtracts from the window's ActualHeight.
        /// </summary>
        public static double GetMainWindowVerticalBorders()
        {
            return SystemParameters.CaptionHeight
                    + (2
                            *
                            (
                                  SystemParameters.ResizeFrameVerticalBorderWidth
                                + SystemParameters.FixedFrameVerticalBorderWidth
                                + SystemParameters.BorderWidth));
        }

        public static double GetMainWindowHorizontalBorders()
        {
            // There is no caption term here; this total is subtracted from ActualWidth.
            return (2
                            *
                            (
                                  SystemParameters.ResizeFrameHorizontalBorderHeight
                                + SystemParameters.FixedFrameHorizontalBorderHeight
                                + SystemParameters.BorderWidth));
        }

        public static double GetFormViewWidth()
        {
            // Subtracts EditorMargin once, so a 1024-wide client area gives 1004.
            return GetMainWindowSize().Width - EditorMargin;
        }

        public static Size GetMainWindowSize()
        {
            // Needs Application.Current.MainWindow to be set and, since WPF objects are bound to
            // their thread, a call from the UI thread. Math.Max clamps each side at 0, so a window
            // not yet laid out (ActualWidth 0) yields 0 instead of a negative size, which Size
            // would reject.
            return new Size(System.Math.Max(Application.Current.MainWindow.ActualWidth - GetMainWindowHorizontalBorders(), 0),
                System.Math.Max(Application.Current.MainWindow.ActualHeight - GetMainWindowVerticalBorders(), 0));
        }
        #endregion // Helpers
    }
}
