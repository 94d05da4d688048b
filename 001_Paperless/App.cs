using System.Windows;

namespace Obberio
{
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            var app = new App();
            app.OnStarting();
            app.Run(new MainWindow());
        }

        partial void OnStarting();
    }
}
