using System;
using Peak.Tools;
using Obberio.Models;
using Obberio.Properties;
using UIUtilities.Alerts;
using UIUtilities;
using Obberio.Models.Notifications;

namespace Obberio.Notification
{
	public class SyncStatusNotificationManager : NotificationManager<SyncStatusNotification>
	{
		#region Properties

		private string DatabaseId { get; }

		#endregion

		#region Events

		public event Action<bool, Action> RemoteSendSyncStatus;

		#endregion

		#region Constructor

		public SyncStatusNotificationManager(string databaseId) : base(PeakConstants.Filter.SyncStatusNotifications.DesignDocumentName, PeakConstants.Filter.SyncStatusNotifications.Name, databaseId)
        {
			DatabaseId = databaseId;
        }

		#endregion

		#region Methods

		public override void StartAsync()
		{
			StartAsync(PeakConstants.Filter.SyncStatusNotifications.ModelVersionKey, 1, PeakConstants.Filter.SyncStatusNotifications.LicenseIdKey);
		}

		protected override AlertController GetAlertController(SyncStatusNotification notification)
		{
			throw new NotSupportedException();
		}

		protected override void HandleAcceptedNotification(SyncStatusNotification notification)
		{
			if (DatabaseId == "appstore")
			{
				Mutex.Set();
				return;
			}

			RemoteSendSyncStatus.Execute(notification.IsTransparent, () =>
			{
				Mutex.Set();
			});
		}

		#endregion

		#region Disposable

		public override void Dispose()
		{
			RemoteSendSyncStatus = null;
			base.Dispose();
		}

		#endregion
	}
}
