using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obberio.Models;
using Obberio.Workspace;
using Peak.Tools;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.ModalManagement;

namespace Obberio
{
    public partial class MainWindow : IMainWindow
    {
        private Grid RootView { get; set; }
        private ModalContainer ModalContainer { get; set; }
        private LoginController LoginController { get; set; }
        private WorkspaceManagerFactory WorkspaceManagerFactory { get; set; }
        private HashSet<WorkspaceManager> BoundWorkspaceManagers { get; } = new();
        private bool IsReturningToLogin { get; set; }

        public bool UserInteractionEnabled
        {
            get => CustomAdornerDecorator.DefaultDecorator.IsHitTestVisible;
            set => CustomAdornerDecorator.DefaultDecorator.IsHitTestVisible = value;
        }

        partial void InitSession()
        {
            RestoreWindowRect();

            RootView = new Grid();
            CustomAdornerDecorator.DefaultDecorator.Child = RootView;
            Content = CustomAdornerDecorator.DefaultDecorator;

            UIThreadHandler.CurrentWindow = this;
            ModalContainer = ModalContainer.Instance;

            WorkspaceManagerFactory = new WorkspaceManagerFactory();
            WorkspaceManagerFactory.Created += BindWorkspaceManager;

            ApplicationProvider.Instance.ForceLogoutLicensing += HandleForceLogoutLicensing;
            ApplicationProvider.Instance.ForceLogoutWrongCredentials += HandleForceLogoutWrongCredentials;
            ApplicationProvider.Instance.ForceLogoutLostSite += HandleForceLogoutLostSite;
            ApplicationProvider.Instance.SsoSessionReAuthRequired += HandleSsoSessionReAuthRequired;

            LoginController = new LoginController();
            LoginController.LoginSuccessful += HandleLoginSuccessful;
            RootView.Children.Add(LoginController);

            Closing += HandleClosing;
            Closed += HandleClosed;
        }

        #region Login

        private void HandleLoginSuccessful(User user, string companyId, LoginEventArgs attempt)
        {
            Task.Run(async () =>
            {
                try
                {
                    await ApplicationProvider.Instance.LoginAsync(user, companyId, attempt, WorkspaceManagerFactory,
                        progress => LoginController.ReportProgress(progress, true)).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    ParkFramework.Park.Log("The login of [" + user.Username + "] failed", exception);
                    attempt.OnLoginFail();
                }

                if (attempt.IsSuccessful)
                {
                    UIThreadHandler.Post(ShowWorkspace);
                }
            });
        }

        private void ShowWorkspace()
        {
            var workspaceManager = (WorkspaceManager)ApplicationProvider.Instance.CurrentWorkspaceManager;

            RootView.Children.Clear();
            RootView.Children.Add(workspaceManager.Workspace);

            LoginController.SetLoginFlowState(LoginFlow.State.Normal);
        }

        private void BindWorkspaceManager(WorkspaceManager workspaceManager)
        {
            if (!BoundWorkspaceManagers.Add(workspaceManager))
            {
                return;
            }

            workspaceManager.LogoutTapped += () => ReturnToLogin(null, tryLoginAgain: false);

            if (workspaceManager is StandardWorkspaceManager standardWorkspaceManager)
            {
                standardWorkspaceManager.ChangeCompanyIdTapped += () => ReturnToLogin(null, tryLoginAgain: true);
            }
        }

        #endregion

        #region Logout

        private void HandleForceLogoutLicensing(Licensing.Response response)
        {
            ForceLogout(() => Licensing.ShowErrorMessage(response, Properties.Resources.OK, null));
        }

        private void HandleForceLogoutWrongCredentials()
        {
            ForceLogout(() => Alert.ShowBlockingOK(Properties.Resources.Error, Properties.Resources.BadUsernameOrPassword, null));
        }

        private void HandleForceLogoutLostSite()
        {
            ForceLogout(() => Alert.ShowBlockingOK(Properties.Resources.TheSiteIsNoLongerAccessible, Properties.Resources.TheSiteIsNoLongerAccessiblePleaseReLogin, null));
        }

        private void HandleSsoSessionReAuthRequired(string message)
        {
            ForceLogout(() => Alert.ShowBlockingOK(Properties.Resources.SsoSessionExpiredTitle, message, null));
        }

        private void ForceLogout(Action showReason)
        {
            UIThreadHandler.Post(() =>
            {
                if (IsReturningToLogin || ApplicationProvider.Instance.CurrentWorkspaceManager?.IsLoggedIn != true)
                {
                    return;
                }

                ApplicationProvider.Instance.CurrentWorkspaceManager.ExternalForceLogout();
                ReturnToLogin(showReason, tryLoginAgain: false);
            });
        }

        private void ReturnToLogin(Action showReason, bool tryLoginAgain)
        {
            UIThreadHandler.Post(() =>
            {
                if (IsReturningToLogin)
                {
                    return;
                }

                IsReturningToLogin = true;

                var workspaceManager = ApplicationProvider.Instance.CurrentWorkspaceManager;

                ApplicationProvider.Instance.Logout();
                ApplicationProvider.Instance.UnregisterLogUserInfo();
                workspaceManager?.AfterLogoutCleanup();

                void ShowLogin()
                {
                    RootView.Children.Clear();
                    RootView.Children.Add(LoginController);

                    LoginController.SetLoginFlowState(LoginFlow.State.Normal);
                    LoginController.UpdateImages();
                    LoginController.RestartDiaporama();

                    if (tryLoginAgain)
                    {
                        LoginController.TryLogin();
                    }
                    else
                    {
                        LoginController.ClearPassword();
                    }

                    IsReturningToLogin = false;

                    showReason.Execute();
                }

                if (ModalContainer.HasVisibleModal && !ModalContainer.IsInAnimation)
                {
                    ModalContainer.HideModal(ShowLogin);
                }
                else
                {
                    ShowLogin();
                }
            });
        }

        #endregion

        #region Window

        private void RestoreWindowRect()
        {
            var windowRect = SettingsManager.GetWindowRect();

            if (windowRect.Width > 0 && windowRect.Height > 0)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = windowRect.Left;
                Top = windowRect.Top;
                Width = windowRect.Width;
                Height = windowRect.Height;
            }

            if (SettingsManager.IsWindowMaximized())
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void HandleClosing(object sender, CancelEventArgs e)
        {
            (ApplicationProvider.Instance.CurrentWorkspaceManager as WorkspaceManager)?.HandleShuttingDown();

            if (WindowState == WindowState.Maximized)
            {
                SettingsManager.SetWindowToMaximized();
            }
            else
            {
                SettingsManager.SetWindowRect(this);
            }
        }

        private void HandleClosed(object sender, EventArgs e)
        {
            LoginController.SafeDispose();
            ApplicationProvider.Instance.Dispose();
        }

        #endregion
    }
}
