/*
 * Defines shared WPF colors as static read-only values built with Color.FromRgb, which gives each
 * one full opacity, so every caller uses the same instance of each shade.
 */
using System.Windows.Media;

namespace UIUtilities
{
    public static class ColorConstants
    {
        public static readonly Color OptionItemGreen = Color.FromRgb(98, 167, 39);
        public static readonly Color OptionItemYellow = Color.FromRgb(249, 209, 47);
        public static readonly Color OptionItemRed = Color.FromRgb(226, 25, 23);
        public static readonly Color OptionItemGray = Color.FromRgb(208, 208, 208);
        public static readonly Color Purple = Color.FromRgb(178, 102, 255);
        public static readonly Color Brown = Color.FromRgb(102, 51, 0);
        public static readonly Color Orange = Color.FromRgb(213, 168, 79);
        /// <summary>
        /// White is slightly off-white: each channel is 240 rather than 255.
        /// </summary>
        public static readonly Color White = Color.FromRgb(240, 240, 240);
        public static readonly Color Gray = Color.FromRgb(155, 155, 155);
    }
}
