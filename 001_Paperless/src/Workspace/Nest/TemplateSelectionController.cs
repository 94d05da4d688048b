/*
 * Hosts a template list whose cells reveal a confirm button on tap, and reports the confirmed
 * template id through TemplateSelected together with a callback that ends that button's busy
 * indicator. The controller's confirm text, colour and icon are copied into static CellWithSubmit
 * properties in OnEnter, and each cell reads them when it is constructed. A static
 * OpenedCellWithSubmit tracks the cell whose confirm button may be shown; pressing another cell
 * closes it, and OnLeave closes it when the view is left.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Peak.Tools;
using Obberio.Models;
using UIUtilities;
using UIUtilities.Workspace;

namespace Obberio.Workspace.Nest
{
    public class TemplateSelectionController : Grid
    {
        #region Constructors
        /// <summary>
        /// The default setup confirms with the Edit text on a green button with a thumbs-up icon.
        /// </summary>
        public TemplateSelectionController() : this(Properties.Resources.Edit, BasicButton.Constants.GreenButtonColor, Fa.Solid.Thumbsup)
        {
        }

        public TemplateSelectionController(string confirmButtonText, Color confirmButtonColor, FontAwesomeIcon confirmButtonIcon = null)
        {
            ConfirmButtonText = confirmButtonText;
            ConfirmButtonIcon = confirmButtonIcon;
            ConfirmButtonColor = confirmButtonColor;
            ListController = new NestNewFormController();
            
            ListController.ConfigureListController();
            ListController.ElementSelected += HandleTemplateSelected;

            ListController.Height = 500;

            Children.Add(ListController);
        }
        #endregion

        #region Event
        /// <summary>
        /// Subscribers receive the template id and an action to call when they are done; until it
        /// is called, the opened cell's confirm button keeps showing activity.
        /// </summary>
        public event Action<string, Action> TemplateSelected;
        #endregion

        #region Properties
        public string ConfirmButtonText { get; set; }
        public FontAwesomeIcon ConfirmButtonIcon { get; set; }
        public Color ConfirmButtonColor { get; set; }
        private TemplateModel Template { get; set; }
        private NestNewFormController ListController { get; set; }
        #endregion

        #region Methods
        public void UpdateTemplates()
        {
            ListController.UpdateTemplates();
        }

        /// <summary>
        /// Turns the spinner on before raising the event, and hands the subscriber a closure that
        /// turns it off again for whichever cell is opened when the closure runs.
        /// </summary>
        private void HandleTemplateSelected(string templateId)
        {
            ListController.SetOpenedCellActivityOverlayVisibility(true);

            var setTemplateComplete = () =>
            {
                ListController.SetOpenedCellActivityOverlayVisibility(false);
            };

            this.TemplateSelected.Execute(templateId, setTemplateComplete);
        }

        public void InitTemplate(TemplateModel template)
        {
            Template = template;
            ListController.Initialize();
        }

        /// <summary>
        /// These statics are shared by all instances and read only in the cell constructor, so they
        /// must be set before cells are created; cells built earlier keep their old button, and the
        /// last OnEnter of any instance wins.
        /// </summary>
        public void OnEnter()
        {
            NestNewFormController.CellWithSubmit.ConfirmButtonText = ConfirmButtonText;
            NestNewFormController.CellWithSubmit.ConfirmButtonIcon = ConfirmButtonIcon;
            NestNewFormController.CellWithSubmit.ConfirmButtonColor = ConfirmButtonColor;

            ListController.OnEnter();
        }

        public void OnLeave()
        {
            ListController.OnLeave();
        }
        #endregion

        #region Subclasses

        private class NestNewFormController : NewFormController
        {
            public NestNewFormController() : base(string.Empty, null, false) { }

            protected override ListController<EscapedElement> CreateListController()
            {
                return new ListController<CellWithSubmit, EscapedElement>(
                    Constants.ModalWidth,
                    Constants.CellHeight
                );
            }

            /// <summary>
            /// Slides the open confirm button away so it is not left showing when the view is left.
            /// </summary>
            public void OnLeave()
            {
                if (CellWithSubmit.OpenedCellWithSubmit != null)
                {
                    CellWithSubmit.OpenedCellWithSubmit.CloseConfirm();
                }
            }

            public void SetOpenedCellActivityOverlayVisibility(bool show)
            {
                if (CellWithSubmit.OpenedCellWithSubmit != null)
                {
                    CellWithSubmit.OpenedCellWithSubmit.SetActivityVisibility(show);
                }
            }

            protected override bool UpdateLastSelectedTemplate()
            {
                return true;
            }

            public class CellWithSubmit : CellWithTag
            {
                #region Constructors
                public CellWithSubmit()
                {
                    // The container is added over the cell's grid, aligned to the right, so when
                    // shown it covers the right edge of the row.
                    ButtonContainer = new Grid();

                    ButtonContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                    ButtonContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    ButtonContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                    ButtonContainer.Background = Brushes.White;
                    // Hidden, unlike Collapsed, keeps the container in layout, so its ActualWidth
                    // is already measured when the slide-in animation reads it.
                    ButtonContainer.Visibility = System.Windows.Visibility.Hidden;
                    ButtonContainer.HorizontalAlignment = HorizontalAlignment.Right;

                    this.AddChild(ButtonContainer, 0, 0, int.MaxValue, 2);


                    // The button takes the static text, colour and icon as they are at this
                    // moment.
                    ConfirmButton = new BasicButton(ConfirmButtonText);
                    ConfirmButton.BackgroundColor = ConfirmButtonColor;
                    ConfirmButton.Margin = new Thickness(0, 10, 0, 10);
                    ConfirmButton.Padding = new Thickness(10);
                    ConfirmButton.VerticalAlignment = VerticalAlignment.Center;
                    ConfirmButton.Icon = ConfirmButtonIcon;
                    ConfirmButton.FontSize = 14;

                    ButtonContainer.AddChild(ConfirmButton.Element, 0, 1);

                    SwitchingToDarkerColor += CellWithSubmitSwitchingToDarkerColor;
                }
                #endregion

                #region Properties
                public static string ConfirmButtonText { get; set; }
                public static FontAwesomeIcon ConfirmButtonIcon { get; set; }
                public static Color ConfirmButtonColor { get; set; }
                private Grid ButtonContainer { get; }
                private BasicButton ConfirmButton { get; }
                /// <summary>
                /// Set only on a press outside the confirm button, so at most one cell, shared
                /// across all instances, counts as opened at a time.
                /// </summary>
                public static CellWithSubmit OpenedCellWithSubmit { get; private set; }
                #endregion

                public void SetActivityVisibility(bool show)
                {
                    if (show)
                    {
                        ConfirmButton.ShowActivity();

                        return;
                    }

                    ConfirmButton.HideActivity();
                }

                /// <summary>
                /// A press on the confirm button only records this cell as the dragged cell and
                /// skips both the base handling and the opened-cell switch. A press anywhere else
                /// closes the previously opened cell's button and makes this cell the opened one.
                /// </summary>
                protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
                {
                    if (ConfirmButton.Element.Contains(e))
                    {
                        CurrentDraggedCell = this;

                        return;
                    }

                    if (this != OpenedCellWithSubmit)
                    {
                        OpenedCellWithSubmit?.CloseConfirm();
                        OpenedCellWithSubmit = this;
                    }

                    base.OnPreviewMouseLeftButtonDown(e);
                }

                /// <summary>
                /// Releases on any cell other than the opened one are ignored. On the confirm
                /// button the release goes to the base handler; elsewhere it slides the button in
                /// if it is hidden.
                /// </summary>
                protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
                {
                    if (this != OpenedCellWithSubmit)
                    {
                        return;
                    }

                    if (ConfirmButton.Element.Contains(e))
                    {
                        base.OnPreviewMouseLeftButtonUp(e);

                        return;
                    }

                    if (ButtonContainer.Visibility == System.Windows.Visibility.Hidden)
                    {
                        ButtonContainer.Visibility = System.Windows.Visibility.Visible;
                        // Example: with a container 120 wide, it starts shifted 120 to the right,
                        // outside the cell, then slides to 0 in 0.3 s while the shadow moves left
                        // by 119.
                        ButtonContainer.RenderTransform = new TranslateTransform(ButtonContainer.ActualWidth, 0);

                        WpfAnimation.TranslateToX(
                            seconds: 0.3,
                            element: ShadowContainer,
                            x: -(ButtonContainer.ActualWidth - 1)
                        );
                        WpfAnimation.TranslateToX(
                            seconds: 0.3,
                            element: ButtonContainer,
                            x: 0,
                            callback: null
                        );
                    }

                    ResetOriginalBackgroundColor();
                }

                /// <summary>
                /// Reverses the slide-in and hides the container only in the animation callback, so
                /// it stays visible while sliding out; if it is already hidden this does nothing.
                /// </summary>
                public void CloseConfirm()
                {
                    if (ButtonContainer.Visibility == System.Windows.Visibility.Hidden)
                    {
                        return;
                    }

                    var completion = () =>
                    {
                        ButtonContainer.Visibility = System.Windows.Visibility.Hidden;
                    };

                    WpfAnimation.TranslateToX(
                        seconds: 0.3,
                        element: ShadowContainer,
                        x: 0
                    );
                    WpfAnimation.TranslateToX(
                        seconds: 0.3,
                        element: ButtonContainer,
                        x: ButtonContainer.ActualWidth,
                        callback: completion
                    );
                }

                /// <summary>
                /// While the confirm button is shown, the shadow gets the white fill whenever the
                /// base cell switches to its darker colour.
                /// </summary>
                private void CellWithSubmitSwitchingToDarkerColor()
                {
                    if (ButtonContainer.Visibility == System.Windows.Visibility.Visible)
                    {
                        ShadowContainer.Fill = WhiteShadow;
                    }
                }
            }
        }
        #endregion
    }
}
