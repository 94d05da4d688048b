using System.Collections.Generic;
using System.Drawing;
using Obberio.Models;
using UIUtilities.Alerts;
using Obberio.Properties;
using UIUtilities.ModalManagement;
using ParkFramework.Exceptions;
using ParkFramework;
using ParkFramework.NoSql;
using Obberio.Listeners;
using Peak.Tools;
using System;
using UIUtilities;

namespace Obberio.Notification
{
	public class SignatureNotificationManager : NotificationManager<SignatureNotification>
    {
        #region Properties
        private SignatureController SignatureController { get; set; }

		private Modal Modal { get; set; }

		#endregion

		#region Constructors
		
		public SignatureNotificationManager(string companyId)
			: base(PeakConstants.Filter.SignatureNotifications.DesignDocumentName, PeakConstants.Filter.SignatureNotifications.Name, companyId)
        {
			SignatureController = new SignatureController();
			SignatureController.Accepted += HandleSavePressed;

			Modal = new Modal(SignatureController);
			Modal.FinishedHiding += () =>
			{
				Mutex.Set();
			};
		}
		#endregion

		#region private properties
		private string SignalRClientId { get; set; }
		#endregion
		#region Methods

		public override void StartAsync()
		{
			StartAsync(PeakConstants.Filter.SignatureNotifications.ModelVersionKey, 3, PeakConstants.Filter.SignatureNotifications.UserLinkIdKey);
		}

		protected override AlertController GetAlertController(SignatureNotification notification)
		{
			return new ConfirmationWithPasswordController(notification.RequestBy, null)
			{
				AlertSettings =
				{
					HideModalAfterRightButtonClick = false,
					HideModalAfterLeftButtonClick = true
				}
			};
		}

		protected override void HandleAcceptedNotification(SignatureNotification notification)
		{
			List<List<PointF>> strokes = new List<List<PointF>>();
			SizeF controlSize = SizeF.Empty;
			User.SignatureModel signature = ApplicationProvider.Instance.CurrentWorkspaceManager.User.Signature;
			if (signature != null && signature.Lines != null)
			{
				strokes = signature.Lines;
				controlSize = signature.Size;
			}
			SignatureController.SetLinesAndSize(strokes, controlSize);
			SignalRClientId = notification.SignalRClientId;
			ModalContainer.Instance.ShowModal(Modal);
		}

		void HandleSavePressed()
		{
			List<List<PointF>> strokes;
			SizeF controlSize;
			bool hasSavedValues = SignatureController.GetCroppedLinesAndSize(out strokes, out controlSize);

			try
			{
                User.SignatureModel signature = null;

                if (hasSavedValues)
                {
                    if (signature == null)
                        signature = new User.SignatureModel();

                    signature.Lines = strokes;
                    signature.Size = controlSize;
                }

				IRemoteParkDB remoteDB = ParkHelper.Instance.GetRemoteCompanyDatabase(ApplicationProvider.Instance.CurrentWorkspaceManager.User.DatabaseId, ApplicationProvider.Instance.RefreshableCredentials);
				SignatureResponseNotification response;

				try
				{
					response = remoteDB.Get<SignatureResponseNotification>(SignatureResponseNotification.UserLinkToId(ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId));
				}
				catch (NoSqlNotFoundException)
				{
					response = new SignatureResponseNotification();
					response.UserLinkId = ApplicationProvider.Instance.CurrentWorkspaceManager.User.LinkId;
				}

				response.NotificationIdentifier = DateTime.Now.Ticks;
				response.RequestBy = ApplicationProvider.Instance.CurrentWorkspaceManager.User.FullName;
				response.SignalRClientId = SignalRClientId;
                response.SignatureResponseNotificationModelVersion = 4;
                response.Signature = signature;
                remoteDB.Save(response);

                ModalContainer.Instance.HideModal();
			}
			catch (NoSqlException e)
			{
				ParkFramework.Park.Log("An error occurred while saving signature", e);
                Alert.ShowBlockingOK(Resources.Error, Resources.ErrorNoInternetSignature);
			}
		}

		#endregion

		#region Disposable

		public override void Dispose()
		{
			Modal.SafeDispose();
			Modal = null;

			SignatureController = null;

			base.Dispose();
		}
		#endregion
	}
}
