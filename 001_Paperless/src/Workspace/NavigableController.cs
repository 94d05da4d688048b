/*
 * Runs a two-step document picker in a WPF grid: row 0 is a black top bar with a back button, a
 * centred title and, outside instance mode, an import button, and row 1 holds the template list
 * and, in instance mode, a list of existing forms. Picking a template either asks for confirmation
 * and raises FormSelectedAndFinished with a newly created form, or, in instance mode, first shows
 * that template's existing forms. Switching between the two lists runs as queued steps whose queue
 * is kept in CurrentActionQueue under a lock, so OnLeave can cancel a switch in progress and clean
 * up once it ends. The constructor builds the whole layout, and OnEnter resets the selection state
 * before each use.
 */
namespace Obberio.Workspace
{
    using Obberio.Models;
    using Obberio.Properties;
    using Peak.Tools;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using UIUtilities;

    public class NavigableController : Grid
    {
        #region Private methods

        /// <summary>
        /// Single-cell grid: the back button, title and import button overlap in the same cell and
        /// are told apart only by left, centre and right alignment.
        /// </summary>
        private Grid TopBar { get; set; }

        private TextBlock TitleLabel { get; set; }

        /// <summary>
        /// Reads WithInstance, FormInstanceToIgnore and SuggestedTags, so the constructor sets
        /// those first; calling this again would add the rows and children a second time.
        /// </summary>
        public void InitNavigableController()
        {
            // Row 0 is a fixed 45-pixel bar; row 1 sizes to its content, which the child lists set
            // to ModalHeight.
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45, GridUnitType.Pixel) });
            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            this.Width = Constants.ModalWidth;

            this.TopBar = new Grid();
            this.TopBar.Background = Brushes.Black;
            this.AddChild(TopBar, 0, 0);

            this.BackButton = new BasicButton();
            this.BackButton.Icon = Fa.Solid.Arrowleft;
            this.BackButton.IconSize = 20;
            this.BackButton.Caption = Obberio.Properties.Resources.Back;
            this.BackButton.FontSize = 14;
            this.BackButton.Margin = new Thickness(5);
            this.BackButton.Padding = new Thickness(10, 0, 10, 0);
            this.BackButton.Tapped += this.HandleBackButtonTouch;
            // Starts hidden; only the last step of a forward switch makes it visible.
            this.BackButton.Visibility = Visibility.Hidden;
            this.BackButton.HorizontalAlignment = HorizontalAlignment.Left;
            this.TopBar.Children.Add(this.BackButton.Element);

            this.TitleLabel = new TextBlock();
            this.TitleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            this.TitleLabel.VerticalAlignment = VerticalAlignment.Center;
            this.TitleLabel.Foreground = Brushes.White;
            this.TitleLabel.Text = this.WithInstance ? Obberio.Properties.Resources.LinkADocument : Obberio.Properties.Resources.NewDocument;
            this.TitleLabel.FontSize = 18;
            this.TitleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            this.TopBar.Children.Add(this.TitleLabel);

            // The import button exists only outside instance mode, so NestImportButton stays null
            // in instance mode, which SafeSetNestImportButtonVisibility allows for.
            if (!this.WithInstance)
            {
                this.NestImportButton = new BasicButton();
                this.NestImportButton.Margin = new Thickness(Constants.ButtonMargins);
                this.NestImportButton.Element.Width = Constants.NestImportButtonWidth;
                this.NestImportButton.Icon = Fa.Solid.Cloudarrowdown;
                this.NestImportButton.Tapped += _ => this.NestImportTapped.Execute();
                this.NestImportButton.IconSize = 25;
                this.NestImportButton.HorizontalAlignment = HorizontalAlignment.Right;
                // Hidden until OnEnter checks the cloud folder path and the user's permission.
                this.SafeSetNestImportButtonVisibility(false);
                this.TopBar.Children.Add(this.NestImportButton.Element);
            }

            // The template list and the lazily created instance list both sit in row 1, and
            // visibility alone decides which one shows.
            this.NewFormController = new NewFormController(this.FormInstanceToIgnore, this.SuggestedTags, this.WithInstance);
            this.NewFormController.ConfigureListController();
            this.NewFormController.ElementSelected += this.HandleTemplateSelected;
            this.NewFormController.Height = Constants.ModalHeight;
            this.AddChild(this.NewFormController, 1, 0);
        }

        /// <summary>
        /// Hides the instance list and both bar buttons, but leaves the template list's visibility
        /// untouched.
        /// </summary>
        private void OnLeaveAction()
        {
            if (this.NewFormController is null)
                return;
            if (this.FormInstance != null)
                this.FormInstance.Visibility = Visibility.Hidden;
            this.BackButton.Visibility = Visibility.Hidden;
            this.SafeSetNestImportButtonVisibility(false);
        }

        /// <summary>
        /// AlreadySelected is cleared in every case, but the view only switches back in instance
        /// mode while the instance list is showing; changeSize is false, so the back button stays
        /// hidden after the return.
        /// </summary>
        private void HandleBackButtonTouch(BasicButton button)
        {
            this.AlreadySelected = false;
            if (this.WithInstance && this.FormInstance.Visibility == Visibility.Visible)
            {
                this.NewFormController.OnEnter();
                this.AnimateBackTransition(this.FormInstance, this.NewFormController, false, Obberio.Properties.Resources.LinkADocument, false);
            }
        }

        /// <summary>
        /// AlreadySelected blocks repeated selections until a declined confirmation, the back
        /// button or OnEnter clears it.
        /// </summary>
        private void HandleTemplateSelected(string templateId)
        {
            if (this.AlreadySelected)
                return;

            this.AlreadySelected = true;
            var template = ParkFramework.Park.Get<TemplateModel>(templateId);

            if (this.WithInstance)
            {
                // The instance list is built on the first template choice, and its handlers are
                // attached only once because later choices reuse it.
                if (this.FormInstance is null)
                {
                    this.FormInstance = new FormInstanceController();
                    this.FormInstance.ConfigureListController();
                    FormInstance.Visibility = Visibility.Hidden;
                    FormInstance.CreateNewInstance += this.CreateFormConfirmation;
                    this.FormInstance.Height = Constants.ModalHeight;
                    // Choosing an existing form raises FormSelectedAndFinished straight away, with
                    // no confirmation dialog.
                    this.FormInstance.ElementSelected += (string id) => this.FormSelectedAndFinished.Execute(ParkFramework.Park.Get<FormModel>(id));
                    this.AddChild(this.FormInstance, 1, 0);
                }

                // Refills the instance list for the chosen template, passing the form id that is
                // to be ignored.
                this.FormInstance.UpdateForms(template, this.FormInstanceToIgnore);

                // If there are no form instances for this template, go directly to the form
                if (!this.FormInstance.CanBeSkipped)
                {
                    this.FormInstance.Visibility = Visibility.Visible;
                    this.FormInstance.OnEnter();
                    // The new title is the template name as translated by the workspace manager.
                    this.AnimateForwardTransition(this.NewFormController, this.FormInstance, false, false, ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(template.Name, template.FormNameTranslations));
                }
                else
                {
                    this.CreateFormConfirmation(template);
                }
            }
            else
                this.CreateFormConfirmation(template);
        }

        /// <summary>
        /// Any answer other than Yes clears AlreadySelected so another template can be picked; on
        /// Yes it stays set until OnEnter or the back button clears it.
        /// </summary>
        private void CreateFormConfirmation(TemplateModel template)
        {
            if (MessageBox.Show(string.Format(Obberio.Properties.Resources.CreateFormFromTemplate, ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(template.Name, template.FormNameTranslations)), Obberio.Properties.Resources.NewDocument, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                this.AlreadySelected = false;
                return;
            }

            var user = ApplicationProvider.Instance.CurrentWorkspaceManager.User;

            // Create an form from the selected template
            var form = template.CreateFormWithActionDetail(user, Licensing.DeviceId, DeviceHardware.DeviceName, !this.WithInstance);

            this.FormSelectedAndFinished.Execute(form);
        }
        #endregion

        /// <summary>
        /// Used when nothing is to be ignored: the ignored form id is empty and there are no
        /// suggested tags.
        /// </summary>
        public NavigableController(bool withInstance) : this(string.Empty, null, withInstance) {}

        public NavigableController(string formModelInstanceToIgnore, IEnumerable<string> suggestedTags, bool withInstance)
        {
            this.WithInstance = withInstance;
            this.FormInstanceToIgnore = formModelInstanceToIgnore;
            // The lock object must exist before InitNavigableController and any queued switch use
            // it.
            this.CurrentActionQueueLock = new();
            this.SuggestedTags = suggestedTags;
            this.InitNavigableController();
        }

        public event Action<FormModel> FormSelectedAndFinished;
        public event Action NestImportTapped;

        #region Properties

        BasicButton CreateButton { get; set; }

        BasicButton BackButton { get; set; }

        BasicButton NestImportButton { get; set; }

        NewFormController NewFormController { get; set; }

        /// <summary>
        /// Reports 0 if the template list has not been created.
        /// </summary>
        public int TemplateCount => this.NewFormController?.TemplateCount ?? 0;

        public IEnumerable<string> SuggestedTags { get; private set; }
        #endregion

        #region Methods

        public void UpdateTemplates() => this.NewFormController.UpdateTemplates();

        public void FocusSearchField() => this.NewFormController.FocusSearchField();

        /// <summary>
        /// Outside instance mode, the import button shows only when a cloud storage folder path is
        /// set, and SafeSetNestImportButtonVisibility also requires the import permission.
        /// </summary>
        public void OnEnter()
        {
            this.AlreadySelected = false;
            if (!this.WithInstance)
                this.SafeSetNestImportButtonVisibility(Nest.NestController.HasCloudFileStorageFolderPath());
            this.NewFormController.Initialize();
            this.NewFormController.OnEnter();
        }

        public void AddOrUpdateTemplate(string templateId) => this.NewFormController.AddOrUpdateTemplate(templateId);

        public void RemoveTemplate(string templateId) => this.NewFormController.RemoveTemplate(templateId);

        /// <summary>
        /// The lock makes checking CurrentActionQueue and subscribing to it atomic with respect to
        /// the queue's last step, which sets it to null. A running switch is cancelled and the
        /// cleanup waits for its Ended event, so the cleanup does not interleave with the switch's
        /// pending steps.
        /// </summary>
        public void OnLeave()
        {
            lock (this.CurrentActionQueueLock)
            {
                if (this.CurrentActionQueue is null)
                    this.OnLeaveAction();
                else
                {
                    // Subscribed before Cancel so that an Ended raised during cancellation still
                    // triggers the cleanup.
                    this.CurrentActionQueue.Ended += _ => this.OnLeaveAction();
                    this.CurrentActionQueue.Cancel();
                }
            }
        }

        FormInstanceController FormInstance { get; set; }

        private bool WithInstance { get; set; }

        private string FormInstanceToIgnore { get; set; }

        private ActionQueue CurrentActionQueue { get; set; }
        private object CurrentActionQueueLock { get; set; }

        private bool AlreadySelected { get; set; }

        #endregion

        #region Animations

        /// <summary>
        /// Hides the back button and the current list, then shows the target list with the new
        /// title. The back button reappears only in instance mode with changeSize true and
        /// instanceStepSkipped false; the only caller passes changeSize false, so it stays hidden.
        /// </summary>
        private void AnimateBackTransition(FrameworkElement from, FrameworkElement to, bool changeSize, string titleLabel, bool instanceStepSkipped)
        {
            // The queue is published under the lock before any step runs, so OnLeave can see and
            // cancel it.
            var queue = new ActionQueue();
            lock (this.CurrentActionQueueLock)
            {
                this.CurrentActionQueue = queue;
            }

            queue.Enqueue(() => this.BackButton.Visibility = Visibility.Hidden);
            queue.Enqueue(() => from.Visibility = Visibility.Hidden);
            queue.Enqueue(() =>
            {
                if (this.WithInstance && changeSize && !instanceStepSkipped)
                    this.BackButton.Visibility = Visibility.Visible;
                // Recomputes the import button from the cloud path; in instance mode the button is
                // null, so this does nothing.
                this.SafeSetNestImportButtonVisibility(Nest.NestController.HasCloudFileStorageFolderPath());
                this.TitleLabel.Text = titleLabel;
                to.Visibility = Visibility.Visible;
            });
            // Clearing the queue as the last step lets a later OnLeave run its cleanup at once
            // instead of waiting on a finished queue.
            queue.Enqueue(() =>
            {
                lock (this.CurrentActionQueueLock)
                {
                    this.CurrentActionQueue = null;
                }
            });
            queue.Run();
        }

        /// <summary>
        /// Steps run in order: hide the current list and the import button, show the target list,
        /// then show the back button and set the title.
        /// </summary>
        private void AnimateForwardTransition(FrameworkElement from, FrameworkElement to, bool changeSize, bool withCreateButton, string titleLabel)
        {
            var queue = new ActionQueue();
            lock (this.CurrentActionQueueLock)
            {
                this.CurrentActionQueue = queue;
            }
            queue.Enqueue(() =>
            {
                from.Visibility = Visibility.Hidden;
                // The only caller passes withCreateButton false, so this branch is skipped there.
                if (this.WithInstance && withCreateButton)
                    this.BackButton.Visibility = Visibility.Hidden;
                this.SafeSetNestImportButtonVisibility(false);
            });
            queue.Enqueue(() => to.Visibility = Visibility.Visible);
            queue.Enqueue(() =>
            {
                this.BackButton.Visibility = Visibility.Visible;
                this.TitleLabel.Text = titleLabel;
            });
            queue.Enqueue(() =>
            {
                lock (this.CurrentActionQueueLock)
                {
                    this.CurrentActionQueue = null;
                }
            });
            queue.Run();
        }

        /// <summary>
        /// Shows the button only when show is true and the current user has the import permission;
        /// in every other case it is hidden.
        /// </summary>
        private void SafeSetNestImportButtonVisibility(bool show)
        {
            if (this.NestImportButton != null)
                this.NestImportButton.Visibility = show && ApplicationProvider.Instance.CurrentWorkspaceManager.User.Permissions[UserPermissions.CanImportDocuments] ? Visibility.Visible : Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// Pixel sizes: the modal is 500 wide, each list is 455 high, and the import button is 75
        /// wide with 4-pixel margins.
        /// </summary>
        public static class Constants
        {
            public const int ModalHeight = 455;
            public const int ModalWidth = 500;
            public const int ButtonMargins = 4;
            public const int NestImportButtonWidth = 75;
        }
    }
}
