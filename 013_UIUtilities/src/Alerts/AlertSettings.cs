using System;
using System.Windows;
using System.Windows.Media;

namespace UIUtilities.Alerts
{
    /// <summary>
    /// Mutable options read by AlertController while it builds its layout. Changes made after
    /// construction do not reach the visuals.
    /// </summary>
    public class AlertSettings
    {
        public static class DefaultConstants
        {
            /// <summary>
            /// Becomes the message TextBlock's MaxWidth; wider text wraps.
            /// </summary>
            public const float MaxMessageWidth = 460f;
            public const float TextFontSize = 18f;
            public const float ButtonFontSize = 15f;
            /// <summary>
            /// Drawn inside the 125 px first column the controller reserves whenever an icon is
            /// set.
            /// </summary>
            public const int IconSize = 93;
            public const int Border = 20; // Space between elements

            /// <summary>
            /// Reuses BasicButton colors so alert buttons match other buttons.
            /// </summary>
            public static readonly Color NeutralButtonBackgroundColor = BasicButton.Constants.DefaultBackgroundColor;
            public static readonly Color RedButtonBackgroundColor = BasicButton.Constants.RedBackgroundColor;
        }

        /// <summary>
        /// Defaults give two visible buttons: a neutral accept on the right and a red decline on
        /// the left. Tapping either one closes the modal.
        /// </summary>
        public AlertSettings(string title, string message, FontAwesomeIcon bigIcon)
        {
            Title = title;
            // Must not be null, because the controller reads its Length. Messages over 560
            // characters also get a scroll shadow.
            Message = message;
            // A null icon narrows the first column to SpaceBetween and draws nothing there.
            BigIcon = bigIcon;
            BigIconOffset = new Thickness(0);

            MessageFontSize = DefaultConstants.TextFontSize;
            MessageMaxWidth = DefaultConstants.MaxMessageWidth;

            ShowRightButton = true;
            RightButtonText = UIUtilities.Properties.Resources.Accept;
            RightButtonIcon = Fa.Solid.Check;
            RightBackgroundColor = DefaultConstants.NeutralButtonBackgroundColor;

            ShowLeftButton = true;
            LeftButtonText = UIUtilities.Properties.Resources.Decline;
            LeftButtonIcon = Fa.Solid.Circlexmark;
            LeftBackgroundColor = DefaultConstants.RedButtonBackgroundColor;
            TextButtonFontSize = DefaultConstants.ButtonFontSize;

            BigIconSize = DefaultConstants.IconSize;

            // SpaceBetween is used for the first column when there is no icon, and for the last
            // column. It also sets the heights of rows 1 and 3, the message's top margin and the
            // minimum gap between buttons.
            SpaceBetween = DefaultConstants.Border;
            IconButtonOffset = new Thickness(0);

            // Set these to false to keep the alert open after a tap; the handler then runs without
            // hiding the modal.
            HideModalAfterRightButtonClick = true;
            HideModalAfterLeftButtonClick = true;
        }

        /// <summary>
        /// Font size for message text
        /// </summary>
        public float MessageFontSize { get; set; }

        /// <summary>
        /// Text max width
        /// </summary>
        public float MessageMaxWidth { get; set; }
        
        /// <summary>
        /// Margin for the big icon
        /// </summary>
        public Thickness BigIconOffset { get; set; }

        /// <summary>
        /// Margin for the icon button, right and left buttonns
        /// </summary>
        public Thickness IconButtonOffset { get; set; }

        /// <summary>
        /// Alert title
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Alert message
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Icon to display in the left area
        /// </summary>
        public FontAwesomeIcon BigIcon { get; set; }

        /// <summary>
        /// Size for the big icon
        /// </summary>
        public float BigIconSize { get; set; }

        /// <summary>
        /// Background color for the right button
        /// </summary>
        public Color RightBackgroundColor { get; set; }
        
        /// <summary>
        /// Background color for the left button
        /// </summary>
        public Color LeftBackgroundColor { get; set; }

        /// <summary>
        /// Height for the top panel
        /// </summary>
        public float TopHeight { get; set; }

        /// <summary>
        /// Font size for buttons
        /// </summary>
        public float TextButtonFontSize { get; set; }

        /// <summary>
        /// Space between elements in horizontal and vertical margins 
        /// </summary>
        public float SpaceBetween { get; set; }
        
        /// <summary>
        /// Select text to render bold.
        /// </summary>
        public string[] TextInBold { get; set; }

        /// <summary>
        /// Flag to hide alert view after right button is tapped
        /// </summary>
        public bool HideModalAfterRightButtonClick { get; set; }

        /// <summary>
        /// Flag to hide alert view after left button is tapped
        /// </summary>
        public bool HideModalAfterLeftButtonClick { get; set; }

        #region Right button

        /// <summary>
        /// Text to display on the right button
        /// </summary>
        public string RightButtonText { get; set; }

        /// <summary>
        /// Icon to display on the right button
        /// </summary>
        public FontAwesomeIcon RightButtonIcon { get; set; }

        /// <summary>
        /// Right button width 
        /// </summary>
        public float RightButtonWidth { get; set; }

        /// <summary>
        /// Flag to show or hide right button
        /// </summary>
        public bool ShowRightButton { get; set; }

        /// <summary>
        /// Action to execute after right button is tapped.
        /// </summary>
        public Action RightButtonAction { get; set; }

        #endregion

        #region Left button

        /// <summary>
        /// Text to display on the left button
        /// </summary>
        public string LeftButtonText { get; set; }

        /// <summary>
        /// Icon to display on the left button
        /// </summary>
        public FontAwesomeIcon LeftButtonIcon { get; set; }

        /// <summary>
        /// Left button width
        /// </summary>
        public float LeftButtonWidth { get; set; }

        /// <summary>
        /// Flag to show or hide left button
        /// </summary>
        public bool ShowLeftButton { get; set; }

        /// <summary>
        /// Action to execute after left button is tapped
        /// </summary>
        public Action LeftButtonAction { get; set; }

        #endregion
    }
}
