/*
 * Provides the untyped core of an editor. It builds a grid holding a LimitView for validation and
 * link actions, the subclass's ContentView, a warning button for outdated lists and a border.
 * ContentView only joins the grid and receives taps once a subclass calls EditorBaseBuilt.
 * RefreshUI pushes the value, placeholder and foreground color to the UI, and the language setter
 * triggers it. Dispose sets a flag that RefreshUI and the typed Value setter check, raises
 * Disposing and empties the grid.
 */
using Obberio.Models;
using Peak.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIUtilities.Editors
{
    using Properties;
    using Limit;
    using Alerts;
    using ModelLinkers;

    public abstract class EditorBase : IEditor
    {
        private static class Constants
        {
            public static readonly Color ListErrorIconColor = Color.FromRgb(230, 184, 0);
            public static readonly double ListErrorIconRightMargin = 20;
            public static readonly double ListErrorIconBottomMargin = 3;
            /// <summary>
            /// The reserved width of 24 is added to the content's right margin while the list-error
            /// icon shows, and removed again when it hides.
            /// </summary>
            public static readonly double ListErrorIconReservedWidth = 24;
        }

        public static class BaseConstants
        {
            public const string ReadOnlyPlaceholder = "-";
            public static readonly string[] NAValues = new[] { "NA", "N/A" };
        }

        public abstract event Action<ActionQueue> Tapping;
        public abstract double FontSize { get; set; }
        public abstract FrameworkElement ContentView { get; }
        public abstract TextAlignment TextAlignment { get; set; }
        public abstract void OnTouchUp();
        public abstract void OnTapped(MouseButtonEventArgs e);
        protected abstract void Tapped(MouseButtonEventArgs e);
        public abstract IModelLinker ModelLinker { get; set; }
        /// <summary>
        /// ShownValue is the text handed to the linker when the notify action is tapped.
        /// </summary>
        public abstract string ShownValue { get; }
        public abstract void OnResign(bool closeKeyboard);
        public abstract bool HasValue();
        protected abstract void OnPlaceholderChanged();
        protected abstract void OnForegroundColorChanged();
        public abstract void RefreshValueInUI(bool animated = true);

        protected EditorBase()
        {
            LimitView = new LimitView();
            LimitView.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            // ModelLinker is read when the link is tapped, not during construction, so a subclass
            // can assign it later. The linker is asked again whether it is valid only after it has
            // handled the tap. While it is still invalid, the indicator is re-shown with the
            // reported linked state and the link activity is stopped.
            LimitView.LinkTapped += (actionName) =>
            {
                ModelLinker.OnLimitItemTapped((linked) =>
                {
                    if (!ModelLinker.IsValid)
                    {
                        LimitView.ShowInvalidityIndicator(linked);
                        LimitView.HideLinkActivity();
                    }
                }, actionName);
            };
            LimitView.NotifyTapped += (actionName) =>
            {
                // The callback stops the notify activity whatever value it receives.
                ModelLinker.OnLimitItemTapped((sent) =>
                {
                    LimitView.HideNotifyActivity();
                }, actionName, ShownValue);
            };

            MainPanel = new Grid();
            Border = new Border();
            // Hidden by default; only the ListHasError setter changes its visibility.
            ListErrorButton = new BasicButton
            {
                Icon = Fa.Solid.Triangleexclamation,
                BackgroundColor = Colors.Transparent,
                ForegroundColor = Constants.ListErrorIconColor,
                IconSize = 20,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, Constants.ListErrorIconRightMargin, Constants.ListErrorIconBottomMargin),
                Visibility = Visibility.Hidden,
                DarkenBackgroundWhenPressed = false
            };
            ListErrorButton.Tapped += HandleListErrorButtonTapped;
        }

        public Func<Rect> CalculatePopoverLocation { get; set; }
        /// <summary>
        /// A new wrapper is created on each read, but every wrapper holds the same grid.
        /// </summary>
        public PeakFrameworkElement MainView => new PeakFrameworkElement(MainPanel);
        private Border Border { get; }
        public FrameworkElement BorderView => Border;
        private Grid MainPanel { get; }
        private BasicButton ListErrorButton { get; }

        public Thickness BorderThickness
        {
            get => Border.BorderThickness;
            set => Border.BorderThickness = value;
        }

        public Brush BorderBrush
        {
            get => Border.BorderBrush;
            set => Border.BorderBrush = value;
        }

        public float HorizontalMargin
        {
            get => (float)ContentView.Margin.Left;
            // Top and bottom are set to zero, and the right margin is overwritten, including any
            // width reserved for the list-error icon.
            set => ContentView.Margin = new Thickness(value, 0, value, 0);
        }

        public Color BackgroundColor
        {
            get => MainPanel.Background.GetColor();
            set => MainPanel.Background = new SolidColorBrush(value);
        }

        private Color _foregroundColor;
        public Color ForegroundColor
        {
            get => _foregroundColor;
            set
            {
                // An equal color returns early, so OnForegroundColorChanged runs only on a real
                // change.
                if (_foregroundColor == value)
                {
                    return;
                }
                _foregroundColor = value;
                OnForegroundColorChanged();
            }
        }

        /// <summary>
        /// Adding an element that is already in the panel makes WPF throw, so this runs once, after
        /// ContentView exists.
        /// </summary>
        protected void EditorBaseBuilt()
        {
            MainPanel.Children.Add(LimitView);
            // LimitView at 12 draws above the error button at 11, and both draw above ContentView
            // and Border at the default 0. Of those two, Border draws over ContentView because it
            // is added later.
            Panel.SetZIndex(LimitView, 12);
            MainPanel.Children.Add(ContentView);
            MainPanel.Children.Add(ListErrorButton.Element);
            Panel.SetZIndex(ListErrorButton.Element, 11);
            MainPanel.Children.Add(Border);

            BindTapEvent();
        }

        private void HandleListErrorButtonTapped(BasicButton button)
        {
            // OutdatedListLabel is inserted into the localized message; a null label inserts
            // nothing.
            Alert.ShowOk(Resources.OutdatedListTitle, string.Format(Resources.OutdatedListMessage, OutdatedListLabel));
        }

        private void BindTapEvent()
        {
            ContentView.BindTapEvent(OnTapped);
        }

        public virtual void Dispose()
        {
            // The flag is set first, so a RefreshUI triggered by a Disposing handler returns at
            // once.
            IsDispose = true;
            Disposing.Execute();
            ListErrorButton.Tapped -= HandleListErrorButtonTapped;
            // Emptying the grid detaches LimitView, ContentView, the button and the border.
            MainPanel.Children.Clear();
        }

        public event Action ValueChanged;
        public event Action Disposing;
        /// <summary>
        /// Static, so every editor shares this one flag.
        /// </summary>
        public static bool EditorTapped { get; set; }
        public Action<bool> RowFocusUpdated { get; set; }
        public Action HandleIsReadOnly { get; set; }
        public LimitView LimitView { get; set; }
        public virtual bool ShowsKeyboardAtBegin => false;
        public virtual bool ReadOnly { get; set; }
        /// <summary>
        /// This is a reference comparison with the single current responder.
        /// </summary>
        public bool IsFirstResponder => FirstResponder.Current == this;
        protected bool IsDispose { get; private set; } = false;
        public virtual string Id { get; set; }
        public virtual string Caption { get; set; }
        public virtual string RowId { get; set; }

        public bool CanAddLink
        {
            get => LimitView.CanAddLink;
            set => LimitView.CanAddLink = value;
        }

        public bool CanSeeLinkedDocument
        {
            get => LimitView.CanSeeLinkedDocument;
            set => LimitView.CanSeeLinkedDocument = value;
        }

        private string _placeholder;

        public string Placeholder
        {
            get => _placeholder;
            set
            {
                if (_placeholder == value)
                {
                    return;
                }
                _placeholder = value;
                OnPlaceholderChanged();
            }
        }

        public string OutdatedListLabel { get; set; }

        private bool _listHasError;
        public bool ListHasError
        {
            get => _listHasError;
            set
            {
                // The guard keeps the margin from shifting twice. For example, with a right margin
                // of 8, setting true gives 32, setting true again leaves 32, and setting false
                // returns it to 8.
                if (_listHasError == value)
                {
                    return;
                }
                _listHasError = value;
                OnListHasErrorChanged();
            }
        }

        /// <summary>
        /// Only the exact lowercase codes "fr", "es" and "pt" pass through. Any other value,
        /// including null, "de" or "FR", gives "en".
        /// </summary>
        public string GetPreTranslatedLanguage => _translatedLanguage switch
        {
            "fr"
            or "es"
            or "pt" => _translatedLanguage,
            _ => "en",
        };

        private string _translatedLanguage;
        public string TranslatedLanguage
        {
            get => _translatedLanguage;
            set
            {
                _translatedLanguage = value;
                // There is no equality check, so every assignment refreshes the editor without
                // animation, even for the same language.
                RefreshUI(false);
            }
        }

        public System.Threading.CancellationToken ClosingFormCancellationToken { get; set; }
        private void OnListHasErrorChanged()
        {
            ListErrorButton.Visibility = ListHasError ? Visibility.Visible : Visibility.Hidden;

            //update margin
            var currentMargin = ContentView.Margin;
            // The icon's visibility and the margin change together, keeping the content clear of
            // the icon only while it shows.
            var delta = ListHasError ? Constants.ListErrorIconReservedWidth : -Constants.ListErrorIconReservedWidth;
            ContentView.Margin = new Thickness(currentMargin.Left, currentMargin.Top, currentMargin.Right + delta, currentMargin.Bottom);
        }

        public virtual void ShowPopover() { }
        public virtual void HidePopover() { }
        public void OnValueChanged() => ValueChanged.Execute();
        public void HideInvalidityIndicator() => LimitView.HideInvalidityIndicator();
        protected void OnEditingEnded() => ModelLinker.OnEditingEnded();

        protected virtual void BecomeFirstResponder()
        {
            if (IsFirstResponder)
            {
                return;
            }
            // Setting Current makes any other editor's IsFirstResponder false.
            FirstResponder.Current = this;
        }

        /// <summary>
        /// Notifies a row needs to be refresh-ed
        /// </summary>
        public virtual void RefreshUI(bool animated = true)
        {
            // A disposed editor ignores refreshes. Otherwise the placeholder and foreground color
            // are reassigned here, but their setters ignore equal values, so their change hooks
            // fire only when read-only state or language changes the result.
            if (IsDispose)
            {
                return;
            }
            // Refresh value to UI
            RefreshValueInUI(animated);

            // Populate placeholder
            Placeholder = GetPlaceholder();

            // Set colors for read only state
            if (ReadOnly)
            {
                ForegroundColor = UIConstants.EditorValue.ReadonlyTextColor;
            }
            // Normal state ,Out of state
            else
            {
                ForegroundColor = UIConstants.EditorValue.TextColor;
            }
        }

        protected virtual string GetPlaceholder()
        {
            // A read-only editor always shows "-", whatever the language.
            var placeHolder = ReadOnly ? BaseConstants.ReadOnlyPlaceholder : TranslatePlaceholders(TranslatedLanguage);
            return placeHolder;
        }

        protected virtual string TranslatePlaceholders(string formLanguage)
        {
            // A non-default language looks up the Note resource for that culture.
            // CultureInfo.GetCultureInfo throws CultureNotFoundException for a name it does not
            // know, and ResourceManager falls back to the neutral resource when the culture has no
            // entry.
            if (!Obberio.Models.Document.Lexicon.IsNullOrDefaultLanguage(formLanguage))
            {
                return Resources.ResourceManager.GetString(nameof(Resources.Note), System.Globalization.CultureInfo.GetCultureInfo(formLanguage));
            }

            // Null or the default language uses the generated property, which resolves against the
            // resource class's own culture setting.
            return Resources.Note;
        }
    }
}
