using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace UIUtilities
{
    /// <summary>
    /// Keeps the main window above the Windows touch keyboard, and hides that keyboard.
    /// </summary>
    public static class TouchKeyboardManager
    {
        private static class Constants
        {
            public const string KeyboardWindowClass = "IPTip_Main_Window";
            public const int SystemCommandMessage = 0x0112;
            public const int CloseCommand = 0xF060;
            public static readonly TimeSpan KeyboardOpeningDelay = TimeSpan.FromMilliseconds(400);
        }

        /// <summary>
        /// Once the touch keyboard has opened (the work area shrinks when it is docked), fits the main window
        /// to the remaining work area so the focused control is not hidden behind the keyboard.
        /// </summary>
        public static void ResizeWindowBeforeShowingKeyboard()
        {
            var window = Application.Current?.MainWindow;
            if (window == null)
            {
                return;
            }

            var timer = new DispatcherTimer { Interval = Constants.KeyboardOpeningDelay };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                var workArea = SystemParameters.WorkArea;
                if (window.WindowState == WindowState.Maximized || window.Top + window.ActualHeight > workArea.Bottom)
                {
                    window.WindowState = WindowState.Normal;
                    window.Left = workArea.Left;
                    window.Top = workArea.Top;
                    window.Width = workArea.Width;
                    window.Height = workArea.Height;
                }
            };
            timer.Start();
        }

        public static void HideOnScreenKeyboard()
        {
            var keyboard = FindWindow(Constants.KeyboardWindowClass, null);
            if (keyboard != IntPtr.Zero)
            {
                PostMessage(keyboard, Constants.SystemCommandMessage, new IntPtr(Constants.CloseCommand), IntPtr.Zero);
            }

            var window = Application.Current?.MainWindow;
            if (window != null && window.WindowState == WindowState.Normal)
            {
                window.WindowState = WindowState.Maximized;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PostMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);
    }
}
