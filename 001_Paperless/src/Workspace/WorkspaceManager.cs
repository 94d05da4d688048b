/*
 * Manages the signed-in user's document workspace. It builds a main section with a link slider, a
 * username label and a validate button, tracks whether a form or a nest item is open, and owns
 * three notification managers that can open documents pushed from elsewhere. The constructor
 * stores the user and company before building the UI. CreateReplication must run before
 * StartReplication, Logout, Dispose or any notification handler, because those use the managers it
 * creates. Remote display requests go through HandleNotificationManagerShowFormModel. It either
 * pulls the document into the local database and opens it editable, or reads it straight from the
 * remote company database and opens it read-only.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

using ParkFramework;
using ParkFramework.Exceptions;
using ParkFramework.Models;

using Obberio.Models;
using Obberio.Models.Link;
using Obberio.Notification;
using Obberio.Properties;
using Obberio.Rendering;
using Obberio.Synchronization;
using Obberio.Workspace.Nest;
using Obberio.Workspace.Remote;

using Peak.Tools;

using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Containers;
using UIUtilities.Workspace.MenuComponents;
using UIUtilities.Workspace;

using Action = System.Action;
using ModalManagement = UIUtilities.ModalManagement;
using BasicButton = UIUtilities.BasicButton;
using Constants = UIUtilities.BasicButton.Constants;

#endregion

namespace Obberio.Workspace;

public abstract partial class WorkspaceManager : IWorkspaceManager, IDisposable
{
    #region Constructors

    /// <summary>
    /// User and CompanyId are assigned before InitWorkspaceManager because it reads both for the
    /// label caption and the add-card permission check. The notification managers are not created
    /// here and stay null until CreateReplication runs.
    /// </summary>
    protected WorkspaceManager(User user, string companyId)
    {
        User = user;
        CompanyId = companyId;
        IsLoggedIn = true;

        Workspace = new WorkspaceController<FormController, WorkspaceModel>();

        InitWorkspaceManager();
    }

    #endregion

    #region Constants

    /// <summary>
    /// Menu items are looked up by these names, for example SetMenuItemVisibility with
    /// LinkButtonName.
    /// </summary>
    public static class BaseConstants
    {
        #region Constants

        public const string MainSectionId = "MainSectionId";
        public const string LogoutButtonName = "LogoutButtonName";
        public const string LinkButtonName = "LinkButtonName";
        public const string UsernameButtonName = "UserNameButtonName";
        public const string SyncLabelName = "SyncLabelName";
        public const float UserNameButtonMaximumWidth = 300;
        /// <summary>
        /// Used as the opacity of the username label.
        /// </summary>
        public const float TopLabelButtonAlpha = 0.8f;

        public const string ReminderKeyName = "Reminder";

        #endregion
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised through Logout when the button from CreateLogoutButton is tapped.
    /// </summary>
    public event Action LogoutTapped;

    /// <summary>
    /// Raised through Logout on the UI thread by OnForceLogoutWrongCredentials.
    /// </summary>
    public event Action ForceLogoutWrongCredentials;

    /// <summary>
    /// Raised through Logout on the UI thread by OnForceLogoutLostSite.
    /// </summary>
    public event Action ForceLogoutLostSite;

    /// <summary>
    /// Invoked first thing in Dispose and then cleared. BindNestController subscribes here so nest
    /// controllers are disposed along with the manager.
    /// </summary>
    public event Action Disposing;

    #endregion

    #region Properties

    public WorkspaceController<FormController, WorkspaceModel> Workspace { get; private set; }
    protected SignatureNotificationManager SignatureNotificationManager { get; private set; }
    protected SyncStatusNotificationManager SyncStatusNotificationManager { get; private set; }
    protected MenuItemSlider LinkFormSliderButton { get; set; }
    private MenuItemButton ValidateButton { get; set; }
    private bool IsValidating { get; set; }
    protected MenuItemLabel UsernameLabel { get; private set; }
    protected DisplayNotificationManager DisplayNotificationManager { get; private set; }
    public User User { get; protected set; }
    public string CompanyId { get; private set; }
    public Configurations Configurations { get; set; }
    public bool HasAccessToArchives { get; set; }
    public ImportationConfiguration ImportationConfiguration { get; set; }
    /// <summary>
    /// Null when nothing is open or when the opened item is a nest controller.
    /// </summary>
    public FormModel CurrentFormModel => OpenedFormController?.FormModel;
    /// <summary>
    /// OpenedItem sets at most one of this and OpenedNestController, and ClosedItem clears both.
    /// </summary>
    protected FormController OpenedFormController { get; private set; }
    private NestController OpenedNestController { get; set; }
    public bool WorkspaceBlocked { get; protected set; }
    public bool IsLoggedIn { get; private set; }
    /// <summary>
    /// Credentials for reading other company databases, built lazily in RemoteOpenReadOnly from the
    /// current login and User.DatabaseId. ChangeUserTo resets them so the next user's credentials
    /// get built.
    /// </summary>
    private RefreshableCredentials RegroupmentRefreshableCredentials { get; set; }

    /// <summary>
    /// Requires Configurations to be set, since its TimeZoneId is read on every access.
    /// </summary>
    public bool DeviceIsAtCompanyTimeZone =>
        Peak.Tools.PeakTimeZoneInfo.AreTimeZonesSimilar(TimeZoneInfo.Local.Id, Configurations.TimeZoneId);

    #endregion

    #region Abstract members

    /// <summary>
    /// When true, a remote display for the same company as the current credentials opens editable,
    /// and read-only opens show an explanatory alert.
    /// </summary>
    protected abstract bool CanEditRemoteOpen { get; }
    public abstract void LoadWorkspaceContent(Action<float> reportProgress);
    public abstract DocumentCounts GetUIDocumentCounts();
    public abstract void Refresh(Func<bool> cancellationPendingCheck);
    public abstract void ScrollToBeginning();
    public abstract void OpenDocument(string formModelId);
    public abstract void OpenDocument(FormModel formModel);
    public abstract void MonitorSync(SyncManager syncManager);
    protected abstract IEnumerable<FormModelLite> SeekActiveFormModels();
    protected abstract void OpenFormModel(FormModel formModel, bool canDiscard, bool animated, Action<FormController> callback);
    protected abstract void RemoteSendSyncStatus(bool isTransparent, Action callback);

    #endregion

    #region UI Configuration

    private void InitWorkspaceManager()
    {
        // Replication starts from NavigateToCompleted, so it begins once workspace navigation
        // completes.
        Workspace.NavigatedTo += NavigateToCompleted;

        // Create the main section where to put all the documents, and to put the buttons on the header
        Section<FormController, WorkspaceModel> mainSection = Workspace.AddSection(BaseConstants.MainSectionId);

        mainSection.OpenedItem += OpenedItem;
        mainSection.ClosedItem += ClosedItem;

        // Link form card Button
        LinkFormSliderButton = new MenuItemSlider(contentHeight: 150)
        {
            Name = BaseConstants.LinkButtonName
        };
        LinkFormSliderButton.SetIcon(Fa.Solid.Link, iconSize: 20);

        LinkFormSliderButton.TouchedOutside += () => LinkFormSliderButton.Close();
        // The open form's links view takes priority; the nest's linked-forms view is told only
        // when the form has no links view or no form is open.
        LinkFormSliderButton.Closed += () =>
        {
            if (OpenedFormController?.LinksView != null)
            {
                OpenedFormController.LinksView.OnMenuClosed();
            }
            else
            {
                OpenedNestController?.LinkedFormsView?.OnMenuClosed();
            }
        };

        mainSection.FormMenuItemContainer.AddSlider(LinkFormSliderButton, MenuItemContainer.Position.Right);

        UsernameLabel = new MenuItemLabel()
        {
            Opacity = BaseConstants.TopLabelButtonAlpha,
            Name = BaseConstants.UsernameButtonName
        };

        // Needs User and CompanyId already set, see SetUsernameLabelCaption.
        SetUsernameLabelCaption();

        ValidateButton = new MenuItemButton();
        ValidateButton.BasicButton.Icon = Fa.Solid.Squarecheck;
        ValidateButton.BasicButton.BackgroundColor = Constants.DefaultBackgroundColor;
        ValidateButton.BasicButton.Tapped += _ => HandleValidateButtonTapped();
        // Fixed button width, independent of icon size.
        ValidateButton.BasicButton.Element.Width = 28.5;
        mainSection.FormMenuItemContainer.AddButton(ValidateButton, MenuItemContainer.Position.Right);

        // The initial state is applied without animation.
        UpdateUserCanCreateDocuments(animated: false);
    }

    #endregion

    /// <summary>
    /// A tap shows a spinner and posts Logout with LogoutTapped to the UI thread. The completion
    /// action hides the spinner and then runs the optional callback.
    /// </summary>
    protected MenuItemButton CreateLogoutButton(Action callback = null)
    {
        MenuItemButton logoutButton = new()
        {
            Name = BaseConstants.LogoutButtonName
        };

        logoutButton.BasicButton.Icon = Fa.Solid.Rightfrombracket;
        logoutButton.BasicButton.BackgroundColor = Constants.RedBackgroundColor;
        logoutButton.BasicButton.Tapped += _ =>
        {
            logoutButton.BasicButton.ShowActivity();

            UIThreadHandler.PostAsync(async () =>
            {
                Logout(LogoutTapped);
            },
                                      () =>
                                      {
                                          logoutButton.BasicButton.HideActivity();
                                          callback.Execute();
                                      });
        };

        return logoutButton;
    }

    /// <summary>
    /// Stops the display and sync-status notification managers, then raises the given event if one
    /// was passed. ExternalForceLogout passes null and only stops them. IsLoggedIn is cleared
    /// separately by AfterLogoutCleanup.
    /// </summary>
    protected virtual void Logout(Action eventToRaise)
    {
        DisplayNotificationManager.StopAsync();
        SyncStatusNotificationManager.StopAsync();

        if (eventToRaise != null)
        {
            eventToRaise();
        }
    }

    /// <summary>
    /// An opened item that is not a FormController is cast to NestController, so any other item
    /// type throws InvalidCastException here.
    /// </summary>
    protected virtual void OpenedItem()
    {
        OpenedFormController = this.Workspace.CurrentSection.CurrentOpenedItem as FormController;

        if (OpenedFormController == null)
        {
            OpenedNestController = (NestController)this.Workspace.CurrentSection.CurrentOpenedItem;
        }
    }

    /// <summary>
    /// Clears the title and lock icon that the Opening handler from BindFormControllerEvent set.
    /// </summary>
    protected virtual void ClosedItem()
    {
        OpenedFormController = null;
        OpenedNestController = null;

        this.Workspace.CurrentSection.ItemMenuTitle = string.Empty;
        this.Workspace.CurrentSection.ItemMenuTitleIcon = null;
    }

    /// <summary>
    /// Wires a form controller into the section chrome. On Opening it sets the translated title,
    /// shows a lock icon when read-only and sets link button visibility. The slider content and the
    /// keyboard stop are posted to the UI thread. Display notifications are suspended from Closing
    /// until Closed, and keyboard input is restored on Closed.
    /// </summary>
    protected virtual void BindFormControllerEvent(FormController formController)
    {
        formController.Opening += () =>
        {
            this.Workspace.CurrentSection.ItemMenuTitle = GetTranslatedName(formController.Name, formController.NameTranslations);
            this.Workspace.CurrentSection.ItemMenuTitleIcon =
                formController.ReadOnly
                    ? Fa.Solid.Lock
                    : null;

            this.Workspace.CurrentSection.FormMenuItemContainer.SetMenuItemVisibility(BaseConstants.LinkButtonName, formController.ShouldShowLinkButton);

            UIThreadHandler.Post(() =>
            {
                this.Workspace.CurrentSection.StopListeningToKeyboardInputs();

                LinkFormSliderButton.SetContent(formController.LinksView);
            });
        };

        formController.Closing += DisplayNotificationManager.Suspend;

        formController.Closed += () =>
        {
            DisplayNotificationManager.Resume();

            this.Workspace.CurrentSection.ListenToKeyboardInputs();
        };

        // Lets the form close the link slider, passing its own completion callback through.
        formController.CloseLinkSubMenu += callback => LinkFormSliderButton.Close(true, callback);
    }


    /// <summary>
    /// Plays a feedback animation for validating the open item. The IsValidating flag drops
    /// repeated taps until the last queued step clears it.
    /// </summary>
    private void HandleValidateButtonTapped()
    {
        if (IsValidating)
        {
            return;
        }

        IsValidating = true;
        ValidateButton.BasicButton.ShowActivity();

        // The current look is captured so the step after the pause can restore it exactly.
        Color originalBackgroundColor = ValidateButton.BasicButton.BackgroundColor;
        FontAwesomeIcon originalIcon = ValidateButton.BasicButton.Icon;
        double originalIconSize = ValidateButton.BasicButton.IconSize;

        // A form takes priority over a nest item. One of the two must be open, or the nest branch
        // dereferences null.
        bool isAllValid = OpenedFormController?.Validate() ?? OpenedNestController.Validate();

        ActionQueue queue = new();

        // The button is disabled and turns green with a thumbs-up if everything validated,
        // otherwise red with a thumbs-down. The step continues when the icon animation ends.
        queue.Enqueue(next =>
        {
            ValidateButton.BasicButton.IsEnabled = false;

            if (isAllValid)
            {
                ValidateButton.BasicButton.AnimateBackgroundColor(0.15, 0.15, Constants.GreenButtonColor);
                ValidateButton.BasicButton.AnimateIcon(0.3, Fa.Solid.Thumbsup, 16, next);
            }
            else
            {
                ValidateButton.BasicButton.AnimateBackgroundColor(0.15, 0.15, Constants.RedBackgroundColor);
                ValidateButton.BasicButton.AnimateIcon(0.3, Fa.Solid.Thumbsdown, 16, next);
            }
        });

        // A forced UI refresh runs between the colour change and the size pulse.
        queue.Enqueue(UIThreadHandler.ForceRefresh);

        // Pulses the icon from 16 up to 18 and back to 16.
        queue.Enqueue(next =>
        {
            ValidateButton.BasicButton.AnimateIconSize(0.2, 18, next);
        });

        queue.Enqueue(next =>
        {
            ValidateButton.BasicButton.AnimateIconSize(0.2, 16, next);
        });

        // A pause of 0.8 before restoring, so the result stays visible.
        queue.Wait(0.8);

        queue.Enqueue(next =>
        {
            ValidateButton.BasicButton.AnimateBackgroundColor(0.15, originalBackgroundColor);
            ValidateButton.BasicButton.AnimateIcon(0.3, originalIcon, originalIconSize, next);
        });

        // The last step, so the button is usable again only after the original style is back.
        queue.Enqueue(() =>
        {
            IsValidating = false;
            ValidateButton.BasicButton.IsEnabled = true;
        });

        queue.Run();
    }


    /// <summary>
    /// Disposing is raised first so subscribers such as nest controllers clean up while the
    /// managers still exist, then it is cleared so it cannot fire twice. Each manager and the
    /// workspace are then disposed and set to null, so later calls that use them would hit null.
    /// </summary>
    public virtual void Dispose()
    {
        Disposing?.Invoke();
        Disposing = null;

        DisplayNotificationManager.SafeDispose();
        DisplayNotificationManager = null;

        SignatureNotificationManager.SafeDispose();
        SignatureNotificationManager = null;

        SyncStatusNotificationManager.SafeDispose();
        SyncStatusNotificationManager = null;

        Workspace.SafeDispose();
        Workspace = null;
    }

    /// <summary>
    /// Handler for ShowActivityOverlay from the display and signature notification managers.
    /// </summary>
    private void ShowActivityOverlayOnWorkspace(ActivityOverlay activityOverlay)
    {
        activityOverlay.Show(Workspace);
    }

    public void RefreshReminders()
    {
    }

    #region User related methods

    /// <summary>
    /// Overload with no completion callback.
    /// </summary>
    protected void UpdateUserCanCreateDocuments(bool animated)
    {
        UpdateUserCanCreateDocuments(animated, callback: null);
    }

    protected void UpdateUserCanCreateDocuments(bool animated, Action callback)
    {
        // The add card shows only when the user has CanCreateDocuments and is not a nest user. For
        // example, a nest user with that permission still gets it hidden.
        Workspace.CurrentSection.SetAddCardVisibility(User.Permissions[UserPermissions.CanCreateDocuments] && !User.IsNestUser, animated, callback);
    }

    /// <summary>
    /// The caption is the full name. Regroupment users with more than one company who are not nest
    /// users get " - " plus the current company's name appended. First throws
    /// InvalidOperationException if no company in User.Companies has CompanyId.
    /// </summary>
    private void SetUsernameLabelCaption()
    {
        string caption = User.FullName;
        if (User.IsRegroupment && User.Companies.Count > 1 && !User.IsNestUser)
        {
            caption += " - " + User.Companies.First(c => c.Id == CompanyId).Name;
        }

        UsernameLabel.Caption = caption;
    }

    /// <summary>
    /// Logout is posted to the UI thread, which raises ForceLogoutWrongCredentials after stopping
    /// the managers.
    /// </summary>
    protected void OnForceLogoutWrongCredentials()
    {
        UIThreadHandler.Post(() => Logout(ForceLogoutWrongCredentials));
    }

    /// <summary>
    /// Same as above, but raises ForceLogoutLostSite.
    /// </summary>
    protected void OnForceLogoutLostSite()
    {
        UIThreadHandler.Post(() => Logout(ForceLogoutLostSite));
    }

    /// <summary>
    /// Stops the managers synchronously on the caller's thread without raising any logout event.
    /// </summary>
    public void ExternalForceLogout()
    {
        Logout(null);
    }

    public virtual void AfterLogoutCleanup()
    {
        IsLoggedIn = false;
    }

    #endregion

    #region Notifications

    /// <summary>
    /// The notification is handed on with the current UTC time as its timestamp.
    /// </summary>
    public virtual void HandlePushDisplayNotification(DisplayNotification notification)
    {
        DisplayNotificationManager.HandleNotification(notification, DateTimeOffset.UtcNow);
    }

    public void HandlePushSignatureNotification(SignatureNotification notification)
    {
        SignatureNotificationManager.HandleNotification(notification, DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Entry point for ShowFormModel from the display notification manager. Versions above 51 get
    /// an update-required alert and nothing opens. Otherwise interaction is disabled, any quick
    /// navigation panel is closed, and after returning to the workspace the editable or read-only
    /// path is started.
    /// </summary>
    protected virtual void HandleNotificationManagerShowFormModel(string formModelCompanyId, string formModelId, string formModelName, int formModelVersion, Action callback)
    {
        if (formModelVersion > 51)
        {
            ShowRemoteDisplayError(Resources.RemoteDisplayNotAccessibleTitle, Resources.UpdateToSeeDocument, callback);
            return;
        }

        // Trace markers that pair with the one before interaction is re-enabled.
        ApplicationProvider.FileCustomTrackerOutput.Print("False in HandleNotificationManagerShowFormModel");
        UIThreadHandler.InteractionEnabled = false;
        OpenedFormController?.QuickNavigationPanel?.ClosePanel();

        ReturnToWorkspace(() =>
        {
            // Assumes the application's credentials are RefreshableCredentials; anything else
            // throws InvalidCastException.
            RefreshableCredentials regroupmentRefreshableCredentials = (RefreshableCredentials)ApplicationProvider.Instance.RefreshableCredentials;

            // Editable only when the subclass allows it and the document belongs to the
            // credentials' company. For example, CanEditRemoteOpen true with a different company
            // still goes read-only, with the alert.
            if (CanEditRemoteOpen && regroupmentRefreshableCredentials.CompanyId == formModelCompanyId)
            {
                RemoteOpenEditable(formModelCompanyId, formModelId, formModelName, callback);
            }
            else
            {
                RemoteOpenReadOnly(formModelCompanyId, formModelId, formModelName, callback);
            }

            ApplicationProvider.FileCustomTrackerOutput.Print("True in HandleNotificationManagerShowFormModel");
            UIThreadHandler.InteractionEnabled = true;
        });
    }

    /// <summary>
    /// Opens a remote document for editing through a queue. It pulls that single document, hides
    /// the modal, loads it locally and checks access, pauses refresh, closes any open item, opens
    /// the form, runs the callback and resumes refresh.
    /// </summary>
    private void RemoteOpenEditable(string formModelCompanyId, string formModelId, string formModelName, Action callback)
    {
        ActionQueue queue = new();

        queue.EnqueueAsync(async () =>
        {
            // Instant refresh rate, restricted to this single document id.
            SyncOptions options = new()
            {
                RefreshRate = RefreshRate.Instant
            };
            options.DocStringIds.Add(formModelId);

            try
            {
                await Park.Sync.OneShot.PullAsync(ParkHelper.Instance.GetCloudDatabaseUri(formModelCompanyId), ApplicationProvider.Instance.RefreshableCredentials, options).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Offline and authentication failures are dropped silently, other failures are
                // logged. Either way the queue continues, and the next steps read whatever local
                // copy exists.
                if (!e.IsDueToOffline() && !e.IsDueToAuthentication())
                {
                    Park.Log("An error occurred while trying to pull the document with id " + formModelId + " to open from the web", e);
                }
            }
        });

        queue.Enqueue(next => ModalManagement.ModalContainer.Instance.HideModal(next));

        // Declared outside the lambdas so the open step reads the value the load step assigned
        // when the queue runs.
        FormModel formModel = null;
        queue.Enqueue(next =>
        {
            formModel = ParkHelper.Instance.TryGet<FormModel>(formModelId);

            // The access may has changed for this formModel
            if (formModel == null || !ApplicationProvider.Instance.CurrentWorkspaceManager.User.HasAccessToTags(formModel.Tags))
            {
                // In this branch next is not invoked, and DisplayClosed tells the display manager
                // nothing stays open.
                ShowRemoteDisplayError(formModel, formModelName, callback);
                DisplayNotificationManager.DisplayClosed();
            }
            else
            {
                if (!formModel.IsArchived)
                {
                    // We need to disable refresh to prevent getting firebase's update about opening of the document by us before starting the opening, in tablet it has a delay in between
                    ApplicationProvider.Instance.PauseRefreshAndWait(next);
                }
                else
                {
                    // Archived documents pause refresh without waiting and continue at once.
                    ApplicationProvider.Instance.PauseRefresh();
                    next.Invoke();
                }
            }
        });


        // Close the already opened document instead of opening on top of it
        if (OpenedFormController != null)
        {
            // An open link view is backed out to the original card before the item closes.
            if (OpenedFormController.IsLinkOpened)
            {
                queue.Enqueue(next => OpenedFormController.LinksView.HandleBackToOriginalCardTapped(next));
            }

            queue.Enqueue(next => this.Workspace.CurrentSection.CloseItem(next));
        }

        // Opens without discard and animated. The form's Closed is hooked to
        // HandleRemoteFormModelClosed before the queue moves on.
        queue.Enqueue(next => OpenFormModel(formModel, false, true, formController =>
        {
            formController.Closed += HandleRemoteFormModelClosed;
            next.Execute();
        }));

        queue.Enqueue(callback);

        // Refresh is resumed only after the document opened and the caller's callback ran.
        queue.Enqueue(ApplicationProvider.Instance.ResumeRefresh);
        queue.Run();
    }

    /// <summary>
    /// Unsubscribes itself from the form that is still current when Closed fires, then tells the
    /// display manager the remote display ended.
    /// </summary>
    private void HandleRemoteFormModelClosed()
    {
        OpenedFormController.Closed -= HandleRemoteFormModelClosed;
        DisplayNotificationManager.DisplayClosed();
    }

    /// <summary>
    /// Opens a remote document read-only straight from the other company's database with cached
    /// credentials. A NoSqlException is logged and treated as a missing document. The document is
    /// wrapped in a RemoteFormController, bound like local forms, and opened as an outsider item
    /// after any open link view is backed out.
    /// </summary>
    private void RemoteOpenReadOnly(string formModelCompanyId, string formModelId, string formModelName, Action callback)
    {
        ActionQueue queue;

        if (RegroupmentRefreshableCredentials == null)
        {
            RefreshableCredentials regroupmentRefreshableCredentials = (RefreshableCredentials)ApplicationProvider.Instance.RefreshableCredentials;
            // Same login username and password, but scoped to the user's DatabaseId.
            RegroupmentRefreshableCredentials = new RefreshableCredentials(regroupmentRefreshableCredentials.LoginUsername, regroupmentRefreshableCredentials.LoginPassword, User.DatabaseId);
        }

        FormModel formModel = null;
        IParkDB remoteDatabase = null;
        try
        {
            remoteDatabase = ParkHelper.Instance.GetRemoteCompanyDatabase(formModelCompanyId, RegroupmentRefreshableCredentials);
            // A synchronous read; exceptions other than NoSqlException propagate to the caller.
            formModel = remoteDatabase.Get<FormModel>(formModelId);
        }
        catch (NoSqlException e)
        {
            Park.Log($"Error getting the remote display. CompanyId={formModelCompanyId} FormModelId={formModelId}", e);
        }

        // The access may has changed for this formModel
        if (formModel == null || !ApplicationProvider.Instance.CurrentWorkspaceManager.User.HasAccessToTags(formModel.Tags))
        {
            ShowRemoteDisplayError(formModel, formModelName, callback);
            return; // We don't need to resume refresh, because the remotedatabase wasn't touched yet
        }

        RemoteFormController formController = null;
        UIThreadHandler.Post(() =>
        {
            FormModelLite formModelLite = FormModelLite.FromFormModel(formModel);
            // The controller gets the remote database and credentials so it reads from the other
            // company.
            formController = new RemoteFormController(remoteDatabase, formModelLite, formModel, formModelCompanyId, RegroupmentRefreshableCredentials);
        });

        BindFormControllerEvent(formController);

        // Hides the modal as soon as the form starts opening, and reports the display closed when
        // it closes.
        formController.Opening += () => ModalManagement.ModalContainer.Instance.HideModal();
        formController.Closed += () => DisplayNotificationManager.DisplayClosed();

        queue = new ActionQueue();

        if (OpenedFormController != null && OpenedFormController.IsLinkOpened)
        {
            queue.Enqueue(next => OpenedFormController.LinksView.HandleBackToOriginalCardTapped(next));
        }

        queue.Enqueue(next =>
        {
            Workspace.CurrentSection.OpenOutsiderItem(formController, animated: true, _ => next.Invoke());
        });

        // With CanEditRemoteOpen, reaching this path means the company differs from the
        // credentials' company, so a blocking alert explains why the document is read-only. It
        // names the document and the regroupment's site entry for that company.
        if (CanEditRemoteOpen)
        {
            queue.Enqueue(next =>
            {
                Regroupment regroupment = (Regroupment)CommonDatabaseManager.GetCompany(User.DatabaseId);
                Alert.ShowBlockingOK(Resources.RemoteDisplayReadOnlyTitle, string.Format(Resources.RemoteDisplayReadOnlyMessage, formModelName, regroupment.SiteIds[formModelCompanyId]));
                next.Invoke();
            });
        }

        queue.Enqueue(callback);

        queue.Run();
    }

    /// <summary>
    /// No model means an error title and a message formatted with the document name. A model the
    /// user cannot access gets the not-accessible title and message.
    /// </summary>
    private void ShowRemoteDisplayError(FormModel formModel, string formModelName, Action callback)
    {
        string title = formModel == null ? Resources.RemoteDisplayErrorTitle : Resources.RemoteDisplayNotAccessibleTitle;
        string message = formModel == null ? string.Format(Resources.RemoteDisplayErrorMessage, formModelName) : Resources.RemoteDisplayNotAccessibleMessage;

        ShowRemoteDisplayError(title, message, callback);
    }

    private void ShowRemoteDisplayError(string title, string message, Action callback)
    {
        // The modal is hidden first, then the blocking alert is shown with the callback handed to
        // it.
        ModalManagement.ModalContainer.Instance.HideModal(() =>
            Alert.ShowBlockingOK(title, message, callback));
    }

    #endregion

    #region QuickMenu

    /// <summary>
    /// Creates and binds a new nest controller and opens it as an outsider item after the modal
    /// hides. When selectCloudFileStorage is set, CloudFileStorageSelect runs once opening
    /// completes; otherwise the completion has no callback.
    /// </summary>
    protected void HandleNestImportTapped(bool closeOnSave, bool animated, bool selectCloudFileStorage)
    {
        NestController controller = new();
        BindNestController(controller, closeOnSave);

        ModalManagement.ModalContainer.Instance.HideModal(() =>
        {
            Action callback = null;
            if (selectCloudFileStorage)
            {
                callback = () => controller.CloudFileStorageSelect();
            }
            this.Workspace.CurrentSection.OpenOutsiderItem(controller, animated, _ => callback.Execute());
        });
    }

    /// <summary>
    /// Opening puts the nest's linked-forms view into the link slider. Closed disposes the
    /// controller. With closeOnSave, both Saved and Deleted post a close of the current item to the
    /// UI thread.
    /// </summary>
    protected virtual void BindNestController(NestController controller, bool closeOnSave)
    {
        controller.Opening += () =>
        {
            LinkFormSliderButton.SetContent(controller.LinkedFormsView);
        };

        controller.Closed += () =>
        {
            controller.SafeDispose();
            // The Closed and Disposing lambdas share this captured variable, so after Closed the
            // Disposing handler is handed null.
            controller = null;
        };

        if (closeOnSave)
        {
            controller.Saved += templateId =>
            {
                UIThreadHandler.Post(() => this.Workspace.CurrentSection.CloseItem());
            };

            controller.Deleted += templateId =>
            {
                UIThreadHandler.Post(() => this.Workspace.CurrentSection.CloseItem());
            };
        }

        Disposing += () => controller.SafeDispose();
    }

    #endregion

    /// <summary>
    /// Swaps to another user or company in place. The cached regroupment credentials are dropped
    /// because they were built from the previous user's DatabaseId. The caption, add-card
    /// visibility and notification managers are then rebuilt on the UI thread.
    /// </summary>
    public virtual void ChangeUserTo(User user, string companyId)
    {
        User = user;
        CompanyId = companyId;
        IsLoggedIn = true;
        RegroupmentRefreshableCredentials = null;

        UIThreadHandler.Post(() =>
        {
            SetUsernameLabelCaption();
            UpdateUserCanCreateDocuments(animated: false);
            CreateReplication();
        });
    }

    /// <summary>
    /// Disposes the three managers on the UI thread but keeps the references; CreateReplication
    /// replaces them.
    /// </summary>
    public void StopReplication()
    {
        UIThreadHandler.Post(() =>
        {
            DisplayNotificationManager.SafeDispose();
            SignatureNotificationManager.SafeDispose();
            SyncStatusNotificationManager.SafeDispose();
        });
    }

    /// <summary>
    /// Each manager is disposed, recreated for the current User.DatabaseId and has its events
    /// wired, in the same posted step. This is what makes the managers non-null for every other
    /// member that uses them.
    /// </summary>
    public void CreateReplication()
    {
        UIThreadHandler.Post(() =>
        {
            DisplayNotificationManager.SafeDispose();
            DisplayNotificationManager = new DisplayNotificationManager(User.DatabaseId);
            DisplayNotificationManager.ShowFormModel += HandleNotificationManagerShowFormModel;
            DisplayNotificationManager.ShowActivityOverlay += ShowActivityOverlayOnWorkspace;

            SignatureNotificationManager.SafeDispose();
            SignatureNotificationManager = new(User.DatabaseId);
            SignatureNotificationManager.ShowActivityOverlay += ShowActivityOverlayOnWorkspace;

            SyncStatusNotificationManager.SafeDispose();
            SyncStatusNotificationManager = new SyncStatusNotificationManager(User.DatabaseId);
            SyncStatusNotificationManager.RemoteSendSyncStatus += RemoteSendSyncStatus;
        });
    }

    /// <summary>
    /// Requires CreateReplication to have run first.
    /// </summary>
    public void StartReplication()
    {
        DisplayNotificationManager.StartAsync();
        SignatureNotificationManager.StartAsync();
        SyncStatusNotificationManager.StartAsync();
    }

    /// <summary>
    /// Runs on each NavigatedTo of the workspace.
    /// </summary>
    protected virtual void NavigateToCompleted()
    {
        StartReplication();
    }

    /// <summary>
    /// An empty hook in the base class for overriding.
    /// </summary>
    protected virtual void ReturnToWorkspaceProtected(ActionQueue queue)
    {
    }

    /// <summary>
    /// Language comes from the argument, else the user's preferred form language, else the app
    /// language. The original name is returned when the language is null, the translations are null
    /// or the key is missing. For example, translations {"fr": "X FR"} give "X FR" for "fr" and the
    /// original name for "de".
    /// </summary>
    public string GetTranslatedName(string originalName, Dictionary<string, string> nameTranslations, string language = null)
    {
        if (language == null)
        {
            language = User.PreferredFormLanguage ?? LocalizationSystem.Language;
        }

        return language != null && nameTranslations != null && nameTranslations.TryGetValue(language, out string translatedName) ? translatedName : originalName;
    }
}

/// <summary>
/// Maps each external link type to its icon. Types other than Pdf, Image and Video throw
/// ArgumentOutOfRangeException carrying the type.
/// </summary>
public static class ExternalLinkIconExtensions
{
    public static FontAwesomeIcon GetIcon(this ExternalLink externalLink)
    {
        switch (externalLink.Type)
        {
            case ExternalLink.TypeLink.Pdf:
                return Fa.Regular.Filepdf;

            case ExternalLink.TypeLink.Image:
                return Fa.Regular.Fileimage;

            case ExternalLink.TypeLink.Video:
                return Fa.Solid.Film;

            default:
                throw new ArgumentOutOfRangeException(nameof(externalLink), externalLink.Type, "Unhandled external link type.");
        }
    }
}
