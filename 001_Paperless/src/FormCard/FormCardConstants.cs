using System.Windows.Media;

namespace FormCard
{
    public static class FormCardConstants
    {
        public static readonly Color HeaderBackgroundColor = Color.FromRgb(66, 139, 202);
        public static readonly Color BodyBackgroundColor = Colors.White;
        public static readonly Color ButtonPanelBackgroundColor = Color.FromRgb(241, 244, 249);
        public static readonly Color DateColor = Color.FromArgb(200, 255, 255, 255);
        public static readonly Color TagColor = Color.FromRgb(90, 90, 90);
        public const double HeaderPadding = 15;
        public const double NameFontSize = 22;
        public const double DateFontSize = 14;
        public const double TagFontSize = 14;
        public const double ButtonSize = 48;
        public const double ButtonIconSize = 20;
        public const double ButtonPanelAnimationDuration = 0.2;
    }
}
