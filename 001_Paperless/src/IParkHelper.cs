using Peak.Tools.CloudFileStorage;
using Obberio.Models;
using ParkFramework;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Peak.Tools;
using Obberio.Sso;

namespace Obberio
{
	public interface IParkHelper
	{
		event Action MigratingDatabase;
		string GetLocalDatabaseName(string name);
		ILocalParkDB GetLocalCompanyDatabase(string name);
		Task UnloadDatabaseAsync(IParkDB database);
		Task WaitForDatabaseUnloadAsync(string name);
		ILocalParkDB GetCommonDatabase();
		ILocalParkDB GetDatabaseInformations();
		ILocalParkDB GetDraftsDatabase();
		ILocalParkDB GetDraftChangesDatabase(string formModelId);
		IRemoteParkDB GetRemoteCommonDatabase(IRefreshableCredentials refreshableCredentials);
		IRemoteParkDB GetRemoteCommonDatabase(IRefreshableCredentials refreshableCredentials, Uri commonDataUri);
		IRemoteParkDB GetCouchUsersDatabase(IRefreshableCredentials refreshableCredentials);
		Uri GetCloudDatabaseUri(string databaseName);
		IRemoteParkDB GetRemoteCompanyDatabase(string companyId, IRefreshableCredentials refreshableCredentials);
		IRemoteParkDB GetRemoteCompanyDatabase(string companyId, IRefreshableCredentials refreshableCredentials, bool validateIfExists);
		IRemoteParkDB GetRemoteCompanyDatabase(string companyId, IRefreshableCredentials refreshableCredentials, bool validateIfExists, Uri cloudDataUri);
		IRemoteParkDB GetRemoteCompanyDatabase(string companyId, IRefreshableCredentials refreshableCredentials, bool validateIfExists, Uri cloudDataUri, bool canResolveConflicts);
#if WINDOWS
		IReadOnlyCollection<string> GetTagSuggestions(string text);
#endif
		void AddTagsInDatabase(IEnumerable<string> names);
		ICloudFileStorage GetStorage(string system, IRefreshableCredentials refreshableCredentials, string companyId);
		ICloudFileStorage GetStorage(string system, IRefreshableCredentials refreshableCredentials, string companyId, string userId);
		ICloudFileStorage GetCommonAzureStorage(IRefreshableCredentials refreshableCredentials);
		T TryGet<T>(Guid id) where T : class;
		T TryGet<T>(string id) where T : class;
	}
}
