using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIUtilities;
using UIUtilities.Alerts;

namespace Obberio.Notification
{
    public class PushDisplayNotificationController : AlertController
    {
        public PushDisplayNotificationController(string requestBy) : base(new AlertSettings(Properties.Resources.DisplayRequestTitle,
            string.Format(Properties.Resources.DisplayRequestMessage,requestBy), Fa.Solid.Cloudarrowdown))
        {
            CreateVisualElements();
        }

        private Decorator DesktopIcon { get; set; }

        private static class Constants
        {
            public const int IconHeight = 60;
        }

        protected void CreateVisualElements()
        {
            Grid.SetRowSpan(Icon, 1);
            Grid.SetRow(Icon, 0);
            MessageText.VerticalAlignment = VerticalAlignment.Top;
            DesktopIcon = new Decorator();
            DesktopIcon.SetIcon(Fa.Solid.Desktop, Constants.IconHeight, Colors.Black);
            DesktopIcon.VerticalAlignment = VerticalAlignment.Bottom;
            this.AddChild(DesktopIcon, 1, 0, 2, 1);
        }
    }
}
