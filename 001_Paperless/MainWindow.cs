using System.Windows;

namespace Obberio
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            Title = "Paperless";
            Width = 1280;
            Height = 800;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            InitSession();
        }

        partial void InitSession();
    }
}
