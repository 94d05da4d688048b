using Obberio.Models;
using Obberio.Synchronization;
using System;
using System.Collections.Generic;

namespace Obberio
{
	public interface IStandardWorkspaceManager : IWorkspaceManager
	{
		ArchivingConfirmation ArchivingConfirmation { get; }

		SyncManager.SyncStatus CurrentSyncStatus { get; }

		void UpdateChangeCompanyButtonVisibility(bool visible);
	}

	public interface IWorkspaceManager : IDisposable
	{
		event Action ForceLogoutWrongCredentials;
		event Action ForceLogoutLostSite;

		User User { get; }

		string CompanyId { get; }

		Configurations Configurations { get; set; }

		bool HasAccessToArchives { get; set; }

		ImportationConfiguration ImportationConfiguration { get; set; }

		bool WorkspaceBlocked { get; }

		bool IsLoggedIn { get; }

		bool DeviceIsAtCompanyTimeZone { get; }

		FormModel CurrentFormModel { get; }

		void LoadWorkspaceContent(Action<float> reportProgress);

		DocumentCounts GetUIDocumentCounts();

		void Refresh(Func<bool> cancellationPendingCheck);

		void ScrollToBeginning();

		void OpenDocument(string formModelId);

		void OpenDocument(FormModel formModel);

		void ReturnToWorkspace(Action callback);

		void ChangeUserTo(User user, string companyId);

		void AfterLogoutCleanup();

		void RefreshReminders();

		void HandlePushDisplayNotification(DisplayNotification displayNotification);

		void HandlePushSignatureNotification(SignatureNotification signatureNotification);

		void StopReplication();

		void StartReplication();

		void CreateReplication();

		void ExternalForceLogout();

		void MonitorSync(SyncManager syncManager);

		string GetTranslatedName(string originalName, Dictionary<string, string> nameTranslations, string language = null);
	}
}
