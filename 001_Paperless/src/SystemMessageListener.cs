/*
 * Hooks a WPF window's Win32 message procedure and runs a callback when a chosen message code
 * arrives, either every time or only once. The constructor resolves the window's HwndSource and
 * adds WndProc; Dispose removes the hook.
 */
using Peak.Tools;
using System.Windows;
using System.Windows.Interop;

namespace Obberio;

public class SystemMessageListener : IDisposable
{
    public static class SystemMessageCodes
    {
        public const Int32 EnterIdle = 0x0121;
    }

    public enum CallbackPolicy
    {
        OnlyOnce,
        ManyTimes
    }

    public SystemMessageListener(DependencyObject obj, Int32 systemMessageCode, Action callback, CallbackPolicy callbackPolicy = CallbackPolicy.ManyTimes) :
        this(Window.GetWindow(obj), systemMessageCode, callback, callbackPolicy)
    { }
    public SystemMessageListener(Window window, Int32 systemMessageCode, Action callback, CallbackPolicy callbackPolicy = CallbackPolicy.ManyTimes)
    {
        SystemMessageCode = systemMessageCode;
        Callback = callback;
        ExecutionPolicy = callbackPolicy;
        LastHandle = IntPtr.Zero;
        WasCalled = false;
        // If no HwndSource is found, no hook is added and the callback never runs.
        WindowSource = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
        WindowSource?.AddHook(WndProc);
    }

    Int32 SystemMessageCode { get; set; }
    Action Callback { get; set; }
    HwndSource? WindowSource { get; set; }
    IntPtr LastHandle { get; set; }
    CallbackPolicy ExecutionPolicy { get; set; }
    bool WasCalled { get; set; }

    public void Dispose()
    {
        WindowSource?.RemoveHook(WndProc);
    }

    /// <summary>
    /// A message is ignored when its lParam equals the last one seen, whatever its code, so repeats
    /// with the same lParam fire once. Returning zero without setting handled leaves normal
    /// processing untouched.
    /// </summary>
    IntPtr WndProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
    {
        if (ExecutionPolicy == CallbackPolicy.OnlyOnce && WasCalled) { return IntPtr.Zero; }

        if (lParam != LastHandle)
        {
            LastHandle = lParam;

            if (msg == SystemMessageCode)
            {
                Callback.Execute();
                WasCalled = true;
            }
        }

        return IntPtr.Zero;
    }
}
