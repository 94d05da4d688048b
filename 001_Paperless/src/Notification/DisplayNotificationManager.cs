using Obberio.Models;
using Obberio.Models.Notifications;
using System;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.Containers;

namespace Obberio.Notification
{
    public class DisplayNotificationManager : NotificationManager<DisplayNotification>
    {
        public event Action<string, string, string, int, Action> ShowFormModel;
        private ActivityOverlay RemoteDisplayActivity { get; set; }
        private string DatabaseId { get; }

        public DisplayNotificationManager(string databaseId) : base(PeakConstants.Filter.DisplayNotifications.DesignDocumentName,
            PeakConstants.Filter.DisplayNotifications.Name, databaseId)
        {
            DatabaseId = databaseId;
        }

        public override void StartAsync() => 
            StartAsync(PeakConstants.Filter.DisplayNotifications.ModelVersionKey, 3, PeakConstants.Filter.DisplayNotifications.UserLinkIdKey);

        protected override AlertController GetAlertController(DisplayNotification notification) =>
            new PushDisplayNotificationController(notification.RequestBy)
            {
                AlertSettings =
                {
                    HideModalAfterRightButtonClick = true,
                    HideModalAfterLeftButtonClick = true
                }
            };

        public void DisplayClosed() => DisplayWebAlreadyAccepted = false;

        protected override void HandleAcceptedNotification(DisplayNotification notification)
        {
            if (RemoteDisplayActivity == null)
            {
                RemoteDisplayActivity = new ActivityOverlay();
            }

            ShowActivityOverlay?.Invoke(RemoteDisplayActivity);
            UIThreadHandler.ForceRefresh();

            if (DatabaseId == "appstore")
            {
                RemoteDisplayActivity?.Hide();
                Mutex.Set();
                return;
            }

            ShowFormModel?.Invoke(notification.FormModelCompanyId, notification.FormModelId, notification.FormModelName, notification.FormModelVersion,
                ShowFormControllerCallback);
        }

        private void ShowFormControllerCallback()
        {
            DisplayWebAlreadyAccepted = true;
            RemoteDisplayActivity?.Hide();
            Mutex.Set();
        }

        public override void Dispose()
        {
            ShowFormModel = null;
            RemoteDisplayActivity = null;
            base.Dispose();
        }


    }
}
