/*
 * Authenticates a user and prepares the app's company database, then reports success or failure to
 * the UI through events. A login attempt is posted to the UI thread and sends the same credentials
 * to the US and CA user endpoints at once. It takes the first success; when neither succeeds, it
 * may fall back to a locally stored user, with LoginDecision choosing the outcome. The user is
 * then routed by role and company count to a database upload, a company picker modal or
 * InitLoginAsync. InitLoginAsync installs credentials, switches databases, runs the SSO gate and
 * licence check, makes sure the user document is local, then saves last-used settings and raises
 * LoginSuccessful.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ParkFramework;
using ParkFramework.Models;
using Obberio.Models;
using Obberio.Properties;
using Obberio.Sso;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Peak.Tools.Logger.Outputs;
using Peak.Tools.Reachable;
using UIUtilities;
using UIUtilities.ModalManagement;
using UIUtilities.Workspace;

namespace Obberio
{
    /// <summary>
    /// Holds per-attempt state (SSO configuration, SSO authenticator, last-login comparisons)
    /// between the server call and InitLoginAsync, so one instance runs one login attempt at a
    /// time; Dispose clears every event subscriber.
    /// </summary>
    public class LoginFlow : IDisposable
    {
        /// <summary>
        /// Passed to ChangeProgressBarState: ProgressBar while documents load or a database
        /// uploads, Normal again when a load fails or an upload finishes.
        /// </summary>
        public enum State
        {
            Normal,
            ProgressBar
        }

        public LoginFlow(float selectCompanyWidth, float selectCompanyMaxHeight, bool nestUserSelectsCompany)
        {
            InitLoginFlow(selectCompanyWidth, selectCompanyMaxHeight, nestUserSelectsCompany);
        }

        public event Action<float, bool, string> ReportProgress;

        public event Action<State> ChangeProgressBarState;

        public event Action<User, string, LoginEventArgs> LoginSuccessful;

        public event Action LoginFailed;

        public event Action CloseKeyboard;

        /// <summary>
        /// Set only on a successful InitLoginAsync, by comparing against the settings saved by the
        /// previous successful login before they are overwritten.
        /// </summary>
        public bool IsSameUserAsLastLogin { get; private set; }

        public bool IsSameDatabaseAsLastLogin { get; private set; }

        private float SelectCompanyWidth { get; set; }

        private float SelectCompanyMaxHeight { get; set; }

        private bool NestUserSelectsCompany { get; set; }

        private bool MigrationAlertShown { get; set; }

        /// <summary>
        /// Filled from whichever regional server answered successfully and consumed by the SSO gate
        /// in InitLoginAsync; reset to null at the start of every attempt so a previous attempt's
        /// value never leaks in.
        /// </summary>
        private SsoConfigurations SsoConfigurationsFromLoginResponse { get; set; }

        /// <summary>
        /// Set when the SSO gate returns Proceed; InitLoginAsync starts the session monitor with it
        /// only after the login is fully successful.
        /// </summary>
        private ISsoAuthenticator SsoAuthenticatorForMonitor { get; set; }

        /// <summary>
        /// Pairs a server result with the region it came from, so the winning response can set the
        /// app's current infrastructure region.
        /// </summary>
        private class GetUserFromServerResponse
        {
            public ServerAuthResponseStatus Status { get; set; }

            public User User { get; set; }

            public SsoConfigurations SsoConfigurations { get; set; }

            public PeakConstants.InfraRegion InfraRegion { get; set; }
        }

        /// <summary>
        /// Never throws to the caller: every exception becomes a status, including cancellation of
        /// the losing regional request, which lands in one of the exception categories below.
        /// </summary>
        private static async Task<GetUserFromServerResponse> GetUserFromServerAsync(
            PeakConstants.InfraRegion infraRegion, string content,
            System.Threading.CancellationToken cancellationToken)
        {
            GetUserFromServerResponse response = new GetUserFromServerResponse
            {
                InfraRegion = infraRegion,
            };
            try
            {
                // A null response body still counts as Success, with User and SsoConfigurations
                // left null.
                GetUserResponse userResponse = await PeakHttpClient.Global.PostAsync<GetUserResponse>(
                    PeakConstants.WebSiteUri.GetUserUri(infraRegion), content, cancellationToken).ConfigureAwait(false);
                response.User = userResponse;
                response.SsoConfigurations = userResponse?.SsoConfigurations;
                response.Status = ServerAuthResponseStatus.Success;
            }
            catch (Exception e)
            {
                // If the exception is the result of a Authentication error
                if (e.IsDueToAuthentication() || e.IsDueToNotFound())
                {
                    response.Status = ServerAuthResponseStatus.Exception_Authentication;
                }
                else if (e.IsDueToOffline()) // If there is a problem due to the user's internet
                {
                    response.Status = ServerAuthResponseStatus.Exception_Offline;
                }
                else if (e.IsOrContainsExceptionOf<HttpRequestStatusCodeException>(ex =>
                             ex.StatusCode == HttpStatusCode.UpgradeRequired))
                {
                    response.Status = ServerAuthResponseStatus.Exception_UpgradeRequired;
                }
                else if (e.IsOrContainsExceptionOf<HttpRequestStatusCodeException>(ex =>
                             ex.StatusCode == HttpStatusCode.InternalServerError))
                {
                    response.Status = ServerAuthResponseStatus.Exception_InternalServerError;
                }
                else
                {
                    response.Status = ServerAuthResponseStatus.Exception_Default;
                }
            }

            return response;
        }

        /// <summary>
        /// Switches every company-scoped component to companyId in this order: the current local
        /// database, the company id in DatabaseInformations, the view container, then the local
        /// user manager.
        /// </summary>
        private static void SetupDB(string companyId)
        {
            Park.Databases.Current = ParkHelper.Instance.GetLocalCompanyDatabase(companyId);
            ChangeToDatabase(companyId);
            ViewContainer.ChangeCurrentDatabaseTo(Park.Databases.Current);
            LocalUserManager.ChangeCompany(companyId);
        }

        private static async Task PullUserAsync(User user)
        {
            await PullDocumentAsync(user.DatabaseId, user.Id);
        }

        /// <summary>
        /// The resulting sso configurations will be stored in the given company database 
        /// when it is pulled.
        /// </summary>
        private static Task PullSsoConfigurationsAsync(string companyId)
        {
            return PullDocumentAsync(companyId, SsoConfigurations.UniqueId);
        }

        /// <summary>
        /// Performs a one-shot pull of a single document from the company's cloud database into its
        /// local database, using whatever RefreshableCredentials are installed at that moment, so
        /// InitLoginAsync must install credentials before any pull runs.
        /// </summary>
        private static async Task PullDocumentAsync(string databaseId, string documentId)
        {
            // We get the local database in which we will replicate the data
            ILocalParkDB userDatabase = ParkHelper.Instance.GetLocalCompanyDatabase(databaseId);
            SyncOptions options = new SyncOptions();
            options.DocStringIds.Add(documentId);
            options.RefreshRate = RefreshRate.Slow;
            await userDatabase.Sync.OneShot.PullAsync(ParkHelper.Instance.GetCloudDatabaseUri(databaseId),
                ApplicationProvider.Instance.RefreshableCredentials, options).ConfigureAwait(false);
        }

        private void InitLoginFlow(float selectCompanyWidth, float selectCompanyMaxHeight, bool nestUserSelectsCompany)
        {
            SelectCompanyWidth = selectCompanyWidth;
            SelectCompanyMaxHeight = selectCompanyMaxHeight;

            NestUserSelectsCompany = nestUserSelectsCompany;
        }

        private static void ChangeToDatabase(string companyId)
        {
            DatabaseInformations.ChangeCompanyId(companyId);
        }

        public void HideKeyboardAndTryLogin(string username, string password)
        {
            HideKeyboardAndTryLoginPlatformSpecific(username, password);
        }

        /// <summary>
        /// The keyboard-close event is raised before the login is posted, so the keyboard is
        /// dismissed even if the login then fails immediately.
        /// </summary>
        private void HideKeyboardAndTryLoginPlatformSpecific(string username, string password)
        {
            CloseKeyboard.Execute();
            TryLogin(username, password);
        }

        public void TryLogin(string username, string password)
        {
            // Fire-and-forget: the caller returns at once and learns the result only through
            // LoginSuccessful or LoginFailed.
            UIThreadHandler.PostAsync(() => TryLoginInternalAsync(username, password));
        }

        private async Task TryLoginInternalAsync(string username, string password)
        {
            SsoConfigurationsFromLoginResponse = null;
            SsoAuthenticatorForMonitor = null;
            // username must not be null, since Trim runs before the emptiness check; a
            // whitespace-only name trims to empty and fails with the generic invalid-login
            // message. Lowercasing makes local lookups and the last-user comparison
            // case-insensitive.
            username = username.Trim().ToLower();
            if (username.IsNullOrEmpty() || password.IsNullOrEmpty())
            {
                OnLoginFailed();
                return;
            }

            MigrationAlertShown = false;

            Park.Log("Trying to log with user [" + username + "]");

            User user = null;
            // The fixed demo credential pair builds an admin user with one company in memory and
            // never contacts the servers; InitLoginAsync checks the same pair to skip SSO,
            // licensing and the local user lookup.
            if (username == "demo.reviewer" && password == "DEMO_PASSWORD_PLACEHOLDER")
            {
                user = new User(BriveviaRoles.Admin) { Username = username };
                user.Companies.Add(new User.Company() { Id = "appstore", Name = "appstore" });
            }
            else
            {
                // Both regional requests share one token so that a success from either can cancel
                // the other.
                using (var cancellationTokenSource = new System.Threading.CancellationTokenSource())
                {
                    // Serialized once and posted unchanged to both regions; the request asks the
                    // server to include SSO configurations with the user.
                    var content = Park.Serialize(new
                    {
                        Username = username,
                        Password = password,
                        ParkConstant = 18,
                        IncludeSsoConfigurations = true,
                    });
                    var getUserFromUsServerTask =
                        GetUserFromServerAsync(PeakConstants.InfraRegion.US, content, cancellationTokenSource.Token);
                    var getUserFromCaServerTask =
                        GetUserFromServerAsync(PeakConstants.InfraRegion.CA, content, cancellationTokenSource.Token);
                    var firstAwaitedTask = await Task.WhenAny(getUserFromUsServerTask, getUserFromCaServerTask)
                        .ConfigureAwait(false);
                    // Picks whichever task was not returned by WhenAny, so it can be awaited if
                    // the first answer is not a success.
                    var lastReturningTask = firstAwaitedTask == getUserFromUsServerTask
                        ? getUserFromCaServerTask
                        : getUserFromUsServerTask;

                    var firstResponse = await firstAwaitedTask.ConfigureAwait(false);
                    // First success wins and its region becomes the app's current region. When the
                    // first region fails, the code waits for the second instead of failing, e.g.
                    // CA answers first with an authentication error and US then succeeds, so the
                    // user logs in on US.
                    if (firstResponse.Status == ServerAuthResponseStatus.Success)
                    {
                        cancellationTokenSource.Cancel();
                        PeakConstants.CurrentConfiguration.InfraRegion = firstResponse.InfraRegion;
                        user = firstResponse.User;
                        SsoConfigurationsFromLoginResponse = firstResponse.SsoConfigurations;
                    }
                    else
                    {
                        var lastResponse = await lastReturningTask.ConfigureAwait(false);

                        if (lastResponse.Status == ServerAuthResponseStatus.Success)
                        {
                            PeakConstants.CurrentConfiguration.InfraRegion = lastResponse.InfraRegion;
                            user = lastResponse.User;
                            SsoConfigurationsFromLoginResponse = lastResponse.SsoConfigurations;
                        }
                        else
                        {
                            User localUser = null;
                            bool offlineCredentialsMatch = false;
                            // A local user is looked up only when the failure is not an
                            // authentication error from both regions. When both servers reject the
                            // credentials, localUser stays null and the offline match false, so no
                            // stored password is checked.
                            if (!(firstResponse.Status == ServerAuthResponseStatus.Exception_Authentication &&
                                  lastResponse.Status == ServerAuthResponseStatus.Exception_Authentication))
                            {
                                try
                                {
                                    localUser = LocalUserManager.PeekFromAnyDB(username);
                                }
                                catch (Exception ex)
                                {
                                    // A failed local lookup is logged with the username and
                                    // treated as no local user, rather than aborting the attempt.
                                    Logger.Log("An error occurred while trying to find a user locally", ex, new Dictionary<string, string>()
                                    {
                                        { "Username", username }
                                    });
                                }

                                if (localUser != null)
                                    offlineCredentialsMatch = PasswordHash.ValidatePassword(password, localUser.Password);
                            }

                            // Both server statuses plus whether a local user exists and whether
                            // the password matches its stored hash go to LoginDecision; only
                            // ProceedWithLocalUser continues, and every failure case shows its own
                            // message and returns.
                            switch (LoginDecision.Decide(firstResponse.Status, lastResponse.Status,
                                        localUser != null, offlineCredentialsMatch))
                            {
                                case LoginDecisionOutcome.ProceedWithLocalUser:
                                    user = localUser;
                                    break;
                                case LoginDecisionOutcome.FailBadCredentials:
                                    OnLoginFailed(Resources.BadUsernameOrPassword);
                                    return;
                                case LoginDecisionOutcome.FailNeedUpdate:
                                    OnLoginFailed(Resources.NeedUpdate);
                                    return;
                                case LoginDecisionOutcome.FailServerError:
                                    OnLoginFailed(Resources.WebsiteError);
                                    return;
                                case LoginDecisionOutcome.FailOffline:
                                    OnLoginFailed(Resources.LoginNotConnected);
                                    return;
                                case LoginDecisionOutcome.FailGeneric:
                                    OnLoginFailed(Resources.GeneralAuthenticationError);
                                    return;
                            }
                        }
                    }
                }
            }

            // Routing order matters: database-upload roles never reach InitLoginAsync,
            // infrastructure and API roles are refused, a nest user logs into RegroupmentId unless
            // NestUserSelectsCompany is set, a regroupment needs at least one company (two or more
            // open the picker), and other users log into CompanyIdObsolete when they list no
            // companies, otherwise into DatabaseId.
            if (user.IsDbUploadRole)
            {
                UploadLocalDatabase(user, username, password);
                return;
            }
            else if (user.IsInfrastructureRole || user.IsAPIRole)
            {
                OnLoginFailed(Resources.ApplicationNotAccesssibleError);
                return;
            }
            else if (!NestUserSelectsCompany && user.IsNestUser)
            {
                await InitLoginAsync(user, user.RegroupmentId, username, password).ConfigureAwait(false);
            }
            else if (user.IsRegroupment)
            {
                if (user.Companies.Count == 0)
                {
                    OnLoginFailed(Resources.LoginNoCompanyInRegroupment);
                    return;
                }
                if (user.Companies.Count == 1)
                {
                    await InitLoginAsync(user, user.Companies.First().Id, username, password).ConfigureAwait(false);
                }
                else
                {
                    SelectCompany(user, username, password);
                }
            }
            else if (user.Companies.Count == 0)
            {
                await InitLoginAsync(user, user.CompanyIdObsolete, username, password).ConfigureAwait(false);
            }
            else
            {
                await InitLoginAsync(user, user.DatabaseId, username, password).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the company picker on the UI thread, sorted by company name and sized to its
        /// content: e.g. 3 companies with a 44-unit cell height give 132, capped at
        /// SelectCompanyMaxHeight, so a max of 100 yields 100 with scrolling.
        /// </summary>
        private void SelectCompany(User user, string username, string password)
        {
            UIThreadHandler.Post(() =>
            {
                var companyListController = new TextListController<TextCell<KeyCaptionModel>, KeyCaptionModel>();
                companyListController.Populate(user.Companies.Select(u => new KeyCaptionModel
                {
                    Key = u.Id,
                    Caption = u.Name
                }).OrderBy(c => c.Caption));

                var cellHeight = Math.Min(SelectCompanyMaxHeight,
                    user.Companies.Count() * companyListController.CellHeight);
                companyListController.Height = cellHeight;
                companyListController.Width = SelectCompanyWidth;
                bool cellSelected = false;
                // cellSelected is set before HideModal, so the FinishedHiding handler sees a real
                // selection and does not raise LoginFailed; dismissing the modal any other way
                // leaves it false and ends the attempt as failed.
                companyListController.CellSelected += model =>
                {
                    cellSelected = true;
                    ModalContainer.Instance.HideModal();
                    UIThreadHandler.PostAsync(async () => await HandleCompanySelectedAsync(user, model.Key, username, password).ConfigureAwait(false));
                };

                var modal = new Modal(companyListController);
                modal.FinishedHiding += () =>
                {
                    if (!cellSelected)
                    {
                        LoginFailed.Execute();
                    }
                };

                ModalContainer.Instance.ShowModal(modal);
            });
        }

        private async Task HandleCompanySelectedAsync(User user, string company, string username, string password)
        {
            // Fails only when the chosen company has no local database and its cloud database is
            // unreachable; an already pulled database can be used offline.
            if (!Park.Databases.ContainsDatabase(ParkHelper.Instance.GetLocalDatabaseName(company)) &&
                !Reachability.IsUriReachable(ParkHelper.Instance.GetCloudDatabaseUri(company)))
            {
                OnLoginFailed(Resources.PleaseConnectToInternet);
                Park.Log("Login succeeded, but the user chose the database {0} which is not pulled and he doesn't have internet");
            }
            else
            {
                await InitLoginAsync(user, company, username, password).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Looks up the offline Rollbar output logger whose folder matches folderPath and gives it
        /// a new access token; when no such logger is registered, nothing changes.
        /// </summary>
        private void UpdateCustomOutputLogger(LogOptions logOptions, string folderPath, string accessToken)
        {
            var rollbarLogger = logOptions.GetOutputLogger(folderPath, (loggers, folderPath) => loggers.FirstOrDefault(logger =>
                 logger is RollbarOfflineOutputLogger rollbarLogger && rollbarLogger.FolderPath == folderPath)) as RollbarOfflineOutputLogger;
            if (rollbarLogger != null)
            {
                rollbarLogger.UpdateAccessToken(accessToken);
            }
        }

        /// <summary>
        /// Try to connect with the login and pull the user document
        /// </summary>
        private async Task InitLoginAsync(User temporaryUser, string companyId, string username, string password)
        {
            UpdateCustomOutputLogger(Logger.LogOptions, FolderConstants.LimitedRollbarFolderPath, PeakConstants.Rollbar.LimitedAccessToken);
            UpdateCustomOutputLogger(Logger.LogOptions, FolderConstants.RollbarFolderPath, PeakConstants.Rollbar.AccessToken);
            UpdateCustomOutputLogger(Park.InternalLogOptions, FolderConstants.RollbarInternalFolderPath, PeakConstants.Rollbar.AccessToken);

            // Only a RefreshableCredentials instance is disposed before being replaced;
            // StaticCredentials from a demo login are simply overwritten.
            if (ApplicationProvider.Instance.RefreshableCredentials is RefreshableCredentials currentCredentials)
            {
                currentCredentials.Dispose();
            }
            if (username == "demo.reviewer" && password == "DEMO_PASSWORD_PLACEHOLDER")
            {
                ApplicationProvider.Instance.RefreshableCredentials = new StaticCredentials("couch.demo.reviewer", "COUCH_PASSWORD_PLACEHOLDER");
            }
            else
            {
                // Credentials are bound to the chosen company and must be installed before SetupDB
                // and the SSO gate, because later pulls read them from ApplicationProvider.
                ApplicationProvider.Instance.RefreshableCredentials = new RefreshableCredentials(username, password, companyId);
                global::Obberio.AI.AiClient.Instance.Credentials = new StaticCredentials(username, password);
                global::Obberio.AI.AiClient.Instance.CompanyId = companyId;
            }

            SetupDB(companyId);
            SettingsManager.SaveMigratedCompanyId(companyId);

            ApplicationProvider.Instance.InitializeFeatureFlags();

            // Skip SSO gate and license validation during tests
            if (!(username == "demo.reviewer" && password == "DEMO_PASSWORD_PLACEHOLDER"))
            {
                // The SSO gate runs before the licence check; each reports its own failure, so
                // this method returns without raising anything more.
                if (!await ExecuteSsoGateAsync(temporaryUser, SsoConfigurationsFromLoginResponse).ConfigureAwait(false))
                {
                    return;
                }

                // On an invalid licence, ValidateLicenseAsync posts the alert and this line posts
                // LoginFailed, so the alert is queued on the UI thread first.
                if (!await ValidateLicenseAsync(temporaryUser, companyId).ConfigureAwait(false))
                {
                    UIThreadHandler.Post(() => LoginFailed.Execute());
                    return;
                }
            }

            ChangeIdleTimer(false);

            ReportProgress.Execute(0, false, Resources.LoadingDocuments);
            ChangeProgressBarState.Execute(State.ProgressBar);

            // The callback lets LoginSuccessful handlers report a later failure, which shows the
            // alert and restores the normal state on the UI thread.
            LoginEventArgs attempt = new LoginEventArgs(errorMessage =>
            {
                OnLoginFailed(errorMessage);
                UIThreadHandler.Post(() => ChangeProgressBarState.Execute(State.Normal));
            });

            User user = null;
            if (username == "demo.reviewer" && password == "DEMO_PASSWORD_PLACEHOLDER")
            {
                // For tests, skip local user retrieval
                user = temporaryUser;
            }
            else
            {
                try
                {
                    // When the user is missing locally (Peek throws), the user document is pulled
                    // but the attempt still fails: a failed pull reports a website error, a
                    // successful one asks for an application restart.
                    user = LocalUserManager.Peek(username);
                }
                catch (Exception)
                {
                    try
                    {
                        // If the user doesn't exist in local database,
                        // we explicitely pull it before trying to login
                        await PullUserAsync(temporaryUser).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        OnLoginFailed(Resources.WebsiteError);
                        ChangeProgressBarState.Execute(State.Normal);
                        return;
                    }

                    OnLoginFailed(Resources.RestartTheApplication);
                    ChangeProgressBarState.Execute(State.Normal);
                    return;
                }
            }

            if (user == null)
            {
                // True when the login targets a database other than the user's own, e.g. a nest
                // user entering RegroupmentId or a regroupment user choosing a site.
                var isRegroupmentUserLoggingIntoSite = companyId != temporaryUser.DatabaseId;
                var company = CommonDatabaseManager.GetCompany(companyId);
                // Don't attempt to pull from CouchDB a 2nd time if the site can already be found in the CommonDB and it
                // is not a regroupment user. Pulling from CouchDB will overwrite documents locally the user may have changed
                // but not yet uploaded to CouchDB (i.e. profile image). Pull only if the site does not exist in the CommonDB
                // or if a regroupment user wants to login into a site, always pull latest data to get all users in this site.
                if (company == null || isRegroupmentUserLoggingIntoSite)
                {
                    // When the company already exists in the common database and this is not a
                    // regroupment login, no pull happens and attempt.IsSuccessful keeps whatever
                    // value the LoginEventArgs started with.
                    await CommonDatabaseManager.FirstPullAsync(companyId).ConfigureAwait(false);
                    company = CommonDatabaseManager.GetCompany(companyId);
                    attempt.IsSuccessful = company != null;
                }

                if (attempt.IsSuccessful)
                {
                    await PullUserAsync(temporaryUser).ConfigureAwait(false);
                    // A regroupment user switching sites refreshes the local user manager so users
                    // pulled for this site become visible before Get.
                    if (isRegroupmentUserLoggingIntoSite)
                        LocalUserManager.Refresh();

                    user = LocalUserManager.Get(username);

                    if (user == null)
                    {
                        attempt.IsSuccessful = false;
                    }
                }
            }

            ReportProgress.Execute(0.05f, true, null);

            if (attempt.IsSuccessful)
            {
                // The comparisons must run before the Save calls below, otherwise both flags would
                // always be true.
                IsSameUserAsLastLogin = SettingsManager.GetLastUsedUsername() == username;
                IsSameDatabaseAsLastLogin = SettingsManager.GetLastUsedDatabase() == companyId;

                SettingsManager.SaveLastUsedUsername(username);
                SettingsManager.SavePassword(password);
                SettingsManager.SaveLastUsedDatabase(companyId);

                // The session monitor starts only when the SSO gate produced an authenticator, but
                // the gate is marked settled for every successful login.
                if (SsoAuthenticatorForMonitor != null)
                {
                    await ApplicationProvider.Instance.StartSsoSessionMonitorAsync(SsoAuthenticatorForMonitor).ConfigureAwait(false);
                }
                ApplicationProvider.Instance.IsSsoGateSettled = true;

                LoginSuccessful.Execute(user, companyId, attempt);
            }
            else
            {
                OnLoginFailed(Resources.ConnectionLost);
                ChangeProgressBarState.Execute(State.Normal);
            }

            ChangeIdleTimer(true);
        }

        private void ChangeIdleTimer(bool enabled)
        {
        }

        private async Task<bool> ExecuteSsoGateAsync(User temporaryUser, SsoConfigurations ssoConfigurations)
        {
            // The gate gets a factory for building an authenticator per user and database, plus
            // the two single-document pull helpers used to refresh SSO configurations and the
            // user.
            var gate = new SsoLoginGate(
            (user, localDatabase) => new SsoAuthenticator(user, new SsoTokenStore(), new SsoBrowser(), localDatabase),
            PullSsoConfigurationsAsync,
                PullUserAsync);
            var gateResult = await gate.RunAsync(temporaryUser, ssoConfigurations).ConfigureAwait(false);
            switch (gateResult.Outcome)
            {
                case SsoGateOutcome.Proceed:
                    SsoAuthenticatorForMonitor = gateResult.AuthenticatorForMonitor;
                    return true;
                // A cancelled gate raises LoginFailed without an alert; any other non-proceed
                // outcome shows the gate's error message.
                case SsoGateOutcome.Cancelled:
                    UIThreadHandler.Post(() => LoginFailed.Execute());
                    return false;
                default:
                    OnLoginFailed(gateResult.ErrorMessage);
                    return false;
            }
        }

        /// <summary>
        /// Switches licensing to this user and company before asking whether the app may be used;
        /// any answer other than Valid blocks the login.
        /// </summary>
        private async Task<bool> ValidateLicenseAsync(User user, string companyId)
        {
            Licensing.ChangeUser(user, companyId);
            var result = await Licensing.CanUseTheAppAsync(true).ConfigureAwait(false);
            if (result != Licensing.Response.Valid)
            {
                try
                {
                    // Before refusing the login, local data is pushed to the cloud; offline and
                    // authentication errors are ignored silently, others are logged, and the
                    // refusal happens either way.
                    await Park.Sync.OneShot.PushAsync(ParkHelper.Instance.GetCloudDatabaseUri(companyId), ApplicationProvider.Instance.RefreshableCredentials).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (!ex.IsDueToOffline() && !ex.IsDueToAuthentication())
                    {
                        Park.Log("An error occurred while trying to push the data after a force logout", ex);
                    }
                }

                UIThreadHandler.Post(() => ShowLoginFailedAlert(Resources.LicenseError, Licensing.GetErrorMessage(result)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uploads the user's company database file in chunks instead of logging in. The database
        /// is unloaded and its unload awaited first, so the .db file is not in use while it is
        /// read.
        /// </summary>
        private void UploadLocalDatabase(User user, string username, string password)
        {
            ChangeProgressBarState.Execute(State.ProgressBar);
            ReportProgress.Execute(0, false, Resources.PreparingToUploadDatabase);

            var progress = new Progress<(int current, int total)>(t =>
            {
                // Reports current/total as a fraction, e.g. chunk 3 of 12 gives 0.25; with a total
                // of 0 the double division yields NaN (0/0) instead of throwing.
                ReportProgress.Execute((float)(1.0 * t.current / t.total), true, Resources.UploadingDatabaseToServer);
            });

            UIThreadHandler.PostAsync(async () =>
            {
                try
                {
                    var companyId = user.DatabaseId;
                    var db = ParkHelper.Instance.GetLocalCompanyDatabase(companyId);
                    var companyDatabaseFileName = $"{db.Name}.db";
                    var databaseFilePath = Path.Combine(Park.Databases.GetDatabaseFolderPath(), db.Name, companyDatabaseFileName);

                    LocalUserManager.UnloadDatabase(companyId, db);
                    await ParkHelper.Instance.WaitForDatabaseUnloadAsync(db.Name).ConfigureAwait(false);
                    await DbUploader.UploadFileInChunksAsync(databaseFilePath, PeakConstants.WebSiteUri.DbUploaderCheckChunk.AbsoluteUri, PeakConstants.WebSiteUri.DbUploaderUploadChunk.AbsoluteUri, companyId, Licensing.DeviceId, username, password, progress).ConfigureAwait(false);
                    // A finished upload is reported through the failure path with a Warning title,
                    // so listeners still receive LoginFailed; finally always restores the normal
                    // progress state.
                    OnLoginFailed(Resources.Warning, Resources.UploadCompleted);
                }
                catch (Exception ex)
                {
                    OnLoginFailed(ex.Message);
                }
                finally
                {
                    ChangeProgressBarState.Execute(State.Normal);
                }
            });
        }

        private void OnLoginFailed()
        {
            OnLoginFailed(Resources.TheLoginInformationIsNotValid);
        }

        private void OnLoginFailed(string message)
        {
            OnLoginFailed(Resources.Error, message);
        }

        private void OnLoginFailed(string title, string message)
        {
            // Stopping the SSO monitor is not awaited; the continuation only logs when that stop
            // faults.
            ApplicationProvider.Instance.StopSsoSessionMonitorAsync().ContinueWith(
                task => Logger.Log("OnLoginFailed: SsoSessionMonitor.StopAsync failed", task.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
            // MessageBox.Show blocks until the user closes the alert, so LoginFailed is raised
            // only after the message has been dismissed.
            UIThreadHandler.Post(() =>
            {
                ShowLoginFailedAlert(title, message);
                LoginFailed.Execute();
            });
        }

        private void ShowLoginFailedAlert(string title, string message)
        {
            System.Windows.MessageBox.Show(message, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        public void Dispose()
        {
            // Setting the events to null drops every subscriber, so this flow no longer holds
            // references to its listeners.
            ReportProgress = null;
            ChangeProgressBarState = null;
            LoginSuccessful = null;
            LoginFailed = null;
            CloseKeyboard = null;
        }
    }
}
