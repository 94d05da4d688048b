/*
 * Holds the settings for one modal: its content, an optional title, left and right buttons, the
 * dim colour behind it, a position offset and a starting scale, plus four lifecycle events.
 * ModalContainer reads these settings when it presents the modal, and calls the internal On...
 * methods around its show and hide animations.
 */
using System;
using Peak.Tools;
using System.Windows;
using System.Windows.Media;

namespace UIUtilities.ModalManagement {

    public class Modal : IDisposable
    {

        public static class Constants
        {
            /// <summary>
            /// Black at alpha 76 of 255, about 30% opaque, so the screen behind the modal stays
            /// visible but dimmed.
            /// </summary>
            public static readonly Color DefaultDarkForegroundColor = Color.FromArgb(76, 0, 0, 0);
        }

        /// <summary>
        /// Defaults: no offset, a scale of 1 so nothing grows in or shrinks out, and tapping the
        /// dimmed area closes the modal.
        /// </summary>
        public Modal(FrameworkElement modalContent)
        {
            ModalContent = modalContent;
            DarkForegroundColor = Constants.DefaultDarkForegroundColor;
            Offset = new Point(0, 0);
            AnimationScale = 1f;
            ShouldCloseWhenTappingOutside = true;
        }

        public event Action FinishedShowing;
        public event Action FinishedHiding;
        public event Action BeginHiding;
        public event Action BeginShowing;
        public FrameworkElement ModalContent { get; set; }
        public BasicButton LeftButton { get; set; }
        public BasicButton RightButton { get; set; }
        public string ModalTitle { get; set; }
        public Action OnDarkForegroundTapped { get; set; }
        public bool ShouldCloseWhenTappingOutside { get; set; }
        public Color DarkForegroundColor { get; set; }
        public bool IsRelativePosition { get; set; }
        public Point Offset { get; set; }
        public double AnimationScale { get; set; }

        internal void OnFinishedHiding()
        {
            FinishedHiding.Execute();
        }

        internal void OnFinishedShowing()
        {
            FinishedShowing.Execute();
        }

        internal void OnBeginHiding()
        {
            BeginHiding.Execute();
        }

        internal void OnBeginShowing()
        {
            BeginShowing.Execute();
        }

        /// <summary>
        /// Centres the modal on the element, measured as an offset from the window centre and
        /// clamped so the content keeps a 10 px side margin and a 40 px top margin. Example: a
        /// window 800 wide, content 200 wide and element centre x 50 give a minimum of 110, so
        /// Offset.X = 110 − 400 = −290. The offset takes effect only when IsRelativePosition is
        /// true.
        /// </summary>
        public void SetOffsetRelativeToElement(FrameworkElement boundToElement)
        {
            var mainSize = UIConstants.GetMainWindowSize();
            var mainWidthCenter = mainSize.Width / 2d;
            var mainHeightCenter = mainSize.Height / 2d;

            var contentMinX = 10 + ModalContent.Width / 2d;
            var contentMaxX = mainSize.Width - ModalContent.Width / 2d - 10;
            var elementCenterX = boundToElement.PointToMainWindow().X + boundToElement.ActualWidth / 2d;
            elementCenterX = Math.Min(Math.Max(contentMinX, elementCenterX), contentMaxX);

            var contentMinY = 40 + ModalContent.Height / 2d;
            var contentMaxY = mainSize.Height - ModalContent.Height / 2d;
            var elementCenterY = boundToElement.PointToMainWindow().Y + boundToElement.ActualHeight / 2d;
            elementCenterY = Math.Min(Math.Max(contentMinY, elementCenterY), contentMaxY);

            Offset = new Point(elementCenterX - mainWidthCenter, elementCenterY - mainHeightCenter);
        }

        /// <summary>
        /// Removes event subscribers only; every other setting is kept.
        /// </summary>
        public void Dispose()
        {
            BeginHiding = null;
            FinishedHiding = null;
            BeginShowing = null;
            FinishedShowing = null;
        }
    }
}
