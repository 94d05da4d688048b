/*
 * Builds a clickable button from a Border whose content RefreshCaption rebuilds from stored state:
 * an image, an icon with or without caption text, or text alone. Property setters store their
 * value and redraw, while the background is one shared SolidColorBrush that the press states and
 * colour animations write to. The tap binding gets the tap, press and leave handlers; a press
 * darkens or highlights the button and may start a long-press check that drops the following tap.
 * Icon animations act on the TextBlock last produced by the icon renderers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Peak.Tools;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;

namespace UIUtilities;

public class BasicButton
{
    private FontAwesomeIcon _icon;
    private double _iconSize;
    private string _caption;
    private double _fontSize;
    private Color _backgroundColor;
    private BitmapImage _imageBackground;
    /// <summary>
    /// Darkened copies are computed once, when their colour is set, so a press only has to apply
    /// them.
    /// </summary>
    private Color _backgroundColorDarkened;
    private Color _foregroundColor;
    private Color _foregroundColorDarkened;
    private Thickness _iconOffset;
    private HorizontalAlignment _iconHorizontalAlignment;
    private Image _iconImage;
    private bool _isFaded;
    private HorizontalAlignment _horizontalTextAlignment;
    private Visibility _visibility;
    private TextBlock _animatableIcon;
    private bool _highlightOnPressed;

    public static class Constants
    {
        public const double DefaultIconSize = 20;
        public const double DefaultFontSize = 20;
        public const double DefaultCornerRadius = 4;
        public static readonly Color DefaultBackgroundColor = Color.FromRgb(66, 139, 202);
        public static readonly Color RedBackgroundColor = Color.FromRgb(217,83,79);
        public static readonly Color GreenButtonColor = Color.FromRgb(110, 196, 36);
        public static readonly Color DefaultCaptionColor = Colors.White;
        public static readonly Color SelectedCaptionColor = Colors.Gray;
        public static readonly Color DefaultDisabledBackgroundColor = Color.FromRgb(66, 104, 138);
        public static readonly Color DefaultDisabledCaptionColor = Color.FromRgb(192, 192, 192);
        /// <summary>
        /// This ratio darkens both the stored background colour and the stored caption colour.
        /// </summary>
        public const float BackgroundDarkenRatio = 0.2f;
        public const float BorderDarkenRatio = 0.15f;
    }

    public event Action<BasicButton> Tapped;
    public event Action LongPressed;
    /// <summary>
    /// Set by a long press and cleared at the start of the next press; while it is set, OnTapped
    /// drops the tap.
    /// </summary>
    private bool LongPressedTriggered { get; set; }

    public BasicButton()
        : this(string.Empty)
    {
    }

    /// <summary>
    /// Order matters: Button must exist before any setter calls RefreshCaption, and
    /// ButtonBackground must exist before BackgroundColor writes its colour.
    /// </summary>
    public BasicButton(string caption)
    {
        Button = new Border();
        FontSize = Constants.DefaultFontSize;
        IconSize = Constants.DefaultIconSize;
        ForegroundColor = Constants.DefaultCaptionColor;
        Button.CornerRadius = new CornerRadius(Constants.DefaultCornerRadius);
        Button.Cursor = Cursors.Hand;
        Button.Background = ButtonBackground = new SolidColorBrush();
        BackgroundColor = Constants.DefaultBackgroundColor;
        Caption = caption;
        IconOffset = new Thickness(0, 0, 0, 0);
        DarkenBackgroundWhenPressed = true;
        // Hands the tap handler, plus MouseDown and MouseLeave, to the tap binding.
        Button.BindTapEvent(_ => OnTapped(), MouseDown, MouseLeave);
        IconHorizontalAlignement = HorizontalAlignment.Center;
    }

    private  Border Button { get; }

    private  SolidColorBrush ButtonBackground { get; }

    /// <summary>
    /// Setting true dims the button to half opacity so that a press can raise it to full; IsFaded
    /// and the image-background press states write the same Opacity.
    /// </summary>
    public  bool HighlightOnPressed
    {
        get => _highlightOnPressed;
        set
        {
            _highlightOnPressed = value;
            if (_highlightOnPressed)
            {
                Button.Opacity = 0.5;
            }
        }
    }

    public  FrameworkElement Element => Button;
    /// <summary>
    /// Each read wraps the Border in a new PeakFrameworkElement.
    /// </summary>
    public PeakFrameworkElement View => new(Button);

    /// <summary>
    /// The TextBlock the icon animations act on; each new one receives the current icon alignment.
    /// </summary>
    private TextBlock AnimatableIcon
    {
        get => _animatableIcon;
        set
        {
            _animatableIcon = value;
            if (_animatableIcon != null)
            {
                _animatableIcon.HorizontalAlignment = IconHorizontalAlignement;
            }
        }
    }

    public FontAwesomeIcon Icon
    {
        get => _icon;
        set
        {
            _icon = value;
            RefreshCaption();
        }
    }

    public double IconSize
    {
        get => _iconSize;
        set
        {
            _iconSize = value;
            RefreshCaption();
        }
    }

    public double FontSize
    {
        get => _fontSize;
        set
        {
            _fontSize = value;
            RefreshCaption();
        }
    }

    public string Caption
    {
        get => _caption;
        set
        {
            _caption = value;
            RefreshCaption();
        }
    }

    public Color ForegroundColor
    {
        get => _foregroundColor;
        set
        {
            _foregroundColor = value;
            // The darkened caption colour is derived here with the background ratio, 0.2.
            _foregroundColorDarkened = value.Darken(Constants.BackgroundDarkenRatio);
            RefreshCaption();
        }
    }

    public Color BackgroundColor
    {
        get => _backgroundColor;
        set
        {
            _backgroundColor = value;
            _backgroundColorDarkened = value.Darken(Constants.BackgroundDarkenRatio);
            ButtonBackground.Color = value;
            // Puts the shared brush back if BackgroundImage had replaced it with an image brush.
            if (Button.Background != ButtonBackground)
            {
                Button.Background = ButtonBackground;
            }
        }
    }

    public BitmapImage BackgroundImage
    {
        get => _imageBackground;
        set
        {
            _imageBackground = value;
            // Replaces the background brush; background colour animations keep writing the shared
            // brush, which is not shown again until BackgroundColor is set.
            Button.Background = new ImageBrush(value);
        }
    }

    public Thickness IconOffset
    {
        get => _iconOffset;
        set
        {
            _iconOffset = value;
            RefreshCaption();
        }
    }

    public HorizontalAlignment IconHorizontalAlignement
    {
        get => _iconHorizontalAlignment;
        set
        {
            _iconHorizontalAlignment = value;
            RefreshCaption();
        }
    }

    public Image IconImage
    {
        get => _iconImage;
        set
        {
            _iconImage = value;
            RefreshCaption();
        }
    }

    public Thickness Margin
    {
        get => Button.Margin;
        set => Button.Margin = value;
    }

    public Thickness Padding
    {
        get => Button.Padding;
        set => Button.Padding = value;
    }

    public CornerRadius CornerRadius
    {
        get => Button.CornerRadius;
        set => Button.CornerRadius = value;
    }

    public Brush BorderBrush
    {
        get => Button.BorderBrush;
        set => Button.BorderBrush = value;
    }

    public Thickness BorderThickness
    {
        get => Button.BorderThickness;
        set => Button.BorderThickness = value;
    }

    public  bool DarkenBackgroundWhenPressed { get; set; }
    public  bool DarkenTextWhenPressed { get; set; }

    public HorizontalAlignment HorizontalAlignment
    {
        get => Button.HorizontalAlignment;
        set => Button.HorizontalAlignment = value;
    }

    public VerticalAlignment VerticalAlignment
    {
        get => Button.VerticalAlignment;
        set => Button.VerticalAlignment = value;
    }

    public HorizontalAlignment HorizontalTextAlignment
    {
        get => _horizontalTextAlignment;
        set
        {
            _horizontalTextAlignment = value;
            RefreshCaption();
        }
    }

    public bool IsEnabled
    {
        get => Element.IsEnabled;
        set => Element.IsEnabled = value;
    }

    public Visibility Visibility
    {
        get => _visibility;
        set
        {
            _visibility = value;
            Element.Visibility = _visibility;
        }
    }

    public bool IsFaded
    {
        get => _isFaded;
        set
        {
            _isFaded = value;
            Button.Opacity = _isFaded ? 0.5 : 1;
        }
    }

    public void AddHandlerToButtonTouchUp(EventHandler<TouchEventArgs> handleTouchUp)
    {
        Button.TouchUp += handleTouchUp;
    }

    public  void ChangeButtonState(bool isEnabled)
    {
        // Only a disabled button with both default colours switches to the disabled palette, so
        // blue (66,139,202) with white text becomes background (66,104,138) with caption
        // (192,192,192). Every other case draws the stored colours. Despite its name,
        // foregroundColor holds the background colour.
        IsEnabled = isEnabled;
        var darkenedCaption = _foregroundColor;
        var foregroundColor = _backgroundColor;
        if (!isEnabled && _backgroundColor == Constants.DefaultBackgroundColor &&
            _foregroundColor == Constants.DefaultCaptionColor)
        {
            darkenedCaption = Constants.DefaultDisabledCaptionColor;
            foregroundColor = Constants.DefaultDisabledBackgroundColor;
        }

        RefreshCaption(darkenedCaption);
        ButtonBackground.Color = foregroundColor;
    }

    public  void AnimateForegroundColor(double duration, Color color)
    {
        AnimateForegroundColor(duration, color, null);
    }

    /// <summary>
    /// With no icon TextBlock there is nothing to animate, so the callback runs at once.
    /// </summary>
    public  void AnimateForegroundColor(double duration, Color color, Action callback)
    {
        if (AnimatableIcon == null)
        {
            callback.Execute();
            return;
        }

        // Animates the colour inside the icon's current brush, then sets a fresh brush of the
        // final colour; ForegroundColor is unchanged, so the next RefreshCaption redraws with the
        // stored colour.
        WpfAnimation.AnimateColor(duration, AnimatableIcon.Foreground, SolidColorBrush.ColorProperty, color, () =>
        {
            AnimatableIcon.Foreground = new SolidColorBrush(color);
            callback.Execute();
        });
    }

    public void AnimateBackgroundColor(double duration, Color color)
    {
        AnimateBackgroundColor(duration, 0, color, null);
    }

    public void AnimateBackgroundColor(double duration, Color color, Action callback)
    {
        AnimateBackgroundColor(duration, 0, color, callback);
    }
    
    public void AnimateBackgroundColor(double duration, double delay, Color color)
    {
        AnimateBackgroundColor(duration, delay, color, null);
    }
    
    /// <summary>
    /// Animates the shared background brush; BackgroundColor is not updated, so a later press and
    /// leave returns to the stored colour, not this one.
    /// </summary>
    public void AnimateBackgroundColor(double duration, double delay, Color color, Action callback)
    {
        WpfAnimation.AnimateColor(duration, delay, ButtonBackground, SolidColorBrush.ColorProperty, color, () =>
        {
            ButtonBackground.Color = color;
            callback.Execute();
        });
    }

    public void AnimateIcon(double duration, FontAwesomeIcon icon, double size)
    {
        AnimateIcon(duration, icon, size, IconOffset, null);
    }

    public void AnimateIcon(double duration, FontAwesomeIcon icon, double size, Action callback)
    {
        AnimateIcon(duration, icon, size, IconOffset, callback);
    }

    public void AnimateIcon(double duration, FontAwesomeIcon icon, double size, Thickness iconOffset)
    {
        AnimateIcon(duration, icon, size, iconOffset, null);
    }

    /// <summary>
    /// The new icon is stored at once, but its size and offset only when the renderer reports back.
    /// RefreshCaption then rebuilds the content from the stored state.
    /// </summary>
    public void AnimateIcon(double duration, FontAwesomeIcon icon, double size, Thickness iconOffset, Action callback)
    {
        _icon = icon;
        Button.SetIcon(_icon, size, ForegroundColor, iconOffset, duration, false, (rendered) =>
        {
            _iconSize = size;
            _iconOffset = iconOffset;
            AnimatableIcon = rendered;
            RefreshCaption();
            callback.Execute();
        });
    }

    public void AnimateIconSize(double duration, double size)
    {
        AnimateIconSize(duration, size, null);
    }

    public void AnimateIconSize(double duration, double size, Action callback)
    {
        if (AnimatableIcon == null)
        {
            callback.Execute();
            return;
        }

        // Animates only the TextBlock's font size; IconSize keeps its old value, so a later
        // RefreshCaption restores the old size.
        WpfAnimation.AnimateDouble(duration, AnimatableIcon, TextBlock.FontSizeProperty, size, callback);
    }
    
    /// <summary>
    /// Each scale overload runs the callback at once when there is no icon TextBlock; otherwise it
    /// hands that TextBlock to the matching WpfAnimation scale call.
    /// </summary>
    public void ScaleIconX(double duration, double targetScaleX)
    {
        ScaleIconX(duration, targetScaleX, null);
    }
    
    public void ScaleIconX(double duration, double targetScaleX, Action callback)
    {
        if (AnimatableIcon == null)
        {
            callback.Execute();
            return;
        }

        WpfAnimation.ScaleToX(duration, AnimatableIcon, targetScaleX, callback);        
    }
    
    public void ScaleIconX(double duration, double fromScaleX, double targetScaleX)
    {
        ScaleIconX(duration, fromScaleX, targetScaleX, null);
    }
    
    public void ScaleIconX(double duration, double fromScaleX, double targetScaleX, Action callback)
    {
        if (AnimatableIcon == null)
        {
            callback.Execute();
            return;
        }

        WpfAnimation.ScaleFromToX(duration, AnimatableIcon, fromScaleX, targetScaleX, callback);        
    }
    
    public void ScaleIconY(double duration, double targetScaleY)
    {
        ScaleIconY(duration, targetScaleY, null);
    }
    
    public void ScaleIconY(double duration, double targetScaleY, Action callback)
    {
        if (AnimatableIcon == null)
        {
            callback.Execute();
            return;
        }

        WpfAnimation.ScaleToY(duration, AnimatableIcon, targetScaleY, callback);        
    }
    
    public void ScaleIconY(double duration, double fromScaleY, double targetScaleY)
    {
        ScaleIconY(duration, fromScaleY, targetScaleY, null);
    }
    
    public void ScaleIconY(double duration, double fromScaleY, double targetScaleY, Action callback)
    {
        if (AnimatableIcon == null)
        {
            callback.Execute();
            return;
        }

        WpfAnimation.ScaleFromToY(duration, AnimatableIcon, fromScaleY, targetScaleY, callback);        
    }
    
    public void ScaleIcon(double duration, double fromScaleX, double targetScaleX, double fromScaleY, double targetScaleY)
    {
        ScaleIcon(duration, fromScaleX, targetScaleX, fromScaleY, targetScaleY, null);
    }
    
    public void ScaleIcon(double duration, double fromScaleX, double targetScaleX, double fromScaleY, double targetScaleY, Action callback)
    {
        if (AnimatableIcon == null)
        {
            callback.Execute();
            return;
        }

        WpfAnimation.ScaleFromTo(duration, AnimatableIcon, fromScaleX, targetScaleX, fromScaleY, targetScaleY, callback);        
    }

    /// <summary>
    /// Picks the stored caption colour or its precomputed darkened form.
    /// </summary>
    private void RefreshCaption(bool darkenedCaption = false)
    {
        var caption = darkenedCaption ? _foregroundColorDarkened : _foregroundColor;
        RefreshCaption(caption);
    }

    /// <summary>
    /// Precedence: an icon image wins outright. Otherwise an icon is drawn alone when the caption
    /// is null or empty, or beside the caption when there is one. With no icon, only the caption
    /// text is drawn, aligned by HorizontalTextAlignment. The icon paths capture the rendered
    /// TextBlock for the animations.
    /// </summary>
    private void RefreshCaption(Color foregroundColor)
    {
        if (IconImage != null)
        {
            Button.Child = IconImage;
            return;
        }

        if (_icon != null)
        {
            if (string.IsNullOrEmpty(Caption))
            {
                Button.SetIcon(_icon, IconSize, foregroundColor, IconOffset, 0,false, element =>
                {
                    AnimatableIcon = element;
                });
            }
            else
            {
                Button.SetIconAndText(_icon, IconSize, Caption, FontSize, foregroundColor, 0, HorizontalAlignment.Center, TextTrimming.None, IconOffset, 0, element =>
                {
                    AnimatableIcon = element;
                });
            }
        }
        else
        {
            Button.SetText(Caption, FontSize, foregroundColor, HorizontalTextAlignment);
        }
    }

    public  void ShowActivity()
    {
        // Records the rendered size before the spinner replaces the content, and pins Width and
        // Height to it so the button keeps its size. A size of 0, as before the first layout,
        // falls back to NaN, which leaves that dimension automatic.
        var width = Button.ActualWidth;
        var height = Button.ActualHeight;
        Button.SetIcon(Fa.Solid.Spinner, IconSize, ForegroundColor, IconOffset, 0, true, null);
        Button.Width = width != 0 ? width : double.NaN;
        Button.Height = height != 0 ? height : double.NaN;
        //User interface is not refreshed until back to main loop. This lines forces the UI refresh
        UIThreadHandler.ForceRefresh();
    }

    public  void HideActivity()
    {
        // Redraws the normal content; the Width and Height pinned by ShowActivity stay in place.
        RefreshCaption();
    }

    private void Darken()
    {
        // With a background image there is no colour to darken, so opacity is halved instead.
        if (BackgroundImage != null)
        {
            Button.Opacity = 0.5;
            return;
        }

        UpdateBackgroundState(_backgroundColorDarkened);
    }

    private void ReturnToNormal()
    {
        if (BackgroundImage != null)
        {
            Button.Opacity = 1;
            return;
        }

        UpdateBackgroundState(_backgroundColor);
    }
    
    private void Highlight()
    {
        Button.Opacity = 1;
    }
    
    private void ReturnToNormalWhenHighlightOnPressed()
    {
        Button.Opacity = 0.5;
    }

    private void UpdateBackgroundState(Color backgroundColor)
    {
        ButtonBackground.Color = backgroundColor;
    }

    private void UpdateForegroundState(Color foregroundColor)
    {
        // Maps a colour back to the flag: only the precomputed darkened colour selects the
        // darkened caption.
        RefreshCaption(foregroundColor == _foregroundColorDarkened);
    }

    private void OnTapped()
    {
        // A long press already fired during this press, so the tap that follows it is dropped.
        if (LongPressedTriggered)
        {
            return;
        }

        Tap();
    }

    /// <summary>
    /// Raises Tapped directly, without the long-press check made in OnTapped.
    /// </summary>
    public void Tap()
    {
        Tapped?.Invoke(this);
    }

    public void LongPress()
    {
        // Setting the flag first makes OnTapped drop the tap that ends this press.
        LongPressedTriggered = true;
        LongPressed?.Invoke();
    }

    /// <summary>
    /// async void: the press visuals apply at once, and the long-press wait can finish after
    /// MouseDown has returned to its caller.
    /// </summary>
    public async  void MouseDown()
    {
        if (DarkenTextWhenPressed)
        {
            UpdateForegroundState(_foregroundColorDarkened);
        }

        if (DarkenBackgroundWhenPressed)
        {
            Darken();
        }

        if (HighlightOnPressed)
        {
            Highlight();
        }

        // Cleared on every press, so a long press from an earlier press does not block this tap.
        LongPressedTriggered = false;
        if (LongPressed != null)
        {
            // The hold is checked only when LongPressed has a subscriber; if CheckHold reports a
            // two-second hold, LongPress fires.
            if (await Button.CheckHold(TimeSpan.FromSeconds(2)))
            {
                LongPress();   
            }
        }
    }

    /// <summary>
    /// Undoes each press effect whose flag is set, restoring the stored colours and opacity.
    /// </summary>
    public  void MouseLeave()
    {
        if (DarkenTextWhenPressed)
        {
            UpdateForegroundState(_foregroundColor);
        }

        if (DarkenBackgroundWhenPressed)
        {
            ReturnToNormal();
        }

        if (HighlightOnPressed)
        {
            ReturnToNormalWhenHighlightOnPressed();
        }
    }
}
