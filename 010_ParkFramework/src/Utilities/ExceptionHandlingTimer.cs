/*
 * Wraps a System.Timers.Timer and re-raises its Elapsed event inside a try/catch, so an exception
 * from a subscriber is caught and logged through Park.InternalLogger; AutoReset, Enabled,
 * Interval, Start and Stop pass straight to the inner timer.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ParkFramework.Utilities;

internal class ExceptionHandlingTimer : IDisposable
{
    public ExceptionHandlingTimer(double interval)
    {
        Timer = new Timer(interval);
        Timer.Elapsed += RaiseElapsedEvent;
    }

    public event ElapsedEventHandler Elapsed;

    public bool AutoReset { get => Timer.AutoReset; set => Timer.AutoReset = value; }
    public bool Enabled { get => Timer.Enabled; set => Timer.Enabled = value; }
    public double Interval { get => Timer.Interval; set => Timer.Interval = value; }

    private Timer Timer { get; set; }

    public void Start()
    {
        Timer.Start();
    }
    public void Stop()
    {
        Timer.Stop();
    }

    #region Disposable
    public void Dispose()
    {
        Timer?.Dispose();
    }
    #endregion

    private void RaiseElapsedEvent(object sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            // The sender handed to subscribers is the inner Timer, not this wrapper; if one
            // subscriber throws, those after it in the invocation list are skipped for that tick.
            Elapsed?.Invoke(sender, e);
        }
        catch (Exception ex)
        {
            Park.InternalLogger.Log("An unhandled exception was thrown in a timer while executing the handler", ex);
        }
    }
}
