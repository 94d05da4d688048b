using Peak.Tools;
using Peak.Tools.Logger;
using ParkFramework.Exceptions;
using Obberio.Models.Notifications;
using Obberio.Properties;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Obberio.Models;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Containers;
using UIUtilities.ModalManagement;
using ParkFramework;
using Obberio.Listeners;
using ParkFramework.NoSql;
using System.Threading.Tasks.Dataflow;

namespace Obberio.Notification
{
	public abstract class NotificationManager<T> : IDisposable where T : Models.Notifications.Notification
	{
		#region Properties

		private CouchDBListener<T> Listener { get; set; }

		protected bool DisplayWebAlreadyAccepted { get; set; }

		private TaskScheduler TaskScheduler { get; }

		private long MostRecentNofitication { get; set; }

		private ActionBlock<T> ProcessDisplayNotificationBlock { get; set; }

		public Action<ActivityOverlay> ShowActivityOverlay { get; set; }

		private AsyncMutex RunningMutex { get; } = new AsyncMutex();

		#endregion

		#region Constructor

		public NotificationManager(string designDocumentName, string notificationFilter, string companyId)
		{
			Mutex = new AutoResetEvent(true);
			var databaseUri = ParkHelper.Instance.GetCloudDatabaseUri(companyId);
			var options = new CouchDBListenerOptions
			{
				DatabaseUri = databaseUri,
				RefreshableCredentials = ApplicationProvider.Instance.RefreshableCredentials,
				Reachability = Peak.Tools.Reachable.ReachabilityPool.Get(databaseUri),
				DesignDocumentNameAndFilterName = new DesignDocumentNameAndFilterName(designDocumentName, notificationFilter)
			};

			Listener = new CouchDBListener<T>(options);
			Listener.DocumentChanged += document => {
				HandleNotification(document.Entity, document.SavedDate);
			};

			TaskScheduler = new LongRunningThreadScheduler();

			ProcessDisplayNotificationBlock = new ActionBlock<T>(ProcessDisplayNotification, new ExecutionDataflowBlockOptions {
				MaxDegreeOfParallelism = 1,
				TaskScheduler = TaskScheduler,
			});
		}

		#endregion

		#region Events

		public event Action DeclinedShow;

		#endregion

		#region Methods

		public void Suspend()
		{
			Mutex.Reset();
		}

		public void Resume()
		{
			Mutex.Set();
		}

		protected void StartAsync(string modelVersionKey, int modelVersion, string notificationKey)
		{
			Peak.Tools.PeakTask.Run(async () => {
				using (await RunningMutex.LockAsync().ConfigureAwait(false)) {
					var parameters = new Dictionary<string, string>();
					if (notificationKey == PeakConstants.Filter.SyncStatusNotifications.LicenseIdKey) {
						parameters.Add(notificationKey, Licensing.DeviceId);
					} else {
						parameters.Add(notificationKey, ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId);
					}
					parameters.Add(modelVersionKey, modelVersion.ToString());

					await Listener.SetFilterParametersAsync(parameters).ConfigureAwait(false);

					await Listener.StartAsync().ConfigureAwait(false);
				}
			}, Logger.Log);
		}

		public Task StopAsync()
		{
			return Peak.Tools.PeakTask.Run(async () => {
				using (await RunningMutex.LockAsync().ConfigureAwait(false)) {
					if(Listener != null)
						await Listener.StopAsync().ConfigureAwait(false);
				}
			}, Logger.Log);
		}

		public void HandleNotification(T notification, DateTimeOffset savedDate)
		{
			UIThreadHandler.Post(() =>
			{
				var licenseId = string.Empty;
				if (notification is SyncStatusNotification syncStatusNotification)
				{
					licenseId = syncStatusNotification.LicenseId;
				}

				if ((ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId != notification.UserLinkId && Licensing.DeviceId != licenseId) ||
					(DateTimeOffset.UtcNow.Subtract(savedDate).TotalDays > PeakConstants.Notification.NotificationMaxTotalDays || MostRecentNofitication >= notification.NotificationIdentifier))
				{
					return;
				}

				MostRecentNofitication = notification.NotificationIdentifier;

				ProcessDisplayNotificationBlock.Post(notification);
			}, DispatcherPriority.Background);
		}

		private void ProcessDisplayNotification(T notification)
		{
			if (MostRecentNofitication != notification.NotificationIdentifier)
				return;

			Mutex.WaitOne();

			UIThreadHandler.Post(() =>
			{
				if (DisplayWebAlreadyAccepted || typeof(T) == typeof(SyncStatusNotification))
				{
					HandleAcceptedNotification(notification);
					return;
				}

				var declined = true;
				var acceptedAction = new Action(() =>
				{
					declined = false;

					UIThreadHandler.Post(() =>
					{
						HandleAcceptedNotification(notification);
					}, DispatcherPriority.Background);
				});

				var controller = GetAlertController(notification);
				controller.RightButtonTapped += acceptedAction;
				controller.LeftButtonTapped += () =>
				{
					DeclinedShow.Execute();
				};

				var modal = new Modal(controller);
				modal.FinishedHiding += () =>
				{
					controller.SafeDispose();
					modal.SafeDispose();

					if (declined)
						Mutex.Set();
				};
				modal.ModalTitle = controller.AlertSettings.Title;
				ModalContainer.Instance.ShowModal(modal);
			}, DispatcherPriority.Background);
		}

		public abstract void StartAsync();

		#endregion

		#region Abstracts

		protected abstract AlertController GetAlertController(T notification);

		protected abstract void HandleAcceptedNotification(T notification);

		#endregion

		#region Disposable

		protected AutoResetEvent Mutex { get; private set; }

		public virtual void Dispose()
		{
			DeclinedShow = null;

			if (Listener != null)
			{
				Listener.Dispose();
				Listener = null;
			}
		}

		#endregion
	}
}
