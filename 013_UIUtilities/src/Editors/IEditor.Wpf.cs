using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace UIUtilities.Editors
{
    public partial interface IEditor
    {
        event Action<ActionQueue> Tapping;
        double FontSize { get; set; }
        Color ForegroundColor { get; set; }
        TextAlignment TextAlignment { get; set; }
        Func<Rect> CalculatePopoverLocation { get; set; }
        PeakFrameworkElement MainView { get; }
        FrameworkElement BorderView { get; }
        bool CanAddLink { get; set; }
        bool CanSeeLinkedDocument { get; set; }
        System.Threading.CancellationToken ClosingFormCancellationToken { get; set; }
        Action HandleIsReadOnly { get; set; }
        void OnTapped(MouseButtonEventArgs e);
        void OnTouchUp();
    }
}
