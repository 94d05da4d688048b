/*
 * Holds the application-wide singleton that sets up logging, global exception handlers and the
 * video library at startup. On login it picks a workspace manager, starts replication and file
 * replicators, registers views with a SyncManager, and starts sync checkers and a background
 * refresh loop; Logout stops them again. The refresh loop and the pause/resume methods share
 * IsRefreshingWorkspaceLock, a pause counter and two flags, so callers can suspend refreshes and
 * wait for a running one to finish. Several BlockRefresh dictionaries map keys to timestamps, and
 * each refresh pass drops entries that are at least one minute old.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using FeatureFlags;
using LibVLCSharp.Shared;
using Newtonsoft.Json;
using Obberio.Models;
using Obberio.AI;
using Obberio.Draft;
using Obberio.FileReplication;
using Obberio.Models.Link;
using Obberio.Models.Planification;
using Obberio.Properties;
using Obberio.Rendering;
using Obberio.Synchronization;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.Http;
using Peak.Tools.Serialization;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Peak.Tools.Logger.Outputs;
using Peak.Tools.Reachable;
using Peak.Tools.Tracker;
using UIUtilities;
using UIUtilities.Ai;
using ParkFramework;
using ParkFramework.Models;
using ParkFramework.NoSql;
using Obberio.Sso;
using LogLevel = Peak.Tools.Logger.Models.LogLevel;
using Media = Peak.Tools.Media;

namespace Obberio
{
  /// <summary>
  /// Singleton reached through Instance; the private constructor means _instance is the only object
  /// of this type.
  /// </summary>
  public class ApplicationProvider : ApplicationProviderBase
  {
    #region Constructors

    /// <summary>
    /// Every lock object is created here because the lock properties are get-only, and LoginAsync,
    /// the refresh worker and PauseRefresh lock on them from the first call.
    /// RunObberioInDraftRecoveryMode is get-only, so this false is its value for the life of the
    /// instance.
    /// </summary>
    private ApplicationProvider()
    {
      this.IsRefreshingWorkspaceLock = new object();
      this.BlockRefreshTemplateLock = new object();
      this.BlockRefreshFormModelLock = new object();
      this.BlockRefreshReminderLock = new object();
      this.BlockRefreshLinkRevisionLock = new object();

      this.RunObberioInDraftRecoveryMode = false;
    }

    /// <summary>
    /// The refresh worker raises ForceLogoutLicensing when the licensing check is not Valid, and
    /// ForceLogoutLostSite when the user has no authorized company left.
    /// ForceLogoutWrongCredentials is forwarded from the credentials and from the workspace
    /// manager.
    /// </summary>
    public event Action<Licensing.Response>? ForceLogoutLicensing;
    public event Action? ForceLogoutWrongCredentials;
    public event Action? ForceLogoutLostSite;
    /// <summary>
    /// Raised only through RaiseSsoSessionReAuthRequired, with a message taken from resources.
    /// </summary>
    public event Action<string>? SsoSessionReAuthRequired;

      #endregion Constructors

      #region Properties

      public static ApplicationProvider Instance => _instance;

    /// <summary>
    /// Created in Init; writes user-interaction debug messages to a file under the Debug folder.
    /// </summary>
    public static FileCustomTrackerOutput FileCustomTrackerOutput
    {
      get;
      private set;
    }

    /// <summary>
    /// Single-slot async semaphore, static, that serializes starting and stopping the monitor so
    /// two callers can never both swap SsoSessionMonitor at once.
    /// </summary>
    private static SemaphoreSlim SsoMonitorSwapLock { get; } = new SemaphoreSlim(1, 1);

    #region ReplicationProperties

    /// <summary>
    /// Built in LoginAsync only for non-nest users; Logout disposes it and sets it to null.
    /// </summary>
    private FileReplicatorComposite FileReplicators
    {
      get;
      set;
    }

    /// <summary>
    /// Created on login for every user except the one fixed username that gets built-in
    /// configurations.
    /// </summary>
    private LogoFileReplicator LogoPull
    {
      get;
      set;
    }

    /// <summary>
    /// Replaced on each StartSyncCheckers call; cancelling it ends every RunSyncChecker loop that
    /// holds its token.
    /// </summary>
    private CancellationTokenSource SyncCheckersCancellationTokenSource
    {
      get;
      set;
    }

    /// <summary>
    /// Continuous pull of the feature-flags document, created in StartSync and disposed by
    /// StopAllReplications and Logout.
    /// </summary>
    private ISynchronization FeatureFlagsPull
    {
      get;
      set;
    }

    /// <summary>
    /// Continuous pull of the SSO configurations document into the user's local company database.
    /// </summary>
    private ISynchronization SsoConfigurationsPull
    {
      get;
      set;
    }

    #endregion ReplicationProperties

    /// <summary>
    /// Points to either NestWorkspaceManager or StandardWorkspaceManager, chosen again on each
    /// login.
    /// </summary>
    public IWorkspaceManager CurrentWorkspaceManager
    {
      get;
      internal set;
    }

    /// <summary>
    /// Created once on the UI thread and reused by later nest-user logins until Dispose.
    /// </summary>
    private IWorkspaceManager NestWorkspaceManager
    {
      get;
      set;
    }

    /// <summary>
    /// Created once on the UI thread and reused by later non-nest logins until Dispose.
    /// </summary>
    private IStandardWorkspaceManager StandardWorkspaceManager
    {
      get;
      set;
    }

    /// <summary>
    /// Set by PauseRefresh and cleared only when BlockRefreshSemaphore returns to zero; the worker
    /// reads it under IsRefreshingWorkspaceLock.
    /// </summary>
    private bool SuspendRefreshWorker
    {
      get;
      set;
    }

    /// <summary>
    /// Set to false just before the worker starts and to true by Logout; the worker checks it after
    /// its delay and after each step that may force a logout.
    /// </summary>
    private bool RefreshWorkerCancellationPending
    {
      get;
      set;
    }

    /// <summary>
    /// Created on each login so Logout can cancel a running archive purge.
    /// </summary>
    private CancellationTokenSource PurgeOldArchiveDocumentsCancellationTokenSource
    {
      get;
      set;
    }

    /// <summary>
    /// Count of PauseRefresh calls not yet matched by ResumeRefresh; for example, two pauses and
    /// one resume leave 1, so the worker stays suspended.
    /// </summary>
    public int BlockRefreshSemaphore
    {
      get;
      set;
    }

    /// <summary>
    /// True only while the worker prunes the BlockRefresh dictionaries and runs Refresh;
    /// WaitUntilNotRefreshingAsync polls it.
    /// </summary>
    private bool IsRefreshingWorkspace
    {
      get;
      set;
    }

    private object IsRefreshingWorkspaceLock
    {
      get;
      set;
    }

    /// <summary>
    /// A new manager is made on each login; Logout sets it to null, which is why the checkpoint
    /// handler and StopAllReplications check for null.
    /// </summary>
    public SyncManager SyncManager
    {
      get;
      private set;
    }

    public bool IsOnline
    {
      get
      {
        // No company yet means no cloud database to probe.
        if(Instance.CurrentWorkspaceManager.CompanyId.IsNullOrEmpty())
        {
          return false;
        }

        return Reachability.IsUriReachable(ParkHelper.Instance.GetCloudDatabaseUri(Instance.CurrentWorkspaceManager.CompanyId));
      }
    }

    /// <summary>
    /// Taken from the configurations at login; chooses the storage used for logo and login images.
    /// </summary>
    public string CloudFileStorageSystem
    {
      get;
      private set;
    }

    /// <summary>
    /// Recreated empty under BlockRefreshFormModelLock on each login; the worker removes entries
    /// whose time is one minute old or more.
    /// </summary>
    public Dictionary<string, DateTime> BlockRefreshFormModels
    {
      get;
      private set;
    }

    /// <summary>
    /// Shares BlockRefreshTemplateLock with BlockRefreshRemovedTemplates; both are cleared together
    /// at login.
    /// </summary>
    public Dictionary<string, DateTime> BlockRefreshAddedTemplates
    {
      get;
      private set;
    }

    public Dictionary<string, DateTime> BlockRefreshRemovedTemplates
    {
      get;
      private set;
    }

    /// <summary>
    /// Guarded by BlockRefreshReminderLock and pruned on the same one-minute rule.
    /// </summary>
    public Dictionary<string, DateTime> BlockRefreshReminders
    {
      get;
      private set;
    }

    /// <summary>
    /// Keyed by Guid rather than string; guarded by BlockRefreshLinkRevisionLock.
    /// </summary>
    public Dictionary<Guid, DateTime> BlockRefreshLinkRevisions
    {
      get;
      private set;
    }

    /// <summary>
    /// Code that touches a BlockRefresh dictionary locks the matching object, as LoginAsync and
    /// LockAndRemove do here.
    /// </summary>
    public object BlockRefreshTemplateLock
    {
      get;
    }

    public object BlockRefreshFormModelLock
    {
      get;
    }

    public object BlockRefreshReminderLock
    {
      get;
    }

    public object BlockRefreshLinkRevisionLock
    {
      get;
    }

    public bool RunObberioInDraftRecoveryMode
    {
      get;
    }

    /// <summary>
    /// Created at the end of Init, after Core.Initialize has located the native library.
    /// </summary>
    public LibVLC LibVlc { get; set; }

    /// <summary>
    /// Replaced or cleared only while SsoMonitorSwapLock is held; null when no monitor is running.
    /// </summary>
    public SsoSessionMonitor SsoSessionMonitor { get; private set; }

    /// <summary>
    /// Reset to false by Logout; HandleSsoConfigurationsReplicated only asks for re-authentication
    /// while it is true.
    /// </summary>
    internal bool IsSsoGateSettled { get; set; }

    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Shared by the monitor's failure handler and by HandleSsoConfigurationsReplicated, so both
    /// reach subscribers through the same event.
    /// </summary>
    internal void RaiseSsoSessionReAuthRequired(string message)
    {
      SsoSessionReAuthRequired.Execute(message);
    }

    /// <summary>
    /// Stops any current monitor before creating the new one, so at most one monitor runs at a
    /// time. Its SsoReAuthFailed is mapped to the session-expired message.
    /// </summary>
    internal async Task StartSsoSessionMonitorAsync(ISsoAuthenticator ssoAuthenticator)
    {
      // The release in finally keeps the semaphore from staying taken when StopAsync or Start
      // throws.
      await SsoMonitorSwapLock.WaitAsync().ConfigureAwait(continueOnCapturedContext: false); try
      {
        if(SsoSessionMonitor != null)
        {
          await SsoSessionMonitor.StopAsync().ConfigureAwait(continueOnCapturedContext: false);
        }

        SsoSessionMonitor = new SsoSessionMonitor(ssoAuthenticator);
        SsoSessionMonitor.SsoReAuthFailed += () => RaiseSsoSessionReAuthRequired(Properties.Resources.SsoSessionExpiredMessage);
        SsoSessionMonitor.Start();
      }
      finally
      {
        SsoMonitorSwapLock.Release();
      }
    }

    /// <summary>
    /// Calling this twice is harmless: the second call finds the monitor already null.
    /// </summary>
    internal async Task StopSsoSessionMonitorAsync()
    {
      await SsoMonitorSwapLock.WaitAsync().ConfigureAwait(continueOnCapturedContext: false); try
      {
        if(SsoSessionMonitor != null)
        {
          await SsoSessionMonitor.StopAsync().ConfigureAwait(continueOnCapturedContext: false);
          SsoSessionMonitor = null;
        }
      }
      finally
      {
        SsoMonitorSwapLock.Release();
      }
    }

    /// <summary>
    /// Configures both loggers and their header details, installs global exception handlers,
    /// records device information, sets up error-reporting outputs, the interaction tracker and
    /// localization, sets the HTTP user agent, then loads the video library.
    /// </summary>
    public void Init()
    {
      Loader.LoadSerializationTools();
      Logger.LogOptions.Level = LogLevel.Information;
      // The hardware header and the not-logged-in header are both added now; LoginAsync swaps the
      // not-logged-in one for user details.
      Logger.LogOptions.HeaderDetails += this.AddHeaderHardwareSoftwareInfo;
      
      ParkFramework.Park.InternalLogOptions.Level = LogLevel.Warning;
      ParkFramework.Park.InternalLogOptions.HeaderDetails += this.AddHeaderHardwareSoftwareInfo;

      Logger.LogOptions.HeaderDetails += this.AddNotLoggedInUserInfo;
      ParkFramework.Park.InternalLogOptions.HeaderDetails += this.AddNotLoggedInUserInfo;

      TaskScheduler.UnobservedTaskException += (s, e) =>
      {
        //This exception are highly likely due to lossing the network connection amid an operation
        //There is nothing useful we could do with them at this level except for flooding the logs
        if(!e.Exception!.IsDueToOffline(true) && !e.Exception!.IsDueToKilledHttpRequest())
        {
          ParkFramework.Park.Log(e.Exception!);
        }

        // Called in every case, including logged ones, so no unobserved task exception escalates.
        e.SetObserved();
      };

      // Only logs; it does not stop the process from ending.
      AppDomain.CurrentDomain.UnhandledException += (s, e) =>
      {
        var unhandledException = (Exception)e.ExceptionObject;

        string message = unhandledException.Message;

        ParkFramework.Park.Log(message, unhandledException);
      };

      // Device data must exist before the header callback below reads it to build the user-agent
      // details.
      DeviceHardware.InitDevice();
      DeviceHardware.InitVersions<ApplicationProvider>();

      // Replaces the output sources of both loggers with custom outputs.
      CreateRollbarOutputLogger();

      // The file name carries the month, day, hour and minute of startup, so launches in different
      // minutes write to different files.
      FileCustomTrackerOutput = new FileCustomTrackerOutput(System.IO.Path.Combine(FolderConstants.PaperlessMainFolder, "Debug", $"UserInteractionDebugLog_{DateTimeOffset.Now:MMMdd_HHmm}.txt"));

      UIThreadHandler.UserInteractionChanged += userInteractionEnabled =>
      {
        FileCustomTrackerOutput.Print($"Changed UserInteractionEnabled to {userInteractionEnabled}");
      };
      UIThreadHandler.AsyncUserInteractionCalled += userInteractionEnabled =>
      {
        FileCustomTrackerOutput.Print($"{userInteractionEnabled} in Async task call");
      };
      UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage += message =>
      {
        FileCustomTrackerOutput.Print(message);
      };

      LocalizationSystem.Reset();
      ParkFramework.Park.Log($"Language set: {LocalizationSystem.Language}");

      // Reuses the log-header callback to fill the same hardware and version details into the HTTP
      // user agent.
      var customDetails = new Dictionary<string, string?>();

      AddHeaderHardwareSoftwareInfo(customDetails);

      PeakHttpClient.CustomUserAgent.SetDetail("UserAgentType", "Windows");
      PeakHttpClient.CustomUserAgent.SetDetails(customDetails);

      //Initialize Video lib
      var libvlcRootPath = System.IO.Path.Combine(AppContext.BaseDirectory, "libvlc");
      // The win-x64 subfolder is used when it exists; otherwise the libvlc root folder is passed
      // to Core.Initialize.
      var winX64Path = System.IO.Path.Combine(AppContext.BaseDirectory, "libvlc", "win-x64");

      Core.Initialize(System.IO.Directory.Exists(winX64Path) ? winX64Path : libvlcRootPath);

      // Must follow Core.Initialize, which points LibVLCSharp at the native files.
      LibVlc = new LibVLC(); //Load native libvlc library
    }

    /// <summary>
    /// Resets the BlockRefresh state, picks configurations and a workspace manager, switches log
    /// headers to user details and loads content. For most users it then starts file replication,
    /// sync, the checkpoint listener, the refresh worker and the archive purge. When no
    /// configurations are found it calls OnLoginFail and stops early.
    /// </summary>
    public async Task LoginAsync(User user, string companyId, LoginEventArgs attempt, IWorkspaceManagerFactory factory, Action<float> reportProgress)
    {
      if(RefreshableCredentials is RefreshableCredentials refreshableCredentials)
      {
        // Adds the delegate the event holds right now, so handlers subscribed to
        // ForceLogoutWrongCredentials after this point are not reached through this path.
        refreshableCredentials.ReceivedUnauthorized += ForceLogoutWrongCredentials;
      }

      // Each dictionary is replaced under its own lock so it never changes while LockAndRemove is
      // pruning it.
      lock(BlockRefreshFormModelLock)
      {
        BlockRefreshFormModels = new Dictionary<string, DateTime>();
      }

      lock(BlockRefreshTemplateLock)
      {
        BlockRefreshAddedTemplates = new Dictionary<string, DateTime>();
        BlockRefreshRemovedTemplates = new Dictionary<string, DateTime>();
      }

      lock(BlockRefreshReminderLock)
      {
        BlockRefreshReminders = new Dictionary<string, DateTime>();
      }

      lock(BlockRefreshLinkRevisionLock)
      {
        BlockRefreshLinkRevisions = new Dictionary<Guid, DateTime>();
      }

      // A new manager per login, replacing the one Logout disposed.
      SyncManager = new SyncManager();

      PeakHttpClient.CustomUserAgent.SetDetail("CompanyId", companyId);
      PeakHttpClient.CustomUserAgent.SetDetail("Username", user.Username);
      PeakHttpClient.CustomUserAgent.SetDetail("UserLinkId", user.LinkId);

      ParkFramework.Park.Log("The user [" + user.Username + "] has login successfully");

      // Progress starts at 0.05, and each 500 ms wait on a still-blocked workspace adds 0.01;
      // three waits report 0.06, 0.07 and 0.08.
      var startingProgress = 0.05f;
      reportProgress(startingProgress);

      //In case previously a workspaceManager was block it is unblocked here
      if(CurrentWorkspaceManager != null)
      {
        // Waits with no time limit until the previous workspace is no longer blocked.
        while(CurrentWorkspaceManager.WorkspaceBlocked)
        {
          await Task.Delay(500).ConfigureAwait(false);
          startingProgress += 0.01f;
          reportProgress(startingProgress);
        }
      }

      Configurations? configurations;

      // One fixed username gets built-in configurations and no fetch; later the same name skips
      // logo and image replication, view registration, sync, the refresh worker and the purges.
      if(user.Username == "john.smith")
      {
        configurations = new Configurations
        {
          CompanyName = "App Store",
          Language = "en",
          TimeZoneId = "America/Montreal",
          CloudFileStorageSystem = "dropbox"
        };
      }
      else
      {
        configurations = await SetLanguageAndTimeFormatAsync(user, companyId).ConfigureAwait(continueOnCapturedContext: false);
      }

      // Configurations come back null when there is no local copy and the pull found none, for
      // example offline on a first login.
      if(configurations == null)
      {
        attempt.OnLoginFail();
        return;
      }

      Media.VideoBitRate = configurations.VideoBitRate;

      // Wires AI access after configurations exist, because CanUseAi reads the configurations
      // document on each call.
      SetupAi();

      CloudFileStorageSystem = configurations.CloudFileStorageSystem;
      if(user.IsNestUser)
      {
        if(NestWorkspaceManager == null)
        {
          // Built on the UI thread through Post and kept for later logins.
          NestWorkspaceManager = UIThreadHandler.Post<IWorkspaceManager>(() => factory.CreateNestWorkspace(user, companyId));
        }

        CurrentWorkspaceManager = NestWorkspaceManager;
      }
      else
      {
        if(StandardWorkspaceManager == null)
        {
          StandardWorkspaceManager = UIThreadHandler.Post<IStandardWorkspaceManager>(() => factory.CreateStandardWorkspace(user, companyId));
        }

        // The change-company button shows only for a regroupment user with more than one company.
        StandardWorkspaceManager.UpdateChangeCompanyButtonVisibility(!user.IsNestUser && user.IsRegroupment && user.Companies.Count > 1);

        CurrentWorkspaceManager = StandardWorkspaceManager;
      }
      CurrentWorkspaceManager.HasAccessToArchives = configurations.HasAccessToArchives;
      CurrentWorkspaceManager.ImportationConfiguration = configurations.ImportationConfiguration;

      CurrentWorkspaceManager.ForceLogoutWrongCredentials += ForceLogoutWrongCredentials;
      CurrentWorkspaceManager.ForceLogoutLostSite += ForceLogoutLostSite;

      CurrentWorkspaceManager.Configurations = configurations;
      CurrentWorkspaceManager.ChangeUserTo(user, companyId);
      CurrentWorkspaceManager.ScrollToBeginning();

      // The not-logged-in header is removed before the user header is added, because both write
      // Username and CompanyId keys.
      Logger.LogOptions.HeaderDetails -= this.AddNotLoggedInUserInfo;
      ParkFramework.Park.InternalLogOptions.HeaderDetails -= this.AddNotLoggedInUserInfo;

      // AddHeaderUserInformation reads CurrentWorkspaceManager.User, so it is attached only after
      // ChangeUserTo above.
      Logger.LogOptions.HeaderDetails += this.AddHeaderUserInformation;
      ParkFramework.Park.InternalLogOptions.HeaderDetails += this.AddHeaderUserInformation;

      CurrentWorkspaceManager.LoadWorkspaceContent(reportProgress);

      if(!user.IsNestUser)
      {
        var fileReplicators = new List<FileReplicator>();

        // These replicators always use azure storage, whatever CloudFileStorageSystem holds.
        var cloudFileStorage = ParkHelper.Instance.GetStorage("azure", RefreshableCredentials, companyId);
        {
          var pullExternalLinksFileReplicator = new PullExternalLinksFileReplicator(cloudFileStorage, RefreshableCredentials, companyId, CommonDatabaseManager.AccessibleDatabaseIds);
          // Runs before the replicator is registered or started.
          pullExternalLinksFileReplicator.MigrateExternalLinkFileName();
          SyncManager.Register("ExternalLinkPull", pullExternalLinksFileReplicator);
          fileReplicators.Add(pullExternalLinksFileReplicator);

          var pushExternalLinksFileReplicator = new PushExternalLinksFileReplicator(cloudFileStorage, companyId);
          SyncManager.Register("ExternalLinkPush", pushExternalLinksFileReplicator);
          fileReplicators.Add(pushExternalLinksFileReplicator);

          var pullFormAttachmentsFileReplicator = new PullFormAttachmentsFileReplicator(cloudFileStorage, RefreshableCredentials, companyId);
          SyncManager.Register("FormImagesPull", pullFormAttachmentsFileReplicator);
          fileReplicators.Add(pullFormAttachmentsFileReplicator);

          var pushFormAttachmentsFileReplicator = new PushFormAttachmentsFileReplicator(cloudFileStorage, companyId);
          SyncManager.Register("FormImagesPush", pushFormAttachmentsFileReplicator);
          fileReplicators.Add(pushFormAttachmentsFileReplicator);

          // The cleaning replicator runs inside the composite but is not registered with
          // SyncManager.
          fileReplicators.Add(new CleanFormAttachmentsFileReplicator(companyId));

          this.FileReplicators = new FileReplicatorComposite(fileReplicators);

          // Starts continuous replication for every replicator gathered above.
          this.FileReplicators.StartContinuousReplication();
        }
      }
      else
      {
        // Nest users get no file replicators; their reminders are refreshed once here.
        CurrentWorkspaceManager.RefreshReminders();
      }
      
      if(user.Username != "john.smith")
      {
        this.LogoPull = new LogoFileReplicator(
          ParkHelper.Instance.GetStorage(
            this.CloudFileStorageSystem, 
            this.RefreshableCredentials, 
            companyId, 
            this.CurrentWorkspaceManager.User.LinkId),
          companyId);

        // The logo copy is fired once and not awaited, and neither are the two image replications
        // after it; their results are not checked here.
        this.LogoPull.ReplicateOneShotAsync();
        _ = new LoginImagesFileReplicator(ParkHelper.Instance.GetStorage(this.CloudFileStorageSystem, this.RefreshableCredentials, companyId)).ReplicateOneShotAsync();
        _ = new CommonLoginImagesFileReplicator(ParkHelper.Instance.GetCommonAzureStorage(this.RefreshableCredentials)).ReplicateOneShotAsync();

        // Registers the local views with SyncManager under their own names.
        SyncManager.Register(ViewContainer.FormsLite.Name, ViewContainer.FormsLite);
        SyncManager.Register(ViewContainer.FormsLiteByIsArchivedAndTemplateId.Name, ViewContainer.FormsLiteByIsArchivedAndTemplateId);
        SyncManager.Register(ViewContainer.FormsLiteByIsArchivedAndUserTags.Name, ViewContainer.FormsLiteByIsArchivedAndUserTags);
        SyncManager.Register(ViewContainer.ArchivedFormsLiteByFormDate.Name, ViewContainer.ArchivedFormsLiteByFormDate);
        SyncManager.Register(ViewContainer.TemplatesLite.Name, ViewContainer.TemplatesLite);
        SyncManager.Register(ViewContainer.TemplatesExternalLinkPathByType.Name, ViewContainer.TemplatesExternalLinkPathByType);
        SyncManager.Register(ViewContainer.FormsExternalLinkPathByType.Name, ViewContainer.FormsExternalLinkPathByType);
        SyncManager.Register(ViewContainer.FormsImagesPathByIsArchivedAndArchivedDate.Name, ViewContainer.FormsImagesPathByIsArchivedAndArchivedDate);
        SyncManager.Register(ViewContainer.FormImagesToDeleteCandidates.Name, ViewContainer.FormImagesToDeleteCandidates);
        SyncManager.Register(ViewContainer.TemplateTagsByRefLinkWithSignatureRequestedHistoryId.Name, ViewContainer.TemplateTagsByRefLinkWithSignatureRequestedHistoryId);
        SyncManager.Register(ViewContainer.FormTagsByRefLinkWithSignatureRequestedHistoryId.Name, ViewContainer.FormTagsByRefLinkWithSignatureRequestedHistoryId);
        SyncManager.Register(ViewContainer.OnlyHeadLinkRevisionsByHistoryId.Name, ViewContainer.OnlyHeadLinkRevisionsByHistoryId);
        SyncManager.Register(ViewContainer.ExistingTags.Name, ViewContainer.ExistingTags);
        SyncManager.Register(ViewContainer.TaskSchedules.Name, ViewContainer.TaskSchedules);

        // Pulls and pushes start first, then the listener that restarts them when this device's
        // company checkpoint document changes.
        StartSync(companyId);
        await StartLocalCheckpointCouchDbListenerAsync(Instance.CurrentWorkspaceManager.CompanyId, Licensing.DeviceId, HandleLocalCheckpointByCompanyIdChanged);

        //This is started separately because of the simulation
        RefreshWorkerCancellationPending = false;
        PeakTask.Run(() => RefreshWorkspaceManagerAsync(user), ex => ParkFramework.Park.Log(ex));

        //In case of force close of the app
        PeakTask.Run(() => ParkFramework.Park.Compact(PauseRefresh, ResumeRefresh), ex => ParkFramework.Park.Log(ex));

        // Old drafts are kept while drafts are being recovered.
        if(!DraftController.IsRecoveringDocuments)
        {
          ParkHelper.Instance.GetDraftsDatabase().PurgeOldDocuments(Constants.SecondsBeforeTimingOutOnPurgeOldDocuments, Constants.DaysForDocumentsToBeConsideredOld);
        }

        // The token source is created even when the flag is off, so Logout always has something to
        // cancel; the purge checks the flag again itself.
        var feature = true;
        PurgeOldArchiveDocumentsCancellationTokenSource = new CancellationTokenSource();
        if(feature && FeatureFlags.FeatureFlagsManager.Instance.IsFeatureEnabled("LocalArchiveDataSuppressionV2"))
        {
          Task.Run(() =>
          {
            PurgeOldArchiveDocuments(
              companyId,
              RefreshableCredentials,
              PurgeOldArchiveDocumentsCancellationTokenSource.Token);
          });
        }
      }
    }

    /// <summary>
    /// Purges local archived forms that have no pending push, are not open or linked from the open
    /// form, and were last pulled more than TimeBeforePurge ago or never. It works only online and
    /// with the flag on, and looks at no more than 1000 forms per run.
    /// </summary>
    private static void PurgeOldArchiveDocuments(string companyId, IRefreshableCredentials credentials, CancellationToken cancellationToken)
    {
      if(!Reachability.IsUriReachable(PeakConstants.CloudDataUri.Uri) 
         || !FeatureFlags.FeatureFlagsManager.Instance.IsFeatureEnabled("LocalArchiveDataSuppressionV2"))
      {
        return;
      }
      
      var placeHandler = ParkHelper.Instance.GetLocalCompanyDatabase(companyId);
      // Forms found in this map are skipped, so a form that still has documents to push is never
      // purged.
      var remoteDocumentsLastCheckpoints = ParkFramework.Park.GetDocumentsToPush(ParkHelper.Instance.GetRemoteCompanyDatabase(companyId, credentials).DatabaseUri, credentials);
      try
      {
        //Do not use Managed Reference, This is threaded very not safe
        var localArchivedFormsLiteFormDate = ViewContainer.ArchivedFormsLiteByFormDate.Peek(new ViewOptions { Limit = 1000 });

        if(!localArchivedFormsLiteFormDate.Any())
        {
          return;
        }
        // Do not delete any forms belonging to the currently opened workspace
        // because users might have opened archives and then went to sleep
        
        var formModelsToPurge = new List<FormModel>();
        foreach(var formModelLite in localArchivedFormsLiteFormDate)
        {
          // Cancelling returns before any purge, so forms collected so far are kept.
          if(cancellationToken.IsCancellationRequested)
          {
            return;
          }
          var localFormModel = placeHandler.GetDocumentEntity<FormModel>(formModelLite.Id, true);
          var lastPullTime = DatabaseInformations.GetLastPullTime(localFormModel.Id);
          
          if(!remoteDocumentsLastCheckpoints.TryGetValue(formModelLite.Id, out _))
          {
            var currentFormModel = Instance.CurrentWorkspaceManager.CurrentFormModel;

            // The open form and every form it links to are kept, whether or not they are archived.
            if(currentFormModel is null || 
               (currentFormModel.Id != localFormModel.Id  && 
                currentFormModel.FormLinks.All(link => link.Id != localFormModel.Id)))
            {
              if(localFormModel.Entity.IsArchived)
              {
                if(lastPullTime != null)
                {
                  // A form pulled 3 days ago gives 3 days against the 7-day span, the result is
                  // not above zero, so it is kept; one pulled 10 days ago, or with no pull time,
                  // is purged.
                  if(DateTimeOffset.Now.Subtract(lastPullTime.Value)
                    .CompareTo(new TimeSpan(Constants.TimeBeforePurge)) <= 0)
                  {
                    continue;
                  }
                }
                formModelsToPurge.Add(localFormModel.Entity);
              }
            }
          }
        }

        if(!formModelsToPurge.Any())
        {
          return;
        }
        
        placeHandler.Purge(formModelsToPurge);
        // The pull times are removed along with the purged forms so no time is kept for forms that
        // are gone.
        DatabaseInformations.RemovePullTimeById(formModelsToPurge.Select(formModel => formModel.Id));
      }
      catch(Exception ex)
      {
        // Offline failures are dropped without logging; any other failure ends this run after one
        // log entry.
        if(!ex.IsDueToOffline())
        {
          Logger.Log("An error occurred while cleaning archived documents", ex);
        }
      }
    }

    private static class Constants
    {
      //How long to try to purge the old documents
      public const int SecondsBeforeTimingOutOnPurgeOldDocuments = 3;

      //How old documents need to be to delete them
      public const int DaysForDocumentsToBeConsideredOld = 120;

      //7 days, in ticks
      public const long TimeBeforePurge = 6048000000000;
    }

    /// <summary>
    /// Both loggers switch to custom outputs. With either reporting token, the rate limit becomes
    /// 30 for both and the app level Information. The full token adds one offline logger to the
    /// internal log and one to the app log, each in its own folder; the limited token adds a third,
    /// for the app log only. With no token, no custom output is added here.
    /// </summary>
    public void CreateRollbarOutputLogger()
    {
      ParkFramework.Park.InternalLogOptions.OutputSources =
        Logger.LogOptions.OutputSources = OutputSources.Custom;

      var hasRollbarToken = !string.IsNullOrEmpty(PeakConstants.Rollbar.AccessToken);
      var hasRollbarLimitedToken = !string.IsNullOrEmpty(PeakConstants.Rollbar.LimitedAccessToken);
      if(hasRollbarLimitedToken || hasRollbarToken)
      {
        Logger.LogOptions.RateLimit =
          ParkFramework.Park.InternalLogOptions.RateLimit = 30;

        Logger.LogOptions.Level = LogLevel.Information;

        if(hasRollbarToken)
        {
          var offlineOutputLogger = new RollbarOfflineOutputLogger(PeakConstants.Rollbar.AccessToken!,
                                                                   FolderConstants.RollbarInternalFolderPath,
                                                                   isUsingLimitedToken: false);

          ParkFramework.Park.InternalLogOptions.AddCustomOutputLogger(offlineOutputLogger);

          var recoveryOutputLogger = new RollbarOfflineOutputLogger(PeakConstants.Rollbar.AccessToken!,
                                                                    FolderConstants.RollbarFolderPath,
                                                                    isUsingLimitedToken: false);

          Logger.LogOptions.AddCustomOutputLogger(recoveryOutputLogger);
        }

        if(hasRollbarLimitedToken)
        {
          var limitedLoggingOutputLogger = new RollbarOfflineOutputLogger(PeakConstants.Rollbar.LimitedAccessToken!,
                                                                          FolderConstants.LimitedRollbarFolderPath,
                                                                          isUsingLimitedToken: true);

          Logger.LogOptions.AddCustomOutputLogger(limitedLoggingOutputLogger);
        }
      }
    }

    public void InitializeFeatureFlags()
    {
      // If no container exists locally, the current container is kept unchanged.
      var featureFlagsContainer = ParkHelper.Instance.TryGet<FeatureFlagsContainer>(FeatureFlagsContainer.UniqueId);

      if(featureFlagsContainer != null)
      {
        FeatureFlagsManager.Instance.FeatureFlagsContainer = featureFlagsContainer;
      }
    }

    /// <summary>
    /// Runs whenever the SSO configurations document replicates. It does nothing without a user or
    /// for an exempt user. When SSO is enabled, the gate is settled and no monitor is running, it
    /// asks for re-authentication; otherwise it asks an existing monitor to check now.
    /// </summary>
    internal void HandleSsoConfigurationsReplicated()
    {
      if(CurrentWorkspaceManager?.User is null)
      {
        return;
      }

      if(CurrentWorkspaceManager.User.IsSsoExempt)
      {
        return;
      }

      // Read from the local database of the user's DatabaseId, the same database the SSO pull
      // writes to.
      if(ParkHelper.Instance
                   .GetLocalCompanyDatabase(CurrentWorkspaceManager.User.DatabaseId)
                   .TryGet(SsoConfigurations.UniqueId, out SsoConfigurations? ssoConfigurations)
         && ssoConfigurations.SsoEnabled
         && IsSsoGateSettled
         && SsoSessionMonitor is not { IsRunning: true })
      {
        RaiseSsoSessionReAuthRequired(Properties.Resources.SsoNowRequiredMessage);

        return;
      }

      SsoSessionMonitor?.CheckNow();
    }

    public void SetupAi()
    {
      // Both AI users get the same CanUseAi method, which reads the configurations on each call.
      AiClient.Instance.CanUseAi = Renderer.CanUseAi = CanUseAi;
      Renderer.AskAi = AiClient.Instance.AskQuestionsToAiAsync;
    }

    private bool CanUseAi ()
    {
      return ParkFramework.Park.Get<Configurations>(Configurations.UniqueId).CanUseAi;
    }

    /// <summary>
    /// Uses the local configurations document when Get succeeds. Otherwise it pulls that one
    /// document once and reads it again with TryGet, which can still give null. The user's language
    /// wins over the company's: a null user language with a company value "fr" gives "fr". Null is
    /// returned only when no document is found; an empty language skips localization but still
    /// returns the document.
    /// </summary>
    private async Task<Configurations?> SetLanguageAndTimeFormatAsync(User user, string companyId)
    {
      Configurations configurations;
      //Get the configurations from the local db before the pull because the pull can take awhile
      try
      {
        configurations = ParkFramework.Park.Get<Configurations>(Configurations.UniqueId);
      }
      catch(Exception)
      {
        //Happens if there is not already a configurations doc locally
        try
        {
          await ParkFramework.Park.Sync.OneShot.PullAsync(ParkHelper.Instance.GetCloudDatabaseUri(companyId),
                                                          RefreshableCredentials,
                                                          new SyncOptions
                                                          {
                                                            DocGuidIds =
                                                            {
                                                              Configurations.UniqueId
                                                            }
                                                          }).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch(Exception ex2)
        {
          // Offline and authentication failures are expected here and are not logged.
          if(!ex2.IsDueToOffline() && !ex2.IsDueToAuthentication())
          {
            ParkFramework.Park.Log("An error occurred while trying to pull the configurations", ex2);
          }
        }

        configurations = ParkHelper.Instance.TryGet<Configurations>(Configurations.UniqueId);
      }

      //We should still have a configurations doc if the pull worked but it's null if offline
      if(configurations != null && !string.IsNullOrEmpty(configurations.Language))
      {
        LocalizationSystem.Language = user.Language ?? configurations.Language;
        LocalizationSystem.TimeFormat = configurations.TimeFormat;

        // Set again on the UI thread at background priority, after being set on the current thread
        // above.
        UIThreadHandler.Post(() =>
                             {
                               LocalizationSystem.Language = user.Language ?? configurations.Language;
                               LocalizationSystem.TimeFormat = configurations.TimeFormat;
                             }, System.Windows.Threading.DispatcherPriority.Background);
      }
      return configurations;
    }

    /// <summary>
    /// Attaches the workspace manager to SyncManager, then registers the history, deleted,
    /// workspace and normal-model pulls, the feature-flags and SSO pulls, and the global push. It
    /// then starts licensing, common-database and user replications and sync checkers.
    /// sendPreviousCheckpoint is false only when restarting after a checkpoint reset.
    /// </summary>
    private void StartSync(string companyId, bool sendPreviousCheckpoint = true)
    {
      CurrentWorkspaceManager.MonitorSync(SyncManager);

      //Those are the checkpoint needed for the app to work.  Deleted and FormModels are the priority, (once deleted and FormModels are done the app is fonctionnal)
      var deviceProperties = Licensing.GetDeviceProperties;

      #region Pull

      var historyPullSyncOptions = StartHistoryPull(companyId,
                                                    CurrentWorkspaceManager.HasAccessToArchives,
                                                    deviceProperties.ShouldRecoverHistoryPull,
                                                    sendPreviousCheckpoint);

      SyncManager.Register(PeakConstants.Sync.CompanySync.HistoryPull, historyPullSyncOptions, HistoryPull);
     
      var deletedPullSyncOptions = StartDeletedPull(
                                                    companyId,
                                                    deviceProperties.ShouldRecoverDeletedPull,
                                                    sendPreviousCheckpoint);

      SyncManager.Register(PeakConstants.Sync.CompanySync.DeletedPull, deletedPullSyncOptions, DeletedPull);

      var workspacePullSyncOptions = StartWorkspacePull(companyId, deviceProperties.ShouldRecoverWorkspacePull, sendPreviousCheckpoint);
      SyncManager.Register(PeakConstants.Sync.CompanySync.WorkspacePull, workspacePullSyncOptions, WorkspacePull);

      var normalModelsPullSyncOptions = StartNormalModelPull(companyId,
        deviceProperties.ShouldRecoverNormalModelsPull, sendPreviousCheckpoint);

      SyncManager.Register(PeakConstants.Sync.CompanySync.NormalModelsPull, normalModelsPullSyncOptions, NormalModelsPull);
      
      var featureFlagsContainerSyncOptions = new SyncOptions
      {
        DocStringIds =
        {
          FeatureFlagsContainer.UniqueId
        },
        HandleDocumentReplicated = InitializeFeatureFlags,
        ShouldRecoverFromZero = deviceProperties.ShouldRecoverFeatureFlagsPull
      };

      FeatureFlagsPull = ParkFramework.Park.Sync.Continuous.Pull(ParkHelper.Instance.GetCloudDatabaseUri(companyId),
                                                        RefreshableCredentials,
                                                        featureFlagsContainerSyncOptions);

      SyncManager.Register(PeakConstants.Sync.CompanySync.FeatureFlagsPull, featureFlagsContainerSyncOptions, FeatureFlagsPull);

      // Essential for startup gating; re-evaluated whenever the SSO configurations document replicates.
      var companyDb = CurrentWorkspaceManager.User.DatabaseId;
      var localCompanyDatabase = ParkHelper.Instance.GetLocalCompanyDatabase(companyDb);

      var ssoConfigurationsSyncOptions = new SyncOptions
      {
        DocStringIds =
        {
          SsoConfigurations.UniqueId
        },
        HandleDocumentReplicated = HandleSsoConfigurationsReplicated
      };

      SsoConfigurationsPull = localCompanyDatabase.Sync.Continuous.Pull(
        target: ParkHelper.Instance.GetCloudDatabaseUri(companyDb),
        refreshableCredentials: RefreshableCredentials,
        options: ssoConfigurationsSyncOptions);

      SyncManager.Register(PeakConstants.Sync.CompanySync.SsoConfigurationsPull, ssoConfigurationsSyncOptions, SsoConfigurationsPull);
      #endregion Pull

      #region Push

      var globalPushSyncOptions = StartGlobalPush(companyId,
        deviceProperties.ShouldRecoverGlobalPush);
      SyncManager.Register(PeakConstants.Sync.CompanySync.GlobalPush, globalPushSyncOptions, GlobalPush);
      #endregion Push

      Licensing.StartReplication(deviceProperties.ShouldRecoverLicensePull);
      CommonDatabaseManager.StartReplication(deviceProperties.ShouldRecoverCompanyModelSync);
      LocalUserManager.StartReplications(deviceProperties.ShouldRecoverUserPull, deviceProperties.ShouldRecoverUserPush);
      Licensing.ResetRecoverySyncTriggers();

      // Called only after every sync above has been registered.
      SyncManager.UpdateOverallSyncAfterAddingAllSyncs();

      StartSyncCheckers();
    }

    private void StartSyncCheckers()
    {
      // Cancels any earlier checkers first, so a restart after a checkpoint reset does not leave
      // two loops per checker.
      StopSyncCheckers();
      SyncCheckersCancellationTokenSource = new CancellationTokenSource();
      var cancellationToken = SyncCheckersCancellationTokenSource.Token;

      // Each checker runs on its own task with the shared token.
      foreach(var syncChecker in new SyncChecker[] { new LocalViewSyncChecker(), new WorkspaceSyncChecker() })
      {
        PeakTask.Run(() => RunSyncChecker(syncChecker, cancellationToken), ex => ParkFramework.Park.Log(ex));
      }
    }

    /// <summary>
    /// WaitOne returns true when the token is cancelled, which ends the loop, and false on timeout,
    /// which runs Check. A SleepDelay of 5000 means a check about every five seconds; a delay of
    /// zero idles until cancellation. A failing Check is logged and the loop goes on.
    /// </summary>
    private static void RunSyncChecker(SyncChecker syncChecker, CancellationToken cancellationToken)
    {
      // SleepDelay is read before every wait: a checker shortens it after a failed check (0 = infinite)
      while(!cancellationToken.WaitHandle.WaitOne(syncChecker.SleepDelay == 0 ? Timeout.Infinite : syncChecker.SleepDelay))
      {
        try
        {
          syncChecker.Check();
        }
        catch(Exception e)
        {
          Logger.Log($"{syncChecker.Name} sync check failed", e);
        }
      }
    }

    private void StopSyncCheckers()
    {
      // Cancels but does not dispose the source; the loops see cancellation through the token's
      // wait handle.
      SyncCheckersCancellationTokenSource?.Cancel();
      SyncCheckersCancellationTokenSource = null;
    }

    /// <summary>
    /// When GetLocalDatabaseToUpdate finds a local database to update, this resets its checkpoint,
    /// pauses refresh, stops every replication and restarts sync without the previous checkpoint.
    /// PauseRefresh and ResumeRefresh stay balanced around the restart.
    /// </summary>
    private void HandleLocalCheckpointByCompanyIdChanged(DocumentEntity<LocalCheckpointByCompany> localCheckpointByCompany)
    {
      var placeHandler = GetLocalDatabaseToUpdate(localCheckpointByCompany, Instance.CurrentWorkspaceManager.CompanyId);

      if(placeHandler != null)
      {
        ResetLocalDatabaseCheckpoint(localCheckpointByCompany, placeHandler, Instance.CurrentWorkspaceManager.CompanyId, null, null);

        PauseRefresh();
        StopAllReplications();

        // After Logout, SyncManager is null, so replications stay stopped and none is restarted.
        if(SyncManager != null)
        {
          StartSync(Instance.CurrentWorkspaceManager.CompanyId, false);

          CurrentWorkspaceManager.CreateReplication();
          CurrentWorkspaceManager.StartReplication();
        }

        ResumeRefresh();
      }
    }

    /// <summary>
    /// Stops the shared replications and disposes the company pulls and push. It then unregisters
    /// each sync name and stops the workspace manager's own replication, without nulling the
    /// fields.
    /// </summary>
    private void StopAllReplications()
    {
      Licensing.StopReplication();
      CommonDatabaseManager.StopReplication();
      LocalUserManager.StopReplications();
      SafeDisposeAllReplications();

      SyncManager?.Unregister(PeakConstants.Sync.CompanySync.WorkspacePull);
      SyncManager?.Unregister(PeakConstants.Sync.CompanySync.NormalModelsPull);
      SyncManager?.Unregister(PeakConstants.Sync.CompanySync.HistoryPull);
      SyncManager?.Unregister(PeakConstants.Sync.CompanySync.DeletedPull);
      SyncManager?.Unregister(PeakConstants.Sync.CompanySync.GlobalPush);
      FeatureFlagsPull.SafeDispose();
      SyncManager?.Unregister(PeakConstants.Sync.CompanySync.FeatureFlagsPull);
      SsoConfigurationsPull.SafeDispose();
      SyncManager?.Unregister(PeakConstants.Sync.CompanySync.SsoConfigurationsPull);
      CurrentWorkspaceManager.StopReplication();
    }

    /// <summary>
    /// Cancels the purge, tells the refresh worker to stop (without waiting for it), stops checkers
    /// and the checkpoint listener, and clears the licensing user and shared replications. It then
    /// saves the last online date, disposes and nulls SyncManager and every pull, push and file
    /// replicator. Workspace managers are kept for the next LoginAsync and released by Dispose.
    /// </summary>
    public void Logout()
    {
      PurgeOldArchiveDocumentsCancellationTokenSource?.Cancel();
      

      RefreshWorkerCancellationPending = true;

      StopSyncCheckers();

      LocalCheckpointCouchDbListener?.Stop();

      LocalCheckpointCouchDbListener.SafeDispose();

      LocalCheckpointCouchDbListener = null;

      Licensing.ChangeUser(null, null);
      Licensing.StopReplication();
      CommonDatabaseManager.StopReplication();
      LocalUserManager.StopReplications();

      // The counter is reset under the lock that CommonDatabaseManager's own code uses for it.
      lock(CommonDatabaseManager.NumberOfLostAccessRegroupmentLock)
      {
        CommonDatabaseManager.NumberOfLostAccessRegroupment = 0;
      }

      if(SyncManager != null)
      {
        SyncManager.SaveLastDateOnline();
        SyncManager.SafeDispose();
        SyncManager = null;
      }

      // Reset before the fire-and-forget so a sign-out that happened in a previous session cannot leave
      // the gate permanently satisfied and bypass SsoForbidden at the next startup.
      IsSsoGateSettled = false;

      // Fire-and-forget: a remote-stub SSO request in flight at the time of sign-out blocks ~30s on its
      // remote-request timeout. Waiting for it serially would stall the synchronous logout (callers and
      // the UI thread are blocked). The detached task nulls the local refs only after it completes.
      StopSsoSessionMonitorAsync().ContinueWith(
        static task => Logger.Log("Logout: SsoSessionMonitor.StopAsync failed", task.Exception), 
        TaskContinuationOptions.OnlyOnFaulted);

      // Disposed here and then nulled, so the next StartSync creates them again.
      SafeDisposeAllReplications();
      WorkspacePull = null;
      NormalModelsPull = null;
      HistoryPull = null;
      DeletedPull = null;
      GlobalPush = null;

      FeatureFlagsPull.SafeDispose();
      FeatureFlagsPull = null;

      SsoConfigurationsPull.SafeDispose();
      SsoConfigurationsPull = null;

      this.FileReplicators.SafeDispose();
      this.FileReplicators = null;

      this.LogoPull.SafeDispose();
      this.LogoPull = null;
    }

    /// <summary>
    /// Kept apart from Logout; until it runs, log headers still read user details from
    /// CurrentWorkspaceManager.
    /// </summary>
    public void UnregisterLogUserInfo()
    {
      Logger.LogOptions.HeaderDetails -= this.AddHeaderUserInformation;
      ParkFramework.Park.InternalLogOptions.HeaderDetails -= this.AddHeaderUserInformation;
    }

    /// <summary>
    /// Releases the purge token source, both cached workspace managers, the current manager and the
    /// SyncManager, setting each field to null.
    /// </summary>
    public void Dispose()
    {
      PurgeOldArchiveDocumentsCancellationTokenSource.SafeDispose();
      NestWorkspaceManager.SafeDispose();
      NestWorkspaceManager = null;

      StandardWorkspaceManager.SafeDispose();
      StandardWorkspaceManager = null;

      CurrentWorkspaceManager.SafeDispose();
      CurrentWorkspaceManager = null;
      SyncManager.SafeDispose();
      SyncManager = null;
    }

    #endregion Public Methods

    #region Refresh Worker

    /// <summary>
    /// About once a second it refreshes reminders, checks licensing and company access, then,
    /// unless suspended, prunes the BlockRefresh dictionaries and refreshes the workspace. Any
    /// exception ends the worker after one log entry; nothing here restarts it.
    /// </summary>
    private async Task RefreshWorkspaceManagerAsync(User user)
    {
      try
      {
        while(!RefreshWorkerCancellationPending)
        {
          await Task.Delay(1000).ConfigureAwait(false);

          if(RefreshWorkerCancellationPending)
          {
            return;
          }

          //Refresh the priority even while suspended
          CurrentWorkspaceManager.RefreshReminders();

          var licensingResponse = await Licensing.CanUseTheAppAsync(false).ConfigureAwait(false);

          if(licensingResponse != Licensing.Response.Valid)
          {
            // Forces the logout on the UI thread and raises the event; the loop goes on unless
            // that logout already set the cancellation flag.
            UIThreadHandler.Post(() => CurrentWorkspaceManager.ExternalForceLogout(), System.Windows.Threading.DispatcherPriority.Background);
            this.ForceLogoutLicensing.Execute(licensingResponse);

            if(RefreshWorkerCancellationPending)
            {
              return;
            }
          }

          // A false result means no authorized company remains, which triggers the lost-site
          // logout below.
          var doesUserHaveAtLeastOneAuthorizedCompany = LocalUserManager.Refresh();

          if(doesUserHaveAtLeastOneAuthorizedCompany == false)
          {
            UIThreadHandler.Post(() => CurrentWorkspaceManager.ExternalForceLogout(), System.Windows.Threading.DispatcherPriority.Background);
            this.ForceLogoutLostSite.Execute();

            if(RefreshWorkerCancellationPending)
            {
              return;
            }
          }

          // Checking the suspension and setting IsRefreshingWorkspace under the same lock as
          // PauseRefresh means that, once PauseRefresh returns, a refresh is either already marked
          // running or will not start.
          lock(IsRefreshingWorkspaceLock)
          {
            if(SuspendRefreshWorker)
            {
              // Skips this pass; the next one starts after another one-second delay.
              continue;
            }

            IsRefreshingWorkspace = true;
          }

          try
          {
            UnblockRefreshOnExpired();

            // The lambda lets Refresh notice a logout while it runs.
            CurrentWorkspaceManager.Refresh(() => RefreshWorkerCancellationPending);
          }
          finally
          {
            // Cleared in finally so a throwing Refresh cannot leave WaitUntilNotRefreshingAsync
            // waiting forever.
            IsRefreshingWorkspace = false;
          }

          if(RefreshWorkerCancellationPending)
          {
            return;
          }
        }
      }
      catch(Exception ex)
      {
        ParkFramework.Park.Log("Refresh worker terminated because of exception", ex);
      }
    }

    #endregion Refresh Worker

    #region BlockRefresh

    /// <summary>
    /// The cutoff is one minute before now: an entry stamped 61 seconds ago is removed and one
    /// stamped 30 seconds ago stays. The comparison uses DateTime.Now, so entries must be stamped
    /// with local time.
    /// </summary>
    private void UnblockRefreshOnExpired()
    {
      var expirationDate = DateTime.Now.AddMinutes(-1);
      BlockRefreshFormModels =
        LockAndRemove(BlockRefreshFormModels, BlockRefreshFormModelLock, expirationDate);

      BlockRefreshAddedTemplates =
        LockAndRemove(BlockRefreshAddedTemplates, BlockRefreshTemplateLock, expirationDate);

      BlockRefreshRemovedTemplates =
        LockAndRemove(BlockRefreshRemovedTemplates, BlockRefreshTemplateLock, expirationDate);

      BlockRefreshReminders =
        LockAndRemove(BlockRefreshReminders, BlockRefreshReminderLock, expirationDate);

      BlockRefreshLinkRevisions =
        LockAndRemove(BlockRefreshLinkRevisions, BlockRefreshLinkRevisionLock, expirationDate);
    }

    #endregion BlockRefresh

    #region Pause And Resume

    /// <summary>
    /// Suspends refresh passes that have not started yet but does not wait for one already running;
    /// PauseRefreshAndWait does that.
    /// </summary>
    public void PauseRefresh()
    {
      lock(IsRefreshingWorkspaceLock)
      {
        BlockRefreshSemaphore++;
        SuspendRefreshWorker = true;
      }
    }

    /// <summary>
    /// Pauses first so no new pass can begin, then waits on the UI thread for the current pass to
    /// end before running callback.
    /// </summary>
    public void PauseRefreshAndWait(Action callback)
    {
      PauseRefresh();

      //Don't log warning if longer than 5 seconds since most of time, it is not possible to do better
      UIThreadHandler.PostAsync(WaitUntilNotRefreshingAsync, callback, null, null, true, true);
    }

    /// <summary>
    /// Polls every 100 ms, reading the flag under the lock the worker uses to set it.
    /// </summary>
    private async Task WaitUntilNotRefreshingAsync()
    {
      while(true)
      {
        lock(IsRefreshingWorkspaceLock)
        {
          if(!IsRefreshingWorkspace)
          {
            break;
          }
        }

        await Task.Delay(100).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Two pauses and one resume leave the worker suspended; a second resume restarts it; a third
    /// logs a warning and keeps the counter at zero instead of going negative.
    /// </summary>
    public void ResumeRefresh()
    {
      lock(IsRefreshingWorkspaceLock)
      {
        BlockRefreshSemaphore--;
        if(BlockRefreshSemaphore < 0)
        {
          Logger.Log("ResumeRefresh was called without having a PauseRefresh", LogLevel.Warning);
          BlockRefreshSemaphore = 0;
        }

        if(BlockRefreshSemaphore == 0)
        {
          SuspendRefreshWorker = false;
        }
      }
    }

    #endregion Pause And Resume

    #region Helpers

    /// <summary>
    /// Keys are copied into an array before removal, because removing from a Dictionary while
    /// enumerating it throws. The cutoff is inclusive, and the same dictionary instance is
    /// returned.
    /// </summary>
    private Dictionary<T, DateTime> LockAndRemove<T>(Dictionary<T, DateTime> dictionary, object dictionaryLock,
                                                     DateTime expirationDate)
    {
      lock(dictionaryLock)
      {
        foreach(var file in dictionary.Where(file => file.Value <= expirationDate).Select(file => file.Key)
                                      .ToArray())
        {
          dictionary.Remove(file);
        }

        return dictionary;
      }
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key; these keys differ from those of the other header
    /// callbacks.
    /// </summary>
    private void AddHeaderHardwareSoftwareInfo(Dictionary<string, string> customDetails)
    {
      customDetails.Add("DeviceName", DeviceHardware.DeviceName);
      customDetails.Add("DeviceId", Licensing.DeviceId);
      customDetails.Add("BuildVersion", DeviceHardware.BuildVersion);
      customDetails.Add("AppVersion", DeviceHardware.AppVersion);
      customDetails.Add("HardwareVersion", DeviceHardware.HardwareVersion);
      customDetails.Add("DeviceType", DeviceHardware.DeviceType);
      customDetails.Add("OsVersion", DeviceHardware.OsVersion);
    }

    /// <summary>
    /// Before login, Username and CompanyId hold the Windows account name and domain;
    /// AddHeaderUserInformation uses the same keys, which is why LoginAsync removes this callback
    /// before adding that one.
    /// </summary>
    private void AddNotLoggedInUserInfo(Dictionary<string, string> customDetails)
    {
      customDetails.Add("Username", Environment.UserName);
      customDetails.Add("CompanyId", Environment.UserDomainName);
    }

    /// <summary>
    /// Reads CurrentWorkspaceManager.User, so this callback is attached only after ChangeUserTo has
    /// set the user.
    /// </summary>
    private void AddHeaderUserInformation(Dictionary<string, string> customDetails)
    {
      customDetails.Add("Username", CurrentWorkspaceManager.User.Username);
      customDetails.Add("UserLinkId", CurrentWorkspaceManager.User.LinkId);
      customDetails.Add("CompanyId", CurrentWorkspaceManager.CompanyId);
      customDetails.Add("Region", PeakConstants.CurrentConfiguration.InfraRegion.ToString());
    }

    #endregion

    #region Memebers

    /// <summary>
    /// Created when the type is first used; Instance returns this single object.
    /// </summary>
    private static ApplicationProvider _instance = new();

    #endregion
  }
}
