/*
 * Tracks, in static state, the one limit view currently marked as open, and forwards creation and
 * disposal notices to subscribers. LimitView sets Current when a slide starts and calls
 * CloseCurrent before hiding.
 */
using System;
using Peak.Tools;

namespace UIUtilities.Limit
{
    public static class OpenedLimitView
    {
        private static ILimitView _current;
        public static event Action<ILimitView> LimitViewCreated;
        public static event Action<ILimitView> LimitViewDisposed;

        public static ILimitView Current
        {
            get { return _current; }
            set
            {
                // Marking a view as open also clears FirstResponder.Current when it is set;
                // setting null leaves it unchanged.
                if (value != null && FirstResponder.Current != null)
                    FirstResponder.Current = null;
                _current = value;
            }
        }

        public static void CloseCurrent()
        {
            if (Current != null)
                Current.Close();
        }

        public static void OnLimitViewCreated(ILimitView limitView)
        {
            LimitViewCreated.Execute(limitView);
        }

        public static void OnLimitViewDisposed(ILimitView limitView)
        {
            // A disposed view stops being current, so a later CloseCurrent will not call Close on
            // it.
            if (Current == limitView)
                Current = null;
            LimitViewDisposed.Execute(limitView);
        }
    }
}
