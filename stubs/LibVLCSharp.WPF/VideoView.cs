// Stand-in for LibVLCSharp.WPF's VideoView (not served; LibVLCSharp itself is): a content control that
// hosts a native child window and hands its handle to the media player so that libvlc draws into it.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using LibVLCSharp.Shared;
using MediaPlayer = LibVLCSharp.Shared.MediaPlayer;

namespace LibVLCSharp.WPF
{
    public class VideoView : ContentControl, IDisposable
    {
        private readonly VideoHost _host = new VideoHost();
        private readonly ContentPresenter _overlay = new ContentPresenter();
        private MediaPlayer _mediaPlayer;

        public VideoView()
        {
            var grid = new Grid();
            grid.Children.Add(_host);
            grid.Children.Add(_overlay);
            AddLogicalChild(grid);
            AddVisualChild(grid);
            Root = grid;
            _host.HandleCreated += Attach;
        }

        private Grid Root { get; }

        public MediaPlayer MediaPlayer
        {
            get => _mediaPlayer;
            set
            {
                if (_mediaPlayer == value)
                {
                    return;
                }
                Detach();
                _mediaPlayer = value;
                Attach();
            }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => Root;

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            _overlay.Content = newContent;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Root.Measure(constraint);
            return Root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void Attach()
        {
            if (_mediaPlayer != null && _host.Handle != IntPtr.Zero)
            {
                _mediaPlayer.Hwnd = _host.Handle;
            }
        }

        private void Detach()
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.Hwnd = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Detach();
            _host.Dispose();
        }

        private class VideoHost : HwndHost
        {
            private const int WsChild = 0x40000000;
            private const int WsVisible = 0x10000000;
            private const int WsClipChildren = 0x02000000;

            public event Action HandleCreated;

            protected override HandleRef BuildWindowCore(HandleRef hwndParent)
            {
                var handle = CreateWindowEx(0, "static", string.Empty, WsChild | WsVisible | WsClipChildren,
                    0, 0, (int)Math.Max(1, ActualWidth), (int)Math.Max(1, ActualHeight), hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                Dispatcher.BeginInvoke(new Action(() => HandleCreated?.Invoke()));
                return new HandleRef(this, handle);
            }

            protected override void DestroyWindowCore(HandleRef hwnd)
            {
                DestroyWindow(hwnd.Handle);
            }

            [DllImport("user32.dll", EntryPoint = "CreateWindowExW", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style,
                int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool DestroyWindow(IntPtr hwnd);
        }
    }
}
