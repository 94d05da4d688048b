using System;
using System.Linq;
using Peak.Tools;
using ParkFramework.Models;
using System.Collections.Generic;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Azure;
using Peak.Tools.CloudFileStorage.Drive;
using Peak.Tools.CloudFileStorage.Dropbox;
using Obberio.Models;
using Peak;
using ParkFramework.Exceptions;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using ParkFramework.Facades;
using ParkFramework;

namespace Obberio
{
    public class ParkHelper : IParkHelper
    {
        private static class Constants
        {
            public const string DevDatabaseIdentification = "926b83326ab14422a49c346937775d6b";
            public const string DatabaseInformationsName = "databaseinformations";
            public const string DatabasePokeCloudFileStorageName = "pokecloudfilestoragelistener";
            public const string DatabaseDropboxListenerName = "dropboxlistener";
        }

        public static IParkHelper Instance { get; set; } = new ParkHelper();

        /// <summary>
        /// Called when a local db will be migrated
        /// </summary>
        public event Action MigratingDatabase;

        private ConcurrentDictionary<string, Task> AllUnloadedDatabaseTasks { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParkHelper"/> class
        /// </summary>
        private ParkHelper()
        {
            AllUnloadedDatabaseTasks = new ConcurrentDictionary<string, Task>();
        }

        /// <summary>
        /// Gets the settings key for the local company database
        /// </summary>
        /// <param name="name">the source name of the database</param>
        /// <returns>the local company database name</returns>
        public string GetLocalDatabaseName(string name)
        {
            return name;
        }

        /// <summary>
        /// Gets local database by company id
        /// </summary>
        /// <param name="name">the source name of the database</param>
        private ILocalParkDB GetLocalDatabase(string name)
        {
            name = GetLocalDatabaseName(name);
            if (!SettingsManager.IsCompanyLocalDatabaseMigrated(name))
            {
                if (Park.Databases.ContainsDatabase(name))
                {
                    MigratingDatabase.Execute();
                }
            }
            if (!SettingsManager.IsCompanyLocalDatabaseMigratedV2(name))
            {
                if (Park.Databases.ContainsDatabase(name))
                {
                    MigratingDatabase.Execute();
                }
            }

            if (AllUnloadedDatabaseTasks.TryGetValue(name, out var unloadTask))
            {
                Task.WhenAny(unloadTask).Wait();
            }
            var localDb = Park.Databases.Get(name);
            SettingsManager.SaveMigratedCompanyId(name);
            SettingsManager.SaveMigratedCompanyIdV2(name);
            return localDb;
        }

        /// <summary>
        /// Gets local company database by company id
        /// </summary>
        /// <param name="name">the source name of the database</param>
        public ILocalParkDB GetLocalCompanyDatabase(string name)
        {
            var companyDb = GetLocalDatabase(name);
            SetupDatabase(companyDb);
            return companyDb;
        }

        /// <summary>
        /// Ensures the database is unloaded when the database is shared.
        /// </summary>
        /// <param name="name">database name</param>
        public async Task WaitForDatabaseUnloadAsync(string name)
        {
            if (AllUnloadedDatabaseTasks.TryGetValue(name, out var unloadTask))
            {
                await unloadTask.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Ensures the database is unloaded when the database is shared. Should be called after save
        /// </summary>
        /// <param name="database">database to unload</param>
        public async Task UnloadDatabaseAsync(IParkDB database)
        {
            if (database.IsUnloaded)
            {
                return;
            }
            var unloadTask = Park.Databases.UnloadAsync(database);

            AllUnloadedDatabaseTasks[database.Name] = unloadTask;
            try
            {
                await unloadTask.ConfigureAwait(false);
                AllUnloadedDatabaseTasks.TryRemove(new KeyValuePair<string, Task>(database.Name, unloadTask));
            }
            catch (Exception e)
            {
                Park.Log("Exception when unloading the database", e);
            }
        }
        
        /// <summary>
        /// Gets the local common database
        /// </summary>
        /// <returns>local common database</returns>
        public ILocalParkDB GetCommonDatabase()
        {
            var commonDb = GetLocalDatabase(PeakConstants.Databases.LocalCommon);
            SetupCommonDatabase(commonDb);
            return commonDb;
        }

        public ILocalParkDB GetDatabaseInformations() => GetLocalDatabase(ParkHelper.Constants.DatabaseInformationsName);


        /// <summary>
        /// Gets the local drafts database
        /// </summary>
        /// <returns>drafts local database</returns>
        public ILocalParkDB GetDraftsDatabase() => GetLocalDatabase("drafts");

        /// <summary>
        /// Gets the local drafts database based on the form model id
        /// </summary>
        /// <param name="formModelId">id of the form model used to create the drafts</param>
        /// <returns>filtered drafts local database</returns>
        public ILocalParkDB GetDraftChangesDatabase(string formModelId)
        {
            var draftChangesDb = GetLocalDatabase($"drafts_{formModelId}");
            draftChangesDb.Config.MapId<FormModel>(f => f.Id);
            draftChangesDb.Conflicts.Resolvers.Setup<FormModel>(ConflictManager.HandleConflictForm);
            return draftChangesDb;
        }

        public IRemoteParkDB GetRemoteCommonDatabase(IRefreshableCredentials refreshableCredentials)
        {
            return GetRemoteCommonDatabase(refreshableCredentials, PeakConstants.CloudDataUri.CommonDatabaseUri);
        }

        /// <summary>
        /// Gets remote common database
        /// </summary>
        /// <param name="refreshableCredentials">refreshable credentials to get access</param>
        /// <param name="commonDataUri">remote uri</param>
        /// <returns>common database</returns>
        public IRemoteParkDB GetRemoteCommonDatabase(IRefreshableCredentials refreshableCredentials, Uri commonDataUri)
        {
            var db = Park.Databases.GetRemoteDatabase(commonDataUri, refreshableCredentials);
            SetupCommonDatabase(db);
            return db;
        }

        public IRemoteParkDB GetCouchUsersDatabase(IRefreshableCredentials refreshableCredentials)
        {
            return Park.Databases.GetRemoteDatabase(PeakConstants.CloudDataUri.CouchUsersDatabaseUri, refreshableCredentials);
        }

        public Uri GetCloudDatabaseUri(string databaseName)
        {
            return PeakConstants.CloudDataUri.Uri.Append(databaseName);
        }

        /// <summary>
        /// Gets remote company database
        /// </summary>
        /// <param name="companyId">the company id</param>
        /// <param name="refreshableCredentials">credentials</param>
        /// <returns>remote company database</returns>
        public IRemoteParkDB GetRemoteCompanyDatabase(string companyId, IRefreshableCredentials refreshableCredentials)
        {
            return GetRemoteCompanyDatabase(companyId, refreshableCredentials, true);
        }

        public IRemoteParkDB GetRemoteCompanyDatabase(string companyId, IRefreshableCredentials refreshableCredentials, bool validateIfExists)
        {
            return GetRemoteCompanyDatabase(companyId, refreshableCredentials, validateIfExists, PeakConstants.CloudDataUri.Uri);
        }

        public IRemoteParkDB GetRemoteCompanyDatabase(string companyId, IRefreshableCredentials refreshableCredentials, bool validateIfExists, Uri cloudDataUri)
        {
            return GetRemoteCompanyDatabase(companyId, refreshableCredentials, validateIfExists, cloudDataUri, false);
        }

        /// <summary>
        ///  GetRemoteCompanyDatabase
        /// </summary>
        /// <param name="companyId">company id</param>
        /// <param name="refreshableCredentials">credentials</param>
        public IRemoteParkDB GetRemoteCompanyDatabase(string companyId, IRefreshableCredentials refreshableCredentials, bool validateIfExists, Uri cloudDataUri, bool canResolveConflicts)
        {
            if (companyId == null)
            {
                throw new ArgumentNullException(nameof(companyId));
            }
            IRemoteParkDB db;
            try
            {
                var remoteUri = cloudDataUri.Append(companyId);
                GetRemoteDatabaseOptions remoteOptions = validateIfExists ? GetRemoteDatabaseOptions.ThrowIfDoesntExist : GetRemoteDatabaseOptions.DontCheckIfExists;
                db = Park.Databases.GetRemoteDatabase(remoteUri, refreshableCredentials, remoteOptions, canResolveConflicts);
            }
            catch (NoSqlNotFoundException)
            {
                throw;
            }

            SetupDatabase(db);
            return db;
        }

        private void SetupDatabase(IParkDB db)
        {
            /* During database conversion, the FormModels are converted and needs an object mapping in order to be
             * saved. The other types are added on SetupCommonDatabase for performances and exceptions preventing*/
            db.Config.MapId<FormModel>(f => f.Id);
            db.Config.MapId<Obberio.Models.Document.RecoveryDraft>(f => f.Id);
            db.Config.MapId<TemplateModel>(t => t.TemplateId);
            db.Config.MapId<ExistingTags>(e => e.Id);
            db.Config.MapId<ExistingTag>(e => e.Id);
            db.Config.MapId<Configurations>(c => c.Id);
            db.Config.MapId<SsoConfigurations>(c => c.Id);
            db.Config.MapId<EqualizedList>(l => l.Id);
            db.Config.MapId<GroupedList>(g => g.Id);
            db.Config.MapId<Obberio.Models.Notifications.LimitNotification>(n => n.Id);
            db.Config.MapId<Obberio.Models.Link.LinkRevision>(r => r.Id);
            db.Config.MapId<Obberio.Models.CloudFileStorageMD5>(d => d.Id);
            db.Config.MapId<SavedResults>(s => s.Id);
            db.Config.MapId<NoProductionResults>(s => s.Id);
            db.Config.MapId<Obberio.Models.Criteria.SavedCriterias>(s => s.Id);
            db.Config.MapId<CustomRole>(r => r.Id);
            db.Config.MapId<NotifiedFormModel>(n => n.Id);
            db.Config.MapId<DeviceProperties>(d => d.LicenseId);
            db.Config.MapId<DriveAuthentication>(d => d.Id);
            db.Config.MapId<DropboxAuthentication>(d => d.Id);
            db.Config.MapId<AzureAuthentication>(a => a.Id);
            db.Config.MapId<User>(u => u.Id);

            db.Config.MapId<Obberio.Models.DisplayNotification>(d => d.Id); //Mandatory while sharing db with FormCenter
            db.Config.MapId<Obberio.Models.SignatureNotification>(s => s.Id); //Mandatory while sharing db with FormCenter
            db.Config.MapId<Obberio.Models.SignatureResponseNotification>(s => s.Id); //Mandatory while sharing db with FormCenter
            db.Config.MapId<DeviceLicense>(l => l.Id); //Mandatory while sharing db with FormCenter
            db.Config.MapId<FeatureFlags.FeatureFlagsContainer>(f => f.Id); //Mandatory while sharing db with FormCenter
            db.Config.MapId<Obberio.Models.Notifications.SyncStatusNotification>(f => f.Id); //Mandatory while sharing db with FormCenter
            db.Config.MapId<Obberio.Models.LocalCheckpointsByService>(d => d.Id); //Mandatory while sharing db with FormCenter
            db.Config.MapId<Obberio.Models.AutoincrementKeyContainer>(d => d.Id);
            db.Config.MapId<Obberio.Models.Document.FormModelErasedRows>(d => d.Id);
            db.Config.MapId<Obberio.Models.Planification.TaskSchedule>(d => d.Id);

            ConflictManager.SetupConflictManager(db);
        }

        private void SetupWebDatabase(IParkDB webDatabase)
        {
            webDatabase.Config.MapId<Obberio.Models.Criteria.SharedCriterias>(s => s.Id);
            webDatabase.Config.MapId<DriveAuthentication>(d => d.Id);
            webDatabase.Config.MapId<DropboxAuthentication>(d => d.Id);
            webDatabase.Config.MapId<AzureAuthentication>(a => a.Id);
            webDatabase.Config.MapId<UserCompanyMapping>(u => u.Id);
        }

        /// <summary>
        /// Setups the common database
        /// </summary>
        /// <param name="commonDatabase">common database</param>
        private void SetupCommonDatabase(IParkDB commonDatabase)
        {
            /* During database conversion, the FormModels are converted and needs an object mapping in order to be
             * saved. The other types are added on SetupDatabase for performances and exceptions preventing*/

            commonDatabase.Config.MapId<LicenseFree>(l => l.Id); //Mandatory while sharing db with FormCenter
            commonDatabase.Config.MapId<Site>(u => u.CouchId); //Mandatory while sharing db with FormCenter
            commonDatabase.Config.MapId<Regroupment>(u => u.CouchId); //Mandatory while sharing db with FormCenter
            commonDatabase.Config.MapId<LocalCheckpointByCompany>(e => e.Id);
            commonDatabase.Config.MapId<AzureAuthentication>(a => a.Id);

            commonDatabase.Conflicts.Resolvers.UseDefaultFor<LocalCheckpointByCompany>();
        }

        private void SetupUserDatabase(IParkDB usersDatabase)
        {
            usersDatabase.Conflicts.Resolvers.Setup<User>(ConflictManager.HandleConflictUser);
        }

#if WINDOWS
        /// <summary>
        /// Gets match existing tags from the database
        /// </summary>
        /// <param name="text">the tags</param>
        /// <returns>the list of tags</returns>
        public IReadOnlyCollection<string> GetTagSuggestions(string text)
        {
            /*
             * Since there are 2 DB, it's not possible to use the filter in query to find existing tag and users
             * if there was more than 10
             */
            IReadOnlyCollection<string> existingTags=ViewContainer.ExistingTags.Peek(new ViewOptions()
            {
                SearchedKey = text.ToUpper().RemoveAccents(),
                Limit=4 //It's just about suggestion, no need to get all.
            });
            var userNames = LocalUserManager.PeekUserLites().Select(u => u.FullName).Where(name => name.Contains(text, StringComparison.InvariantCultureIgnoreCase));
            return userNames.Union(existingTags).ToArray();
        }
#endif

        /// <summary>
        /// Adds tags in database
        /// </summary>
        /// <param name="names">tags to add in database</param>
        public void AddTagsInDatabase(IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                if (!Park.Exists(ExistingTag.GetId(name), true))
                    Park.Save(new ExistingTag(name));
            }
        }

        /// <summary>
        /// Gets the storage
        /// </summary>
        /// <param name="system">the storage system</param>
        /// <param name="refreshableCredentials">credentials</param>
        /// <param name="companyId">company id</param>
        /// <returns>the cloud file storage</returns>
        public Peak.Tools.CloudFileStorage.ICloudFileStorage GetStorage(string system, Peak.Tools.IRefreshableCredentials refreshableCredentials, string companyId)
        {
            var settings = ParkSettingsGetter.GetCompanyAccount(companyId, refreshableCredentials);
            return Peak.Tools.CloudFileStorage.CloudFileStorageFactory.CreateCloudFileStorage(system, settings);
        }

        /// <summary>
        /// Gets the storage
        /// </summary>
        /// <param name="system">the storage system</param>
        /// <param name="refreshableCredentials">credential information</param>
        /// <param name="companyId">the company id</param>
        /// <param name="userId">the user id</param>
        /// <returns>the cloud file storage</returns>
        public Peak.Tools.CloudFileStorage.ICloudFileStorage GetStorage(string system, Peak.Tools.IRefreshableCredentials refreshableCredentials, string companyId, string userId)
        {
            var settings = ParkSettingsGetter.GetCompanyAccount(companyId, userId, refreshableCredentials);
            return Peak.Tools.CloudFileStorage.CloudFileStorageFactory.CreateCloudFileStorage(system, settings);
        }

        /// <summary>
        /// Gets the storage for common
        /// </summary>
        /// <param name="refreshableCredentials">credentials</param>
        /// <returns>the cloud file storage</returns>
        public Peak.Tools.CloudFileStorage.ICloudFileStorage GetCommonAzureStorage(Peak.Tools.IRefreshableCredentials refreshableCredentials)
        {
            var settings = ParkSettingsGetter.GetCommonSettings(refreshableCredentials);
            return CloudFileStorageFactory.CreateCloudFileStorage("azure", settings);
        }

        public T TryGet<T>(Guid id) where T : class => Park.Databases.Current.TryGet<T>(id);

        public T TryGet<T>(String id) where T : class => Park.Databases.Current.TryGet<T>(id);
    }
    public class ParkSettingsGetter : ISettingsGetter, IDriveSettingsGetter, IDropboxSettingsGetter, IAzureSettingsGetter
    {
        private ParkSettingsGetter(string companyId, string userId, IRefreshableCredentials refreshableCredentials)
        {
            CompanyId = companyId;
            UserId = userId;
            RefreshableCredentials = refreshableCredentials;
        }

        public static ParkSettingsGetter GetCompanyAccount(string companyId, IRefreshableCredentials refreshableCredentials)
        {
            if (string.IsNullOrEmpty(companyId))
                throw new ArgumentNullException(nameof(companyId));

            return new ParkSettingsGetter(companyId, null, refreshableCredentials);
        }

        public static ParkSettingsGetter GetCompanyAccount(string companyId, string userId, IRefreshableCredentials refreshableCredentials)
        {
            if (string.IsNullOrEmpty(companyId))
                throw new ArgumentNullException(nameof(companyId));
            if (string.IsNullOrEmpty(userId))
                throw new ArgumentNullException(nameof(userId));

            return new ParkSettingsGetter(companyId, userId, refreshableCredentials);
        }

        public static ParkSettingsGetter GetCommonSettings(IRefreshableCredentials refreshableCredentials)
        {
            return new ParkSettingsGetter(null, null, refreshableCredentials);
        }

        private string CompanyId { get; }
        private string UserId { get; }
        private IRefreshableCredentials RefreshableCredentials { get; set; }
        public DriveSettings GetDriveSettings()
        {
            var db = GetDB(RefreshableCredentials, out bool isCommonOrWebDatabase);
            Func<DriveAuthentication> driveAuthenticationGetter= () => db.Get<DriveAuthentication>(DriveAuthentication.UniqueId);
            DriveAuthentication driveAuthentication = isCommonOrWebDatabase ? driveAuthenticationGetter() : driveAuthenticationGetter();
            var settings = new DriveSettings
            {
                ClientId = driveAuthentication.ClientId,
                ClientSecret = driveAuthentication.ClientSecret,
                RefreshToken = driveAuthentication.RefreshToken,
                TokenType = driveAuthentication.TokenType,
                ApplicationName = "Paperless Forms",
                FileStorageFolders = new[]
                {
                    "/" + PeakConstants.CloudFileStorage.ClientsShare,
                    "/" + PeakConstants.CloudFileStorage.ClientsPdf,
                    "/" + PeakConstants.CloudFileStorage.ClientsFormAttachments
                },
                UserId = UserId ?? CompanyId,
                IsDefaultVideosFolder = FolderConstants.IsDefaultVideosFolder
            };
            return settings;
        }
        public DropboxSettings GetDropboxSettings()
        {
            var db = GetDB(RefreshableCredentials, out bool isCommonOrWebDatabase);
            Func<DropboxAuthentication> dropboxAuthenticationGetter = () => db.Get<DropboxAuthentication>(DropboxAuthentication.UniqueId);
            DropboxAuthentication dropboxAuthentication = isCommonOrWebDatabase ? dropboxAuthenticationGetter() : dropboxAuthenticationGetter();

            var settings = new DropboxSettings
            {
                AppKey = dropboxAuthentication.AppKey,
                AppSecret = dropboxAuthentication.AppSecret,
                AccessToken = dropboxAuthentication.AccessToken,
                RefreshToken = dropboxAuthentication.RefreshToken,
                NeedProxyToAccessDropbox = dropboxAuthentication.NeedProxyToAccessDropbox,
                ProxyLoginInfo = new ProxyLoginInfo { CompanyId = CompanyId, UserId = RefreshableCredentials.Username, Password = RefreshableCredentials.Password, ProxyUri = PeakConstants.WebSiteUri.Uri },
                IsDefaultVideosFolder = FolderConstants.IsDefaultVideosFolder
            };

            return settings;
        }
        public AzureSettings GetAzureSettings()
        {
            var db = GetDB(RefreshableCredentials, out bool isCommonOrWebDatabase);
            Func<AzureAuthentication> azureAuthenticationGetter = () => db.Get<AzureAuthentication>(AzureAuthentication.UniqueId);
            AzureAuthentication azureAuthentication = isCommonOrWebDatabase ? azureAuthenticationGetter() : azureAuthenticationGetter();

            var settings = new AzureSettings
            {
                ContainerUri = new Uri(azureAuthentication.ContainerUri),
                BlobSasUri = PeakConstants.WebSiteUri.GetBlobSasUri,
                ProxyLoginInfo = new ProxyLoginInfo
                {
                    CompanyId = CompanyId,
                    UserCompanyId = RefreshableCredentials.CompanyId,
                    UserId = RefreshableCredentials.Username,
                    Password = RefreshableCredentials.Password,
                    ProxyUri=PeakConstants.WebSiteUri.Uri
                },
                IsDefaultVideosFolder = FolderConstants.IsDefaultVideosFolder
            };
            return settings;
        }
        private ParkFramework.IParkDB GetDB(Peak.Tools.IRefreshableCredentials refreshableCredentials, out bool isCommonOrWebDatabase)
        {
            isCommonOrWebDatabase = false;
            if (CompanyId == null)
            {
                isCommonOrWebDatabase = true;
                return ParkHelper.Instance.GetRemoteCommonDatabase(refreshableCredentials);
            }
            return ParkHelper.Instance.GetRemoteCompanyDatabase(CompanyId, refreshableCredentials);
        }
    }

    public static class ParkHelperExtensions
    {
        public static IView<User> UserByUserLinkId(this IRemoteViews views)
        {
            return views.Remote<User>(PeakConstants.View.UserByUserLinkId.DesignDocumentName, PeakConstants.View.UserByUserLinkId.Name, true);
        }

        public static IView<string> UserIdBySubjectId(this IRemoteViews views)
        {
            return views.Remote<string>(PeakConstants.View.UserIdBySubjectId.DesignDocumentName, PeakConstants.View.UserIdBySubjectId.Name);
        }

        public static IView<User> SoftDeletedUserByUsername(this IRemoteViews views)
        {
            return views.Remote<User>(PeakConstants.View.SoftDeletedUserByUsername.DesignDocumentName, PeakConstants.View.SoftDeletedUserByUsername.Name, true);
        }

        public static IView<Obberio.Models.Link.LinkRevision> OnlyHeadLinkRevisionByHistoryId(this IRemoteViews views)
        {
            return views.Remote<Obberio.Models.Link.LinkRevision>(PeakConstants.View.OnlyHeadLinkRevisionByHistoryId.DesignDocumentName, PeakConstants.View.OnlyHeadLinkRevisionByHistoryId.Name);
        }

        public static IView<Obberio.Models.Link.LinkRevision> OnlyHeadLinkRevisionLiteByHistoryId(this IRemoteViews views)
        {
            return views.Remote<Obberio.Models.Link.LinkRevision>(PeakConstants.View.OnlyHeadLinkRevisionLiteByHistoryId.DesignDocumentName, PeakConstants.View.OnlyHeadLinkRevisionLiteByHistoryId.Name);
        }

        public static IView<Obberio.Models.Link.LinkRevision> OnlyHeadLinkRevisionByOriginalPath(this IRemoteViews views)
        {
            return views.Remote<Obberio.Models.Link.LinkRevision>(PeakConstants.View.OnlyHeadLinkRevisionByOriginalPath.DesignDocumentName, PeakConstants.View.OnlyHeadLinkRevisionByOriginalPath.Name, true);
        }

        public static IView<CustomRole> CustomRoleByName(this IRemoteViews views)
        {
            return views.Remote<CustomRole>(PeakConstants.View.CustomRoleByName.DesignDocumentName, PeakConstants.View.CustomRoleByName.Name);
        }

        public static IView<Obberio.Models.Planification.TaskSchedule> TaskSchedulesByName(this IRemoteViews views)
        {
            return views.Remote<Obberio.Models.Planification.TaskSchedule>(PeakConstants.View.TaskSchedulesByName.DesignDocumentName, PeakConstants.View.TaskSchedulesByName.Name, true);
        }
        
        public static IView<FormModel> FormsByIsNotArchived(this IRemoteViews views)
        {
            return views.Remote<FormModel>(PeakConstants.View.FormsByIsNotArchived.DesignDocumentName, PeakConstants.View.FormsByIsNotArchived.Name);
        }

        public static IView<string> GroupedListIdByCompanyId(this IRemoteViews views)
        {
            return views.Remote<string>(PeakConstants.View.GroupedListIdByCompanyId.DesignDocumentName, PeakConstants.View.GroupedListIdByCompanyId.Name);
        }


        public static T TryGet<T>(this IParkDB db, Guid id) where T : class
        {
            db.TryGet(id, out T t);
            return t;
        }

        public static T TryGet<T>(this IParkDB db, String id) where T : class
        {
            db.TryGet(id, out T t);
            return t;
        }

        public static TimeZoneInfo GetCompanyTimeZone(this ParkFramework.IParkDB companyDB)
        {
            if (companyDB == null)
            {
                throw new ArgumentNullException(nameof(companyDB));
            }

            var companyConfiguration = companyDB.Get<Models.Configurations>(Models.Configurations.UniqueId);

            return companyConfiguration.GetCompanyTimeZone();
        }
    }
}
