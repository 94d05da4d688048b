using System;
using System.Windows;
using UIUtilities.ModalManagement;
using UIUtilities.Properties;

namespace UIUtilities.Alerts
{
    /// <summary>
    /// Shows alerts (an <see cref="AlertController"/> in a <see cref="Modal"/>) in the application's modal container.
    /// A blocking alert can only be closed with its buttons; the others also close when tapping outside.
    /// </summary>
    public static class Alert
    {
        #region Ok

        public static void ShowOk(string title, string message)
        {
            ShowOk(title, message, null, false);
        }

        public static void ShowOk(string title, string message, bool isError)
        {
            ShowOk(title, message, null, isError);
        }

        public static void ShowOk(string title, string message, Action callback)
        {
            ShowOk(title, message, callback, false);
        }

        public static void ShowOk(string title, string message, Action callback, bool isError)
        {
            ShowModal(CreateOkSettings(title, message, isError ? Fa.Solid.Triangleexclamation : Fa.Solid.Circleinfo, Resources.Ok, callback));
        }

        public static void ShowBlockingOK(string title, string message)
        {
            ShowBlockingOK(title, message, null);
        }

        public static void ShowBlockingOK(string title, string message, Action callback)
        {
            ShowBlockingOK(title, message, null, null, callback);
        }

        public static void ShowBlockingOK(string title, string message, FontAwesomeIcon icon, string buttonCaption, Action callback)
        {
            ShowBlockingModal(CreateOkSettings(title, message, icon ?? Fa.Solid.Triangleexclamation, buttonCaption ?? Resources.Ok, callback));
        }

        public static void ShowInformationBlockingOk(string title, string message)
        {
            ShowInformationBlockingOk(title, message, null);
        }

        /// <summary>
        /// Shows an information alert with the given text in bold inside the message.
        /// </summary>
        public static void ShowInformationBlockingOk(string title, string message, string textInBold)
        {
            var settings = CreateOkSettings(title, message, Fa.Solid.Circleinfo, Resources.Ok, null);
            if (!string.IsNullOrEmpty(textInBold))
            {
                settings.TextInBold = new[] { textInBold };
            }
            ShowBlockingModal(settings);
        }

        #endregion

        #region Yes / No

        public static void ShowBlockingYesNo(string title, string message, Action yes)
        {
            ShowBlockingYesNo(title, message, yes, null, MessageBoxImage.Question);
        }

        public static void ShowBlockingYesNo(string title, string message, Action yes, MessageBoxImage image)
        {
            ShowBlockingYesNo(title, message, yes, null, image);
        }

        public static void ShowBlockingYesNo(string title, string message, Action yes, Action no)
        {
            ShowBlockingYesNo(title, message, yes, no, MessageBoxImage.Question);
        }

        public static void ShowBlockingYesNo(string title, string message, Action yes, Action no, MessageBoxImage image)
        {
            ShowBlockingModal(new AlertSettings(title, message, GetIcon(image))
            {
                RightButtonText = Resources.Yes,
                RightButtonAction = yes,
                LeftButtonText = Resources.No,
                LeftButtonAction = no
            });
        }

        #endregion

        #region Modal

        public static void ShowModal(AlertSettings settings)
        {
            Show(settings, true);
        }

        public static void ShowBlockingModal(AlertSettings settings)
        {
            Show(settings, false);
        }

        private static void Show(AlertSettings settings, bool closeWhenTappingOutside)
        {
            UIThreadHandler.Post(() =>
            {
                var controller = new AlertController(settings);
                if (settings.RightButtonAction != null)
                {
                    controller.RightButtonTapped += settings.RightButtonAction;
                }
                if (settings.LeftButtonAction != null)
                {
                    controller.LeftButtonTapped += settings.LeftButtonAction;
                }

                var modal = new Modal(controller)
                {
                    ModalTitle = settings.Title,
                    ShouldCloseWhenTappingOutside = closeWhenTappingOutside
                };
                modal.FinishedHiding += controller.Dispose;
                ModalContainer.Instance.ShowModal(modal);
            });
        }

        private static AlertSettings CreateOkSettings(string title, string message, FontAwesomeIcon icon, string buttonCaption, Action callback)
        {
            return new AlertSettings(title, message, icon)
            {
                ShowLeftButton = false,
                RightButtonText = buttonCaption,
                RightButtonAction = callback
            };
        }

        private static FontAwesomeIcon GetIcon(MessageBoxImage image)
        {
            return image switch
            {
                MessageBoxImage.Warning => Fa.Solid.Triangleexclamation,
                MessageBoxImage.Error => Fa.Solid.Circleexclamation,
                MessageBoxImage.Information => Fa.Solid.Circleinfo,
                _ => Fa.Solid.Circlequestion
            };
        }

        #endregion
    }
}
