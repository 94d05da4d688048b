using System;
using Peak.Tools;
using UIUtilities;
using UIUtilities.ModalManagement;

namespace Obberio.Workspace
{
    public partial class FormViewManager
    {
        private void OnPermissionModalLeftButtonTapped(Action negativeCallback)
        {
            IsGivingPermission = false;

            UIThreadHandler.Post(() =>
            {
                if (ModalContainer.Instance.IsInAnimation)
                {
                    negativeCallback.Execute();
                    return;
                }

                ModalContainer.Instance.HideModal(negativeCallback);
            });
        }
    }
}
