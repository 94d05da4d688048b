/*
 * A single-line text editor cell that places a text box, a QR-scan button, an AI fill button and a
 * right-edge shadow in a four-column grid. Typed text, scanned codes and AI answers all reach
 * Value, whose setter turns "" into null and resets the response of the first AI discussion held
 * by ModelLinker. The AI flow goes from a tap, through an optional confirmation and a queued
 * request with one retry, to writing the answer into Value and storing it as the only discussion.
 * ShowPopover makes the box focusable to begin editing, and Enter or focus loss ends editing and
 * makes it unfocusable again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Obberio.Models;
using Peak.Tools;
using Obberio.Models.Document;
using UIUtilities.Alerts;
using UIUtilities.Ai;
using UIUtilities.Properties;

namespace UIUtilities.Editors
{
    public class TextEditor : EditorBase<string>
    {
        public HighlightManager HighlightManager { get; set; } = new HighlightManager();

        #region AI

        private BasicButton AskAiButton { get; set; }

        /// <summary>
        /// Only a value that differs is stored, with "" turned into null, and ResetResponse is
        /// called on the first AI discussion if there is one. The comparison runs before that
        /// conversion, so assigning "" while null is stored still counts as a change and still
        /// resets the response.
        /// </summary>
        public override string Value
        {
            get => base.Value;
            set
            {
                if (value != base.Value)
                {
                    base.Value = string.IsNullOrEmpty(value) ? null : value;
                    ModelLinker.AiDiscussions?.FirstOrDefault()?.ResetResponse();
                }
            }
        }

        /// <summary>
        /// True from the AI tap until an answer is applied, an error is shown or regeneration is
        /// declined. While it is true, UpdateAskAiButtonState returns without touching the button.
        /// </summary>
        protected bool WaitingForAiResponse { get; set; }

        /// <summary>
        /// The flag is set first so focus changes during the confirmation don't reshape the button.
        /// An empty value asks at once. Otherwise a blocking yes/no warning is posted at Render
        /// priority: Yes runs the request and No only clears the flag.
        /// </summary>
        private void AskAiButtonTapped(BasicButton button)
        {
            WaitingForAiResponse = true;

            if (Value.IsNullOrEmpty())
            {
                AskAiToFillText();
                return;
            }

            UIThreadHandler.Post(
                () =>
                {
                    Alert.ShowBlockingYesNo(
                        Resources.Warning,
                        Resources.AiDoYouWantToRegenerate,
                        AskAiToFillText,
                        () => { WaitingForAiResponse = false; },
                        MessageBoxImage.Warning);
                },
                DispatcherPriority.Render
            );
        }

        /// <summary>
        /// Three steps run in order through an ActionQueue: lock the editor and show the spinner,
        /// await the request, then apply or report the result. The current discussion's
        /// invalidated-target list is cleared first, so only targets invalidated during this
        /// request are merged into the new result.
        /// </summary>
        private void AskAiToFillText()
        {
            var queue = new ActionQueue();

            IReadOnlyCollection<AiDiscussion> aiDiscussions = null;

            queue.Enqueue(() =>
            {
                OnResign(true);
                ChangeEditorState(false);

                AskAiButton.ShowActivity();
                ModelLinker.AiDiscussions?.FirstOrDefault()?.InvalidatedTargetsWhileAskingAi?.Clear();
            });

            queue.EnqueueAsync(async () => { aiDiscussions = await AskAiToFillTextAsync().ConfigureAwait(false); });

            queue.Enqueue(() =>
            {
                // If the form is closing or the target is invalid, the step stops here and leaves
                // the spinner, the disabled editor and WaitingForAiResponse as they are.
                if (ClosingFormCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (!ModelLinker.IsTargetValid)
                {
                    return; // if the target became invalid while asking ai we just close everything
                }

                AskAiButton.HideActivity();

                // A null or empty result gets a generic message. If any discussion has an error or
                // a flagged prompt, the first discussion's Response text is shown as the message.
                if (aiDiscussions == null || aiDiscussions.Count == 0)
                {
                    HandleAiResponseError(Resources.UnexpectedErrorTryAgain);
                }
                else if (aiDiscussions.Any(d => d.HasError || d.IsPromptFlagged))
                {
                    HandleAiResponseError(aiDiscussions.First().Response);
                }
                else
                {
                    // Targets recorded on the old discussion during the wait are copied into the
                    // result. Value is assigned before AiDiscussions is replaced, so the
                    // ResetResponse inside the setter acts on the old discussion and the new
                    // result keeps its response.
                    var result = aiDiscussions.First();
                    var currentDiscussion = ModelLinker.AiDiscussions?.FirstOrDefault();
                    if (currentDiscussion != null && currentDiscussion.InvalidatedTargetsWhileAskingAi.Count > 0)
                    {
                        result.InvalidatedTargets.AddRange(currentDiscussion.InvalidatedTargetsWhileAskingAi);
                    }

                    Value = result.Response;
                    WaitingForAiResponse = false;
                    ModelLinker.AiDiscussions = new[] { result };
                }

                // Reached after both error and success, and re-enables the text box and both
                // buttons.
                ChangeEditorState(true);
            });

            queue.Run();
        }

        /// <summary>
        /// The flag is cleared first because UpdateAskAiButtonState would otherwise return early
        /// and leave the button unchanged.
        /// </summary>
        private void HandleAiResponseError(string errorMessage)
        {
            WaitingForAiResponse = false;
            UpdateAskAiButtonState(false);
            Alert.ShowOk(Resources.Warning, errorMessage, true);
        }

        /// <summary>
        /// Sends at most two requests, each with only the first prompt entry. Every pass checks
        /// again that prompts exist and AI is allowed, and it returns null if they don't or if the
        /// form is closing. Trace: if the first reply has any HasError discussion, retryOnAllErrors
        /// becomes false and the loop repeats, and the second reply is returned whatever it holds.
        /// A null reply, or one without HasError, is returned at once.
        /// </summary>
        private async Task<IReadOnlyCollection<AiDiscussion>> AskAiToFillTextAsync()
        {
            // A failed request is retried once, since an error response may not be reported through "HasError".

            var retryOnAllErrors = true;
            IReadOnlyCollection<AiDiscussion> aiDiscussions;

            do
            {
                if (PromptAndDisplayQuestions == null || !CanUseAi.Execute())
                {
                    return null;
                }

                aiDiscussions = await AskAi
                .Execute(null, PromptAndDisplayQuestions.Take(1).ToList(), ProcessAiPrompt, false, RowId)
                .ConfigureAwait(false);

                if (ClosingFormCancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                if (!retryOnAllErrors || aiDiscussions == null || aiDiscussions.Any(discussion => discussion.HasError) == false)
                {
                    break;
                }

                retryOnAllErrors = false;
            }
            while (true);

            return aiDiscussions;
        }

        /// <summary>
        /// Toggles the AI button, the scanner button and the text box together, so nothing can be
        /// edited and no second request can start while one runs.
        /// </summary>
        private void ChangeEditorState(bool state)
        {
            AskAiButton.ChangeButtonState(state);
            ScannerButton.ChangeButtonState(state);
            TextBox.IsEnabled = state;
        }
        #endregion

        /// <summary>
        /// Image paths for the AI button: the neutral one normally, and AskAiInvalid when the
        /// current discussion has an invalidated target.
        /// </summary>
        private static class Constants
        {
            public const string AskAiNeutral = @"Images/Stars_Blue.png";
            public const string AskAiInvalid = @"Images/Stars_Orange.png";
        }

        public TextEditor()
        {
            Container = new Grid
            {
                Height = 68,
                Margin = UIConstants.EditorThickness,
                Background = Brushes.Transparent
            };

            // Text editor, QR code, AI button and shadow share a grid with four columns
            {
                // Column 0 takes all the remaining width, and columns 1 to 3 size to the scanner
                // button, the AI button and the shadow, so a collapsed button gives its space to
                // the text.
                Container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Starts unfocusable so a click doesn't begin editing. ShowPopover turns focus on
                // and OnLostKeyboardFocus turns it off again. Height equals LineHeight on a single
                // line, so the text sits centred in the 68-high row.
                TextBox = new BasicTextBox
                {
                    Height = 68,
                    BorderThickness = new Thickness(0),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    Background = Brushes.Transparent,
                    LineHeight = 68,
                    MaxLines = 1,
                    Focusable = false,
                };

                // In read-only mode the box shows an arrow cursor instead of the text cursor.
                HandleIsReadOnly = () =>
                {
                    TextBox.Cursor = Cursors.Arrow;
                };

                // The handler is called directly and keyboard focus itself is not moved here.
                TextBox.KeyDown += (sender, args) =>
                {
                    if (args.Key != Key.Enter)
                    {
                        return;
                    }

                    // If enter is pressed, exit editing mode
                    OnLostKeyboardFocus(sender, args);
                };

                TextBox.LostKeyboardFocus += OnLostKeyboardFocus;

                TextBox.TextChanged += OnTextChanged;

                TextBox.MaxLines = 1;

                Grid.SetColumn(TextBox, 0);
                Container.Children.Add(TextBox);

                // QR code
                {
                    ScannerButton = new BasicButton
                    {
                        Icon = Fa.Solid.Qrcode,
                        BackgroundColor = Colors.Transparent,
                        ForegroundColor = UIConstants.EditorValue.TextColor,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 0, 10, 0),
                        IconSize = 20,
                        Visibility = Visibility.Collapsed,
                        DarkenBackgroundWhenPressed = false
                    };

                    // A scanned code is written into TextBox.Text, so it reaches Value through
                    // OnTextChanged just like typed text.
                    ScannerButton.Tapped += async button =>
                    {
                        var photoTaker = new PhotoTaker();
                        photoTaker.ScanCode(text =>
                        {
                            TextBox.Text = text;
                        });
                    };

                    Grid.SetColumn(ScannerButton.Element, 1);
                    Container.Children.Add(ScannerButton.Element);
                }

                // AI button
                {
                    // Its image is set in UpdateAskAiButtonState, and it stays collapsed until
                    // that method shows it.
                    AskAiButton = new BasicButton()
                    {
                        IconImage = new Image()
                        {
                            Height = 28
                        },
                        IconSize = 28,
                        BackgroundColor = Colors.Transparent,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Visibility = Visibility.Collapsed,
                        DarkenBackgroundWhenPressed = false,
                        ForegroundColor = Colors.Black
                    };

                    AskAiButton.Tapped += AskAiButtonTapped;

                    Grid.SetColumn(AskAiButton.Element, 2);
                    Container.Children.Add(AskAiButton.Element);
                }
            }

            // ReSharper disable once UseObjectOrCollectionInitializer
            var brush = new ImageBrush();

            brush.ImageSource = new BitmapImage(new Uri("Images/Gray204Shadow_RightToLeft.png".ToResourceUri()));

            brush.Opacity = 0.5;

            // It is not hit-testable, so it never takes clicks from the controls beneath it.
            // RefreshValueInUI shows it only when the text contains a line break.
            RightShadow = new Rectangle
            {
                Width = 20,
                HorizontalAlignment = HorizontalAlignment.Right,
                Fill = brush,
                IsHitTestVisible = false
            };
            RightShadow.SetRightMargin(-20);
            RightShadow.Visibility = Visibility.Collapsed;
            Grid.SetColumn(RightShadow, 3);

            Container.Children.Add(RightShadow);
            // Row focus changes update the AI button only for read-only editors. For editable
            // ones, ShowPopover, OnResign and text changes do it.
            RowFocusUpdated = isFocused =>
            {
                if (ReadOnly)
                {
                    UpdateAskAiButtonState(isFocused);
                }
            };
            EditorBaseBuilt();
        }

        public override FrameworkElement ContentView => Container;

        public bool ShowNA { get; set; }

        protected BasicTextBox TextBox { get; }

        private Grid Container { get; set; }

        protected Rectangle RightShadow { get; }

        public string DefaultValue { get; set; }

        public override bool ReadOnly
        {
            get => TextBox.IsReadOnly;
            set => TextBox.IsReadOnly = value;
        }

        public override TextAlignment TextAlignment
        {
            get => TextBox.TextAlignment;
            set => TextBox.TextAlignment = value;
        }

        /// <summary>
        /// Text box width less 40: an ActualWidth of 200 gives 160, and before layout, when
        /// ActualWidth is 0, it gives -40.
        /// </summary>
        protected float TextFieldWidth => (float)TextBox.ActualWidth - 40;

        public override string ShownValue => Value;

        private bool IsClearingFocus { get; set; }

        public override double FontSize
        {
            get => TextBox.FontSize;
            set => TextBox.FontSize = value;
        }

        private BasicButton ScannerButton { get; set; }

        /// <summary>
        /// Assigning the current state again does nothing. Only Visible counts as shown.
        /// </summary>
        private bool ScannerButtonShown
        {
            get => ScannerButton.Visibility == Visibility.Visible;
            set
            {
                if (value == ScannerButtonShown)
                {
                    return;
                }

                ScannerButton.Visibility = value
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Empty text becomes a null Value. Whitespace-only text such as "  " stays in Value, but
        /// it still drops the AI discussions and refreshes the button for the current focus.
        /// </summary>
        private void OnTextChanged(object s, TextChangedEventArgs e)
        {
            Value = string.IsNullOrEmpty(TextBox.Text) ? null : TextBox.Text;

            // Discussion is dropped when the user clears the field value
            if (string.IsNullOrWhiteSpace(Value))
            {
                ModelLinker.AiDiscussions = null;
                UpdateAskAiButtonState(TextBox.IsFocused);
            }
        }

        protected override void Tapped(MouseButtonEventArgs e)
        {
            // Tapping an empty editor fills in DefaultValue and selects it, so typing replaces it.
            if (string.IsNullOrEmpty(Value) && !string.IsNullOrEmpty(DefaultValue))
            {
                Value = DefaultValue;
                TextBox.SelectAll();
            }

            // This is necessary because it lets the mouse scroll
            // when scroll viewers are being tapped on
            TextBox.CaptureMouse();
            TextBox.ReleaseMouseCapture();
        }

        /// <summary>
        /// Focusable has to be turned on before Focus, since this box is kept non-focusable outside
        /// editing.
        /// </summary>
        public override void ShowPopover()
        {
            TextBox.Focusable = true;
            TextBox.Focus();
            UpdateScannerButtonState();
            UpdateAskAiButtonState(IsFirstResponder);
        }

        /// <summary>
        /// fieldLinkerTranslations maps a value to a per-language dictionary. With Value "Yes" and
        /// language "fr", a missing "Yes" key, or a "Yes" dictionary without "fr", adds a
        /// MissingTranslation highlight and returns true. A present "fr" entry or a null dictionary
        /// returns false. Earlier highlights are removed first, so a value that is now translated
        /// loses its mark.
        /// </summary>
        public bool ValidateIfMissingTranslations(string language = null, bool shouldValidateMissingTranslation = false, Dictionary<string, Dictionary<string, string>> fieldLinkerTranslations = null)
        {
            // remove previous validations first
            HighlightManager.Remove(HighlightType.MissingTranslation);

            // Do not validate if translations are turned off or language is default (empty)
            if (shouldValidateMissingTranslation && ReadOnly &&
                !Lexicon.IsNullOrDefaultLanguage(language) &&
                fieldLinkerTranslations != null &&
                Value != null)
            {
                if (!fieldLinkerTranslations.TryGetValue(Value, out var dictionary))
                { // value has no other language but current (while the app might have one from another form)
                    // The first action shows LimitView in the missing-translation colour and sets
                    // ShowPopover as its action. The second action hides the indicator and clears
                    // that action.
                    HighlightManager.TryAdd(new Highlight(() =>
                    {
                        LimitView.Visibility = Visibility.Visible;
                        LimitView.ArrowButtonColor = HighlightManager.Constants.MissingTranslationColor;
                        LimitView.ReplacedAction = ShowPopover;
                    }, () =>
                    {
                        LimitView.HideInvalidityIndicator();
                        LimitView.ReplacedAction = null;
                    }, HighlightType.MissingTranslation));

                    return true;
                }
                else if (dictionary != null &&
                    !dictionary.TryGetValue(language, out _))
                { // value translation for the current language is missing
                    // Same highlight as when the value key is missing.
                    HighlightManager.TryAdd(new Highlight(() =>
                    {
                        LimitView.Visibility = Visibility.Visible;
                        LimitView.ArrowButtonColor = HighlightManager.Constants.MissingTranslationColor;
                        LimitView.ReplacedAction = ShowPopover;
                    }, () =>
                    {
                        LimitView.HideInvalidityIndicator();
                        LimitView.ReplacedAction = null;
                    }, HighlightType.MissingTranslation));

                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// If the box has no keyboard focus and Value parses as a NaN float, the NA text is shown
        /// with OnTextChanged detached so it isn't written back into Value. Otherwise the raw value
        /// is shown. Afterwards the scanner (only while focused), the shadow and the AI button are
        /// brought in line with the new text.
        /// </summary>
        public override void RefreshValueInUI(bool animated = true)
        {
            if (!TextBox.IsKeyboardFocused
                && float.TryParse(Value, out var value)
                && float.IsNaN(value))
            {
                TextBox.TextChanged -= OnTextChanged;
                TextBox.Text = Resources.NA;
                TextBox.TextChanged += OnTextChanged;
            }
            else
            {
                TextBox.Text = Value;
            }

            if (TextBox.IsFocused)
            {
                UpdateScannerButtonState();
            }

            if (TextBox.Text.Contains("\n"))
            {
                RightShadow.Visibility = Visibility.Visible;
            }
            else
            {
                RightShadow.Visibility = Visibility.Collapsed;
            }

            UpdateAskAiButtonState(IsFirstResponder);
        }

        /// <summary>
        /// Clears keyboard focus for the whole application, which raises LostKeyboardFocus on the
        /// box if it had focus. Then the scanner is hidden and the AI button takes its unfocused
        /// state.
        /// </summary>
        public override void OnResign(bool closeKeyboard)
        {
            Keyboard.ClearFocus();
            ScannerButtonShown = false;
            UpdateAskAiButtonState(false);
        }

        protected override void OnPlaceholderChanged()
        {
            TextBox.PlaceholderText = Placeholder;
        }

        protected override void OnForegroundColorChanged()
        {
            TextBox.Foreground = new SolidColorBrush(ForegroundColor);
        }

        /// <summary>
        /// IsClearingFocus makes nested calls raised during these steps return at once, so
        /// OnEditingEnded runs once per pass. Focusable is turned off at the end so the next click
        /// needs ShowPopover to edit again.
        /// </summary>
        private void OnLostKeyboardFocus(object e, RoutedEventArgs s)
        {
            if (IsClearingFocus)
            {
                return;
            }

            IsClearingFocus = true;

            ContentView.Focusable = false;

            OnEditingEnded();

            ShowNAIfValueIsNaN();

            TextBox.Focusable = false;
            IsClearingFocus = false;
        }

        /// <summary>
        /// The same NA display as in RefreshValueInUI, without the keyboard-focus check, because it
        /// runs as focus leaves.
        /// </summary>
        private void ShowNAIfValueIsNaN()
        {
            if (float.TryParse(Value, out var value) && float.IsNaN(value))
            {
                TextBox.TextChanged -= OnTextChanged;
                TextBox.Text = Resources.NA;
                TextBox.TextChanged += OnTextChanged;
            }
        }

        /// <summary>
        /// Scanning is offered only in an editable, empty box, and any text hides it.
        /// </summary>
        protected void UpdateScannerButtonState()
        {
            ScannerButtonShown = !ReadOnly && TextBox.Text.Length == 0;
        }

        /// <summary>
        /// Nothing changes while waiting for AI. The button is hidden when there are no prompts or
        /// AI isn't allowed. cellCanAskAi means there is no response yet. The button is also hidden
        /// when the editor is editable and unfocused with no response, or read-only with a RowId,
        /// unfocused and with no response. For example, an editable, unfocused editor whose
        /// discussion has a response keeps it visible. A visible button shows AskAiInvalid when the
        /// discussion has an invalidated target, and AskAiNeutral otherwise.
        /// </summary>
        protected void UpdateAskAiButtonState(bool isFocus)
        {
            if (WaitingForAiResponse)
            {
                return;
            }

            if (PromptAndDisplayQuestions == null || !CanUseAi.Execute())
            {
                AskAiButton.Visibility = Visibility.Collapsed;
                return;
            }

            var currentDiscussion = ModelLinker.AiDiscussions?.FirstOrDefault();

            var cellCanAskAi = currentDiscussion?.Response == null;

            var isCreation = !RowId.IsNullOrEmpty();
            var shouldHideCreationDoneButton = !isFocus && cellCanAskAi && !ReadOnly;
            var shouldHideModificationButton = ReadOnly && isCreation && cellCanAskAi && !isFocus;

            if (shouldHideCreationDoneButton || shouldHideModificationButton)
            {
                AskAiButton.Visibility = Visibility.Collapsed;
                return;
            }

            AskAiButton.Visibility = Visibility.Visible;

            AskAiButton.IconImage.Source = currentDiscussion?.HasInvalidatedTarget == true
                ? new BitmapImage(new Uri(Constants.AskAiInvalid.ToResourceUri()))
                : new BitmapImage(new Uri(Constants.AskAiNeutral.ToResourceUri()));
        }
    }
}
