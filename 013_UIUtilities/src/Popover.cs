/*
 * Shows a framed, shadowed panel with a pointer arrow next to a target rectangle, drawn on a
 * transparent full-window canvas pushed onto the default adorner decorator. ShowRelativeTo sizes
 * the canvas to the main window, measures the content, works out which sides of the target have
 * room, places the panel on the preferred axis before the backup one, then fades it in. A tap
 * outside the border, or Dismiss, fades it out, pops the canvas and raises Dismissed. While shown
 * it listens to main-window resizes and rebuilds itself from the stored rectangle function, and
 * UpdateContentSize makes the next ShowRelativeTo re-show at the new size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Peak.Tools;

namespace UIUtilities;

public class Popover
{
    /// <summary>
    /// Set while a resize re-layout is queued on the dispatcher, so a burst of SizeChanged events
    /// yields a single re-show.
    /// </summary>
    private bool _sizeChangedRequested;

    public Popover(FrameworkElement content)
    {
        // Width must be an explicit positive number because the border size and placement derive
        // from it; an Auto (NaN) width throws. Height may be Auto and is measured later in
        // RefreshContainerSize.
        if (content.Width <= 0f || double.IsNaN(content.Width))
        {
            throw new ArgumentException("The content width must be specified", "content.Width");
        }

        // A transparent rather than null background makes the whole window-sized canvas
        // hit-testable, so taps outside the popover reach HandleGlobalContainerTapped.
        GlobalContainer = new Canvas
        {
            Background = Brushes.Transparent
        };
        // Holds the arrow and the border docked together; the 50-unit margin is compensated by the
        // Left and Top properties.
        PopoverContainer = new DockPanel
        {
            Margin = new Thickness(50.0),
            Effect = new DropShadowEffect
            {
                Color = Colors.Black,
                Opacity = Constants.ShadowOpacity,
                BlurRadius = Constants.ShadowBlurRadius,
                RenderingBias = RenderingBias.Quality
            }
        };
        GlobalContainer.Children.Add(PopoverContainer);
        GlobalContainer.BindTapEvent(HandleGlobalContainerTapped, PopoverContainer);
        Arrow = new Polygon
        {
            Fill = new SolidColorBrush(Constants.BrokenBlack),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        PopoverContainer.Children.Add(Arrow);
        // The border is the content plus 12, twice the 6-unit BorderThickness, so the content
        // keeps its own size inside the frame; with an Auto content height this height is NaN
        // until RefreshContainerSize runs.
        ContentBorder = new Border
        {
            BorderBrush = new SolidColorBrush(Constants.BrokenBlack),
            BorderThickness = new Thickness(Constants.BorderThickness),
            CornerRadius = new CornerRadius(Constants.BorderCornerRadius),
            Background = Brushes.White,
            Child = content,
            Width = content.Width + 12.0,
            Height = content.Height + 12.0
        };
        PopoverContainer.Children.Add(ContentBorder);
        Content = content;
    }

    /// <summary>
    /// Raised after the canvas is removed from the adorner, at the end of the fade when dismissal
    /// is animated.
    /// </summary>
    public event Action? Dismissed;

    private Canvas GlobalContainer { get; }

    private DockPanel PopoverContainer { get; }

    private Border ContentBorder { get; }

    private Polygon Arrow { get; }

    private bool IsShown { get; set; }

    /// <summary>
    /// Set by UpdateContentSize so the next ShowRelativeTo tears down and re-shows even while
    /// already shown; cleared by Dismiss and by the resize re-layout.
    /// </summary>
    private bool UpdatedPopoverContentSize { get; set; }

    private double AppWidth { get; set; }

    private double AppHeight { get; set; }

    /// <summary>
    /// Size of the framed body without the arrow; the fit tests and placements add ArrowHeight to
    /// it.
    /// </summary>
    private double PopupWidth => ContentBorder.Width;

    private double PopupHeight => ContentBorder.Height;

    private FrameworkElement Content { get; set; }

    private Rect ElementRectangle { get; set; }

    private bool DoesFitBelow { get; set; }

    private bool DoesFitAbove { get; set; }

    private bool DoesFitLeft { get; set; }

    private bool DoesFitRight { get; set; }

    private PopoverPosition AxesPriority { get; set; }

    private PopoverPosition AxesBackup { get; set; }

    /// <summary>
    /// Stored target-rectangle function, called again on each window resize so the popover follows
    /// a target that moved.
    /// </summary>
    private Func<Rect> RecalculateAfterWindowsResize { get; set; }

    /// <summary>
    /// Position of the visible popover edge: the container's 50-unit margin puts its visible left
    /// 50 past its canvas coordinate, so the getter adds 50 and the setter subtracts it. Setting
    /// Left to 10 stores a canvas left of -40.
    /// </summary>
    private double Left
    {
        get => Canvas.GetLeft(PopoverContainer) + 50.0;
        set => Canvas.SetLeft(PopoverContainer, value - 50.0);
    }

    private double Top
    {
        get => Canvas.GetTop(PopoverContainer) + 50.0;
        set => Canvas.SetTop(PopoverContainer, value - 50.0);
    }

    /// <summary>
    /// An Auto height is measured at the fixed width with unbounded height, clamped into
    /// MinHeight..MaxHeight and written back as a fixed height, so later calls skip measuring; the
    /// border is then sized to the content plus 12.
    /// </summary>
    private void RefreshContainerSize()
    {
        if (double.IsNaN(Content.Height))
        {
            Content.Measure(new Size(Content.Width, double.PositiveInfinity));
            Content.Height = Math.Clamp(Content.DesiredSize.Height, Content.MinHeight, Content.MaxHeight);
        }

        ContentBorder.Width = Content.Width + 12.0;
        ContentBorder.Height = Content.Height + 12.0;
    }

    /// <summary>
    /// Taps inside the border are left alone; taps anywhere else on the canvas are marked handled
    /// and dismiss the popover with a fade.
    /// </summary>
    private void HandleGlobalContainerTapped(MouseButtonEventArgs e)
    {
        if (!ContentBorder.Contains(e))
        {
            e.Handled = true;
            Dismiss(animated: true);
        }
    }

    /// <summary>
    /// Does nothing when not shown, so a second call during a running fade, when IsShown is already
    /// false, has no effect.
    /// </summary>
    public void Dismiss(bool animated)
    {
        if (!IsShown)
        {
            return;
        }

        IsShown = false;
        UpdatedPopoverContentSize = false;
        // Unsubscribed at once, before any fade, so resizes during the fade are not handled.
        Application.Current.MainWindow.SizeChanged -= HandleMainWindowSizeChanged;

        // Removes the top adorner entry, the one ShowRelativeTo pushed, then raises Dismissed;
        // runs directly, or as the fade-to-0 callback.
        void Callback()
        {
            CustomAdornerDecorator.DefaultDecorator.PopoverAdornerContents.Pop();
            Dismissed.Execute();
        }

        if (animated)
        {
            WpfAnimation.AnimateDouble(
                seconds: Constants.FadeAnimationTime,
                receiver: GlobalContainer,
                property: UIElement.OpacityProperty,
                to: 0.0,
                callback: Callback);
        }
        else
        {
            Callback();
        }
    }

    /// <summary>
    /// Defaults to trying above, then below, then left and right of the element.
    /// </summary>
    public void ShowRelativeTo(UIElement element)
    {
        ShowRelativeTo(element, PopoverPosition.Above, PopoverPosition.Left);
    }

    public void ShowRelativeTo(UIElement element, PopoverPosition axesPriority, PopoverPosition axesBackup)
    {
        // The target rectangle is the element's position in main-window coordinates with its
        // render size, recomputed on every resize through the lambda.
        ShowRelativeTo(() => new Rect(element.PointToMainWindow(), element.RenderSize), axesPriority, axesBackup);
    }

    public void ShowRelativeTo(UIElement element, PopoverPosition axesPriority, PopoverPosition axesBackup, bool animated)
    {
        ShowRelativeTo(() => new Rect(element.PointToMainWindow(), element.RenderSize), axesPriority, axesBackup, animated);
    }

    public void ShowRelativeTo(Func<Rect> recalculateAfterWindowsResize, PopoverPosition axesPriority,
        PopoverPosition axesBackup)
    {
        ShowRelativeTo(recalculateAfterWindowsResize, axesPriority, axesBackup, true);
    }

    /// <summary>
    /// A pending UpdateContentSize forces an immediate, unanimated dismissal, which also raises
    /// Dismissed, so the popover is rebuilt at the new size; otherwise a call while already shown
    /// is ignored.
    /// </summary>
    public void ShowRelativeTo(Func<Rect> recalculateAfterWindowsResize, PopoverPosition axesPriority,
        PopoverPosition axesBackup, bool animated)
    {
        if (UpdatedPopoverContentSize)
        {
            Dismiss(false);
        }
        else if (IsShown)
        {
            return;
        }

        IsShown = true;
        Application.Current.MainWindow.SizeChanged += HandleMainWindowSizeChanged;
        var mainSize = UIConstants.GetMainWindowSize();
        AppWidth = mainSize.Width;
        AppHeight = mainSize.Height;
        GlobalContainer.Width = AppWidth;
        GlobalContainer.Height = AppHeight;
        // Content size must be final before the fit tests, which read PopupWidth and PopupHeight.
        RefreshContainerSize();
        ElementRectangle = recalculateAfterWindowsResize();
        // The target counts as on-screen along an axis only if it reaches more than 38 units
        // inside each window edge; with AppWidth 1000, a target spanning 970..1000 fails validLeft
        // because 970 is not below 962.
        var validLeft = ElementRectangle.Right > Constants.ElementMininumMarginToMainWindow && ElementRectangle.Left < AppWidth - Constants.ElementMininumMarginToMainWindow;
        var validTop = ElementRectangle.Bottom > Constants.ElementMininumMarginToMainWindow && ElementRectangle.Top < AppHeight - Constants.ElementMininumMarginToMainWindow;

        // A side fits when the gap between target and window edge exceeds the popover size plus
        // the 15-unit arrow; vertical sides also need validLeft and horizontal ones validTop. With
        // PopupHeight 212, a target whose top is at 228 fits above, one at 227 does not.
        DoesFitAbove = validLeft && ElementRectangle.Top > PopupHeight + Constants.ArrowHeight;
        DoesFitBelow = validLeft && AppHeight - ElementRectangle.Bottom > PopupHeight + Constants.ArrowHeight;
        DoesFitLeft = validTop && ElementRectangle.Left > PopupWidth + Constants.ArrowHeight;
        DoesFitRight = validTop && AppWidth - ElementRectangle.Right > PopupWidth + Constants.ArrowHeight;

        AxesPriority = axesPriority;
        AxesBackup = axesBackup;
        RecalculateAfterWindowsResize = recalculateAfterWindowsResize;
        // Tries the priority axis first, then the backup axis; with Above and Left the order is
        // above, below, left, right. If no side fits, no new position is set.
        _ = TryPlace(axesPriority) || TryPlace(axesBackup);
        // Starts invisible before being pushed so the fade-in begins from 0; without animation it
        // jumps to full opacity at once.
        GlobalContainer.Opacity = 0.0;
        CustomAdornerDecorator.DefaultDecorator.PopoverAdornerContents.Push(GlobalContainer);
        if (animated)
        {
            WpfAnimation.AnimateDouble(seconds: Constants.FadeAnimationTime, receiver: GlobalContainer, property: UIElement.OpacityProperty, to: 1.0);
        }
        else
        {
            GlobalContainer.Opacity = 1.0;
        }

        return;

        // Within one axis, the named side is tried before its opposite.
        bool TryPlace(PopoverPosition position)
        {
            if (position.IsHorizontal())
            {
                return position == PopoverPosition.Left ? TryPlaceLeft() || TryPlaceRight() : TryPlaceRight() || TryPlaceLeft();
            }

            if (position.IsVertical())
            {
                return position == PopoverPosition.Above ? TryPlaceAbove() || TryPlaceBelow() : TryPlaceBelow() || TryPlaceAbove();
            }

            return false;
        }
    }

    private bool TryPlaceAbove()
    {
        if (!DoesFitAbove)
        {
            return false;
        }

        // The container spans the popover plus the arrow, so its top sits PopupHeight+ArrowHeight
        // above the target, and the arrow docked at its bottom ends at the target's top edge.
        Top = ElementRectangle.Top - PopupHeight - Constants.ArrowHeight;
        SetHorizontalOffset();
        DockPanel.SetDock(Arrow, Dock.Bottom);
        // A triangle 30 wide and 15 high, matching ArrowBase and ArrowHeight, pointing down toward
        // the target.
        Arrow.Points = new PointCollection
        {
            new Point(0.0, 0.0),
            new Point(30.0, 0.0),
            new Point(15.0, 15.0)
        };

        return true;
    }

    private bool TryPlaceBelow()
    {
        if (!DoesFitBelow)
        {
            return false;
        }

        // Placed directly at the target's bottom; the arrow docked on top points up to it.
        Top = ElementRectangle.Bottom;
        SetHorizontalOffset();
        DockPanel.SetDock(Arrow, Dock.Top);
        Arrow.Points = new PointCollection
        {
            new Point(0.0, 15.0),
            new Point(15.0, 0.0),
            new Point(30.0, 15.0)
        };

        return true;
    }

    private bool TryPlaceLeft()
    {
        if (!DoesFitLeft)
        {
            return false;
        }

        // Placed so the container's right edge, the arrow tip docked on the right, meets the
        // target's left edge.
        Left = ElementRectangle.Left - PopupWidth - Constants.ArrowHeight;
        SetVerticalOffset();
        DockPanel.SetDock(Arrow, Dock.Right);
        Arrow.Points = new PointCollection
        {
            new Point(0.0, 0.0),
            new Point(15.0, 15.0),
            new Point(0.0, 30.0)
        };

        return true;
    }

    private bool TryPlaceRight()
    {
        if (!DoesFitRight)
        {
            return false;
        }

        // Placed at the target's right edge, with the arrow docked on the left pointing back at
        // it.
        Left = ElementRectangle.Right;
        SetVerticalOffset();
        DockPanel.SetDock(Arrow, Dock.Left);
        Arrow.Points = new PointCollection
        {
            new Point(15.0, 0.0),
            new Point(15.0, 30.0),
            new Point(0.0, 15.0)
        };

        return true;
    }

    /// <summary>
    /// Centres the popover on the target, clamps it to the window with a 10-unit margin, and shifts
    /// the arrow by the clamped distance so it still points at the target centre. For a target at
    /// Left 0, Width 40, PopupWidth 212, AppWidth 1000: centredLeft -86 is clamped to 10, and the
    /// arrow offset -96 is limited to -83 (106-8-15), keeping the 30-wide arrow base at least 8
    /// units inside the popover edge. If the window is too narrow for both margins, the right limit
    /// wins.
    /// </summary>
    private void SetHorizontalOffset()
    {
        var centeredLeft = ElementRectangle.Left + (ElementRectangle.Width / 2.0) - (PopupWidth / 2.0);
        const double leftLimit = Constants.WindowMargin;
        var rightLimit = AppWidth - PopupWidth - Constants.WindowMargin;
        Left = Math.Min(Math.Max(centeredLeft, leftLimit), rightLimit);
        var arrowOffset = centeredLeft - Left;
        var maxOffset = PopupWidth / 2.0 - 8.0 - 15.0;
        var minOffset = -maxOffset;
        arrowOffset = Math.Min(Math.Max(arrowOffset, minOffset), maxOffset);
        SetArrowRenderTransform(arrowOffset, TranslateTransform.XProperty);
    }

    /// <summary>
    /// Same centring, window clamp and arrow limit along the vertical axis, against the window's
    /// top and bottom.
    /// </summary>
    private void SetVerticalOffset()
    {
        var centeredTop = ElementRectangle.Top + (ElementRectangle.Height / 2.0) - (PopupHeight / 2.0);
        const double topLimit = Constants.WindowMargin;
        var bottomLimit = AppHeight - PopupHeight - Constants.WindowMargin;
        Top = Math.Min(Math.Max(centeredTop, topLimit), bottomLimit);
        var arrowOffset = centeredTop - Top;
        var maxOffset = PopupHeight / 2.0 - 8.0 - 15.0;
        var minOffset = -maxOffset;
        arrowOffset = Math.Min(Math.Max(arrowOffset, minOffset), maxOffset);
        SetArrowRenderTransform(arrowOffset, TranslateTransform.YProperty);
    }

    /// <summary>
    /// A fresh transform each time resets the other axis to 0, so moving between vertical and
    /// horizontal placements leaves no stale offset.
    /// </summary>
    private void SetArrowRenderTransform(double arrowOffset, DependencyProperty propertyToAffect)
    {
        Arrow.RenderTransform = new TranslateTransform(0.0, 0.0);
        Arrow.RenderTransform.SetValue(propertyToAffect, arrowOffset);
    }

    /// <summary>
    /// Only stores the new fixed size; an open popover is not repositioned until the next
    /// ShowRelativeTo sees the flag and rebuilds it.
    /// </summary>
    public void UpdateContentSize(double width, double height)
    {
        UpdatedPopoverContentSize = true;
        Content.Width = width;
        Content.Height = height;
        ContentBorder.Width = width + 12.0;
        ContentBorder.Height = height + 12.0;
    }

    /// <summary>
    /// Queues one re-layout at ApplicationIdle priority, after pending layout and input work, and
    /// skips it if the popover was dismissed meanwhile. It tears down by hand instead of through
    /// Dismiss, so no fade runs and Dismissed is not raised, then re-shows with the stored target
    /// function and axes, fading in again. The finally block clears the flag even if the re-show
    /// throws.
    /// </summary>
    private void HandleMainWindowSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (_sizeChangedRequested)
        {
            return;
        }

        _sizeChangedRequested = true;
        
        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
        {
            try
            {
                if (!IsShown)
                    return;
                IsShown = false;
                UpdatedPopoverContentSize = false;
                Application.Current.MainWindow.SizeChanged -= HandleMainWindowSizeChanged;
                CustomAdornerDecorator.DefaultDecorator.PopoverAdornerContents.Pop();
                ShowRelativeTo(RecalculateAfterWindowsResize, AxesPriority, AxesBackup);
            }
            finally
            {
                _sizeChangedRequested = false;
            }
        }), DispatcherPriority.ApplicationIdle);
    }

    public static class Constants
    {
        public static readonly Color BrokenBlack = Color.FromRgb(41, 39, 41);
        public static readonly Duration NoDelayAnimation = new(TimeSpan.FromSeconds(0.0));
        public const int WindowMargin = 10;
        public const int BorderThickness = 6;
        public const int BorderCornerRadius = 5;
        public const int BorderCornerRadiusDrawn = 8;
        public const int ArrowBase = 30;
        public const int ArrowHeight = 15;
        /// <summary>
        /// The target must reach more than this far inside the window on each axis before any side
        /// counts as fitting.
        /// </summary>
        public const int ElementMininumMarginToMainWindow = 38;
        public const double ShadowBlurRadius = 50.0;
        public const double ShadowOpacity = 0.4;
        public const double FadeAnimationTime = 0.15;
    }
}
