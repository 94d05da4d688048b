/*
 * Runs a workspace that shows only a nest view, with no document list. The constructor hides the
 * close item and the workspace elements, and places logout and the user name on the right of the
 * form menu. LoadWorkspaceContent posts ShowNest to the UI thread and subscribes to the modal
 * container's all-closed event. Once navigation completes, the cloud file storage selection opens
 * unless a display notification was pushed first. A form opened from a notification sets
 * BlockShowingCloudFileStorageSelection and shows close instead of logout; ClosedItem restores the
 * menu and reopens the nest only while that flag is clear. Document, sync and count overrides do
 * nothing or return empty results.
 */
using System;
using System.Linq;
using Obberio.Models;
using Obberio.Workspace.Remote;
using Peak.Tools;
using UIUtilities;
using UIUtilities.ModalManagement;
using UIUtilities.Workspace.MenuComponents;

namespace Obberio.Workspace.Nest
{
    public class NestWorkspaceManager : WorkspaceManager
    {
        /// <summary>
        /// Workspace.CurrentSection is used at once, so the base constructor must already have
        /// built it; the logout button's action closes the current section item.
        /// </summary>
        public NestWorkspaceManager(User user, string companyId) : base(user, companyId)
        {
            Workspace.CurrentSection.FormMenuItemContainer.SetMenuItemVisibility("close", false);

            var logoutButton = CreateLogoutButton(
                () => { Workspace.CurrentSection.CloseItem(); }
            );
            Workspace.CurrentSection.FormMenuItemContainer.AddButton(logoutButton, MenuItemContainer.Position.Right);
            Workspace.CurrentSection.FormMenuItemContainer.AddLabel(UsernameLabel, MenuItemContainer.Position.Right);
            
            Workspace.CurrentSection.SetWorkspaceElementsVisibility(false);
        }

        /// <summary>
        /// Set by ShowNest and cleared by Logout.
        /// </summary>
        private bool UserInNest { set; get; }
        /// <summary>
        /// Set while a notification's form is open or a return to workspace is under way; while it
        /// is set, ClosedItem neither restores the menu nor reopens the nest.
        /// </summary>
        private bool BlockShowingCloudFileStorageSelection { set; get; }
        /// <summary>
        /// Set by a pushed display notification so that NavigateToCompleted skips the automatic
        /// storage selection; cleared on logout.
        /// </summary>
        private bool DisplayNotificationReceived { get; set; }
        /// <summary>
        /// Set when a display notification is declined; the storage selection is then shown once,
        /// the next time all modals are closed.
        /// </summary>
        private bool ShowCloudFileStorageSelectAfterModalClose { get; set; }

        protected override bool CanEditRemoteOpen => false;

        public override void ChangeUserTo(User user, string companyId)
        {
            base.ChangeUserTo(user, companyId);
            // Subscribes after the base switch, so a declined notification arms the deferred
            // selection that ShowCloudFileStorageSelectIfNeeded handles.
            DisplayNotificationManager.DeclinedShow += () => ShowCloudFileStorageSelectAfterModalClose = true;
        }

        protected override void ClosedItem()
        {
            base.ClosedItem();

            // Restores the logout and user name items and hides close, the reverse of
            // HandleNotificationManagerShowFormModel, then reopens the nest animated with storage
            // selection requested.
            if (IsLoggedIn && !BlockShowingCloudFileStorageSelection)
            {
                Workspace.CurrentSection.FormMenuItemContainer.SetMenuItemVisibility("UserNameButtonName", true);
                Workspace.CurrentSection.FormMenuItemContainer.SetMenuItemVisibility("LogoutButtonName", true);
                Workspace.CurrentSection.FormMenuItemContainer.SetMenuItemVisibility("close", false);
                ShowNest(true, true);
            }
        }

        protected override void Logout(Action eventToRaise)
        {
            DisplayNotificationReceived = false;
            UserInNest = false;
            // Detaches the handler that LoadWorkspaceContent attached, before the base logout
            // runs.
            ModalContainer.Instance.AllModalClosed -= ShowCloudFileStorageSelectIfNeeded;
            base.Logout(eventToRaise);
        }

        private void ShowCloudFileStorageSelectIfNeeded()
        {
            if (ShowCloudFileStorageSelectAfterModalClose)
            {
                // The flag is cleared before showing, so each decline produces one selection.
                ShowCloudFileStorageSelectAfterModalClose = false;
                ShowSelectCloudFileStorage();
            }
        }

        protected override void HandleNotificationManagerShowFormModel(string formModelCompanyId, string formModelId, string formModelName, int formModelVersion, Action outsideCallback)
        {
            // Blocks the nest from reopening while the notification's form is open, and shows
            // close in place of logout and user name.
            BlockShowingCloudFileStorageSelection = true;
            Workspace.CurrentSection.FormMenuItemContainer.SetMenuItemVisibility("UserNameButtonName", false);
            Workspace.CurrentSection.FormMenuItemContainer.SetMenuItemVisibility("LogoutButtonName", false);
            Workspace.CurrentSection.FormMenuItemContainer.SetMenuItemVisibility("close", true);
            
            // When the form is left, the block is lifted first, then the caller's callback runs,
            // then the modal is hidden.
            Action outsideAction = () =>
            {
                BlockShowingCloudFileStorageSelection = false;
                outsideCallback();
                ModalContainer.Instance.HideModal();
            };
            
            base.HandleNotificationManagerShowFormModel(formModelCompanyId, formModelId, formModelName, formModelVersion, outsideAction);
        }

        public override void HandlePushDisplayNotification(DisplayNotification notification)
        {
            DisplayNotificationReceived = true;
            base.HandlePushDisplayNotification(notification);
        }

        /// <summary>
        /// Opening a form model does nothing here, and the callback is never invoked.
        /// </summary>
        protected override void OpenFormModel(FormModel formModel, bool canDiscard, bool animated, Action<FormController> callback)
        {
            //Intentionally left blank
        }

        public override void LoadWorkspaceContent(Action<float> reportProgress)
        {
            // Deferred to the UI thread at background priority; reportProgress is never called.
            UIUtilities.UIThreadHandler.Post(() =>
            {
                ModalContainer.Instance.AllModalClosed += ShowCloudFileStorageSelectIfNeeded;
                ShowNest(false, false);
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        public override Obberio.Synchronization.DocumentCounts GetUIDocumentCounts()
        {
            // Always returns a new default counts object.
            return new Obberio.Synchronization.DocumentCounts();
        }

        public override void MonitorSync(Obberio.Synchronization.SyncManager syncManager)
        {
            //Intentionally left blank
        }

        protected override void RemoteSendSyncStatus(bool isTransparent, Action callback)
        {
            // No status is sent; the callback runs at once so the caller's sequence continues.
            callback.Execute();
        }

        protected override void NavigateToCompleted()
        {
            base.NavigateToCompleted();
            
            // Only a first navigation with no pushed notification opens the selection directly; a
            // declined notification instead goes through the modal-closed path.
            if (!DisplayNotificationReceived)
            {
                ShowSelectCloudFileStorage();
            }
        }

        private void ShowSelectCloudFileStorage()
        {
            ((NestController)Workspace.CurrentSection.CurrentOpenedItem).CloudFileStorageSelect();
        }

        private void ShowNest(bool animated, bool selectCloudFileStorage)
        {
            // Marks the user as in the nest, then hands off to the base HandleNestImportTapped
            // with the animation and selection flags.
            UserInNest = true;
            HandleNestImportTapped(false, animated, selectCloudFileStorage);
        }

        public override void Refresh(Func<bool> cancellationPendingCheck)
        {
            // Returns without touching the user when cancellation is pending.
            if (cancellationPendingCheck.Execute())
            {
                return;
            }

            // No stored user for this link id forces a lost-site logout; a password mismatch
            // forces a wrong-credentials logout; a match replaces User with the stored copy.
            var validUser = LocalUserManager.PeekByUserLinkId(User.LinkId);
            if (validUser == null)
            {
                OnForceLogoutLostSite();
            }
            else
            {
                if (User.Password == validUser.Password)
                {
                    User = validUser;
                }
                else
                {
                    OnForceLogoutWrongCredentials();
                }
            }
        }

        public override void ReturnToWorkspace(Action callback)
        {
            // The block is set now but is lifted only by the step queued in
            // ReturnToWorkspaceProtected.
            BlockShowingCloudFileStorageSelection = true;
            base.ReturnToWorkspace(callback);
        }

        protected override void ReturnToWorkspaceProtected(ActionQueue queue)
        {
            // Lifting the block is queued, so it happens in order with the queue's other work
            // rather than immediately.
            queue.Enqueue(() =>
            {
                BlockShowingCloudFileStorageSelection = false;
            });
        }
        
        public override void ScrollToBeginning()
        {
            //Intentionally left blank
        }
        
        /// <summary>
        /// Both OpenDocument overloads do nothing in this workspace.
        /// </summary>
        public override void OpenDocument(string formModelId)
        {
        }

        public override void OpenDocument(FormModel formModel)
        {
        }

        protected override System.Collections.Generic.IEnumerable<FormModelLite> SeekActiveFormModels()
        {
            // No active form models are reported.
            return Enumerable.Empty<FormModelLite>();
        }
    }
}
